/*
 * Keeps signalObjectTTS.xml in the working directory, holding a SignalTTS state, an AliveTTS count
 * and a HostState state under Configurazioni. The parameterless constructor creates the file from
 * resource templates when it is missing and, unless StrTTS.isLite() is true, runs the licence
 * check. The Object constructor only runs the check. Every getter reloads the whole file through
 * readDocument before it selects a node, and setters write the whole document back. getSignal and
 * incAliv rebuild the file when reading fails.
 */
using System;
using solvaZa.objectTTS.Util;
using solvaZa.userTTS;

using System.IO;
using System.Xml;


namespace solvaZa.objectTTS
{
    public class SignalState
    {


        CopyFile fileCopy;
        Utility util;

        FileStream dat = null;

        /// <summary>
        /// Replaced by a new document on each readDocument call; every node lookup works on the
        /// latest copy.
        /// </summary>
        XmlDataDocument conFDocum = null;
        XmlElement conFElem = null;
        XmlReader xReader = null;
        XmlWriter xWriter = null;


        String fileSignal = "signalObjectTTS.xml";

        /// <summary>
        /// The in-memory alive counter. incAliv writes this value to the file instead of adding to
        /// the file's count.
        /// </summary>
        int countAliv = 0;

        /// <summary>
        /// Static and shared by all instances, so msgBox and getKey use the Licence from the last
        /// constructor that ran; before any constructor runs it is null.
        /// </summary>
        static Licence licence;
        static Boolean flsecur;
        private int numMachine = 0;

        public int getNumMachine() { return numMachine; }
        public static Boolean isFlsecur() { return flsecur; }

        /// <summary>
        /// Runs only the licence check. It neither creates the file nor sets util, so the file
        /// methods that use util need the other constructor.
        /// </summary>
        public SignalState(Object dummy)
        {
            licence = new Licence();
            flsecur = licence.licence();
            numMachine = licence.getNumMachine();
            fileCopy = new CopyFile();
        }



        public SignalState()
        {
            // util must exist before create(), because create writes the header through it.
            countAliv = 1;
            fileCopy = new CopyFile();
            util = new Utility();
            create();

            if (!StrTTS.isLite())
            {
                licence = new Licence();
                flsecur = licence.licence();
                numMachine = licence.getNumMachine();
            }
        }

        /// <summary>
        /// An existing file is only opened and closed, not checked. A missing file gets the header
        /// resource and then the three nodes from initSig.
        /// </summary>
        private void create()
        {

            if (File.Exists(fileSignal))
            {
                try
                {
                    dat = File.OpenRead(fileSignal);

                    dat.Close();
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e);
                }
            }
            else
            {
                try
                {
                    util.writeFile(solvaZa.Properties.Resources.header, fileSignal);
                    initSig();
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e);
                }
            }



        }

        public int getSignal()
        {
            Boolean rd = true;

            try
            {
                rd = readDocument();
            }
            catch (Exception)
            {
                rd = false;
            }
            finally
            {
                // After a failed read, the file is deleted, rewritten from the header, refilled by
                // initSig and read again. A rebuilt file gives state 1.
                if (!rd)
                {
                    if (File.Exists(fileSignal))
                    {
                        File.Delete(fileSignal);
                    }

                    util.writeFile(solvaZa.Properties.Resources.header, fileSignal);

                    initSig();

                    readDocument();
                }
            }

            conFElem = (XmlElement)conFDocum.SelectSingleNode("//SignalTTS");
            int state = Convert.ToInt32(((XmlAttribute)conFElem.Attributes.GetNamedItem("state")).Value.Trim());


            return state;
        }

        public int getHost()
        {
            // Unlike getSignal, there is no rebuild here; a fresh file from initSig gives state 2.
            readDocument();

            conFElem = (XmlElement)conFDocum.SelectSingleNode("//HostState");
            int state = Convert.ToInt32(((XmlAttribute)conFElem.Attributes.GetNamedItem("state")).Value.Trim());

            return state;
        }

        public void setHost(int stateHost)
        {
            readDocument();

            conFElem = (XmlElement)conFDocum.SelectSingleNode("//HostState");
            ((XmlAttribute)conFElem.Attributes.GetNamedItem("state")).Value = stateHost + "";

            writeDocument();
        }





        public int getAliv()
        {
            readDocument();


            conFElem = (XmlElement)conFDocum.SelectSingleNode("//AliveTTS");
            int cA = Convert.ToInt32(((XmlAttribute)conFElem.Attributes.GetNamedItem("count")).Value.Trim());

            return cA;
       
        }

        public void incAliv()
        {

            bool rd = true;
            // The counter goes up before the write. readDocument reports failure by returning
            // false, and the finally block then rebuilds the file, with initSig storing the new
            // count.
            countAliv++;
            try
            {
                rd = readDocument();
                conFElem = (XmlElement)conFDocum.SelectSingleNode("//AliveTTS");
                ((XmlAttribute)conFElem.Attributes.GetNamedItem("count")).Value = countAliv + "";
                writeDocument();

            }
            catch (Exception)
            {
                rd = false;
            }
            finally
            {
                if (!rd)
                {
                    if (File.Exists(fileSignal))
                    {
                        File.Delete(fileSignal);
                    }

                    util.writeFile(solvaZa.Properties.Resources.header, fileSignal);

                    initSig();
                }
            }
        }

        /// <summary>
        /// Needs a file that already holds the header with a Configurazioni element. It imports one
        /// node from each of three resource templates, sets SignalTTS state to 1, AliveTTS count to
        /// countAliv and HostState state to 2, then saves.
        /// </summary>
        private void initSig()
        {


            readDocument();

            conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");



            XmlDocument xmlEl;
            XmlElement elSig;

            xmlEl = new XmlDocument();
            xmlEl.LoadXml(solvaZa.Properties.Resources.sigstate);

            elSig = (XmlElement)xmlEl.SelectSingleNode("//SignalTTS");
            ((XmlAttribute)elSig.Attributes.GetNamedItem("state")).Value = "1";

            XmlNode nImP = conFDocum.ImportNode(xmlEl.SelectSingleNode("//SignalTTS"), true);

            conFElem.AppendChild(nImP);

            xmlEl = new XmlDocument();
            xmlEl.LoadXml(solvaZa.Properties.Resources.protalive);
            elSig = (XmlElement)xmlEl.SelectSingleNode("//AliveTTS");
            ((XmlAttribute)elSig.Attributes.GetNamedItem("count")).Value = countAliv + "";


            nImP = conFDocum.ImportNode(xmlEl.SelectSingleNode("//AliveTTS"), true);

            conFElem.AppendChild(nImP);

            xmlEl = new XmlDocument();
            xmlEl.LoadXml(solvaZa.Properties.Resources.protHostState);
            elSig = (XmlElement)xmlEl.SelectSingleNode("//HostState");
            ((XmlAttribute)elSig.Attributes.GetNamedItem("state")).Value = "2";


            nImP = conFDocum.ImportNode(xmlEl.SelectSingleNode("//HostState"), true);

            conFElem.AppendChild(nImP);

            writeDocument();

        }


        /// <summary>
        /// Returns false instead of throwing when the file cannot be parsed; callers decide whether
        /// to rebuild.
        /// </summary>
        public Boolean readDocument()
        {
            Boolean ret = true;
            try
            {
                conFDocum = new XmlDataDocument();
                xReader = XmlReader.Create(fileSignal);

                conFDocum.Load(xReader);
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                xReader.Close();
            }
            return ret;
        }

        /// <summary>
        /// XmlWriter.Create replaces the file with the document's content; Close in finally flushes
        /// it to disk.
        /// </summary>
        private Boolean writeDocument()
        {
            Boolean ret = true;
            try
            {
                xWriter = XmlWriter.Create(fileSignal);
                conFDocum.WriteContentTo(xWriter);
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                xWriter.Close();
            }
            return ret;
        }


        /// <summary>
        /// Prints a licence error line and the key from macAdGet to the console. It needs licence
        /// to be set by a constructor first.
        /// </summary>
        public static void msgBox()
        {
            String xms = "key = " + licence.getmacAd() + "   Richiedi 'pass.txt' alla DRAROTIX srls" ;
            String xac = "Errore di licenza";
            Console.Out.WriteLine(xac);
            Console.Out.WriteLine(xms);
        }

        public static String getKey()
        {
            return licence.getmacAd();
        }


    }

}
