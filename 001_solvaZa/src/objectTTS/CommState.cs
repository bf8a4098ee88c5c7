/*
 * Keeps small integer states on disk as XML: one table keyed by an imast/islv pair, one keyed by a
 * type string. Each public read or write reloads the whole file into the shared conFDocum field
 * and points conFElem at its Configurazioni element. If the load fails, the file is rebuilt from
 * the header resource before going on. Lookups return the first matching record or a fixed
 * default. Updates change the first match in place or append a filled copy of a prototype record,
 * then save the document over the file.
 */
using System;
using System.IO;
using System.Xml;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS;
using solvaZa.userTTS;

namespace solvaZa.objectTTS
{
    /// <summary>
    /// Holds per-controller states in stateObjectTTS.xml and per-machine-type states in
    /// stateMachine.xml, both relative to the working directory. Every call rereads the whole
    /// file, and receiveState and receiveStateMach write it back whole.
    /// </summary>
    public class CommState
    {
        /// <summary>
        /// Passed in by the constructor; this class only stores it and exposes it through
        /// isExternMode and setExternMode.
        /// </summary>
        private bool externMode;
        /// <summary>
        /// Holds whatever the latest readDocument loaded, and writeDocument saves whatever it holds
        /// at that moment, so each method must read before it writes.
        /// </summary>
        private XmlDataDocument conFDocum = null;
        private XmlElement conFElem = null;
        private XmlReader xReader = null;
        private XmlWriter xWriter = null;
        private StrTTS strTTS;
        private string fileState = "stateObjectTTS.xml";
        private string fileStMach = "stateMachine.xml";
        bool flCreate;
        private CopyFile fileCopy;
        FileStream dat = null;
        private solvaZa.objectTTS.Util.Utility util;

        public CommState(bool eMode, StrTTS estrTTS)

        {
            externMode = eMode;
            strTTS = estrTTS;
            fileCopy = new CopyFile();
            util = new solvaZa.objectTTS.Util.Utility();
            create();
        }

        /// <summary>
        /// When stateObjectTTS.xml exists, it is only opened and closed again, so an unreadable
        /// file is reported on the console and left unchanged. When it is missing, both files get
        /// the header resource. A missing stateMachine.xml next to an existing state file is left
        /// to the recovery in sendStateMach and receiveStateMach.
        /// </summary>
        public void create()
        {
            flCreate = true;
            if (File.Exists(fileState))
            {
                try
                {
                    dat = File.OpenRead(fileState);
                    dat.Close();
                }
                catch (Exception ioex)
                {
                    Console.Out.WriteLine(ioex);
                }
            }
            else
            {
                try
                {
                    util.writeFile(solvaZa.Properties.Resources.header, fileState);
                    util.writeFile(solvaZa.Properties.Resources.header, fileStMach);
                }
                catch (Exception ioex)
                {
                    Console.Out.WriteLine(ioex);
                }
            }
        }

        /// <summary>
        /// Returns the saved state of the first StateTTS record whose imast and islv equal the
        /// arguments. When none matches, it returns 4 if mastSlv is true and 3 if it is false; for
        /// example, with no saved records, sendState(false, 1, 2) returns 3.
        /// </summary>
        public int sendState( bool mastSlv, int imast, int islv)
        {
            int state = 4;
            if (! mastSlv)
            {
                state = 3;
            }
            bool flOk = true;
           
            try
            {
                flOk = readDocument(fileState);
                conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
            }
            catch (Exception exc)
            {
                flOk = false;
            }
            finally
            {
                // An unreadable or rootless file is replaced by the empty header and read again,
                // so any saved states in it are lost.
                if (!flOk)
                {
                    File.Delete(fileState);
                    util.writeFile(solvaZa.Properties.Resources.header, fileState);
                    readDocument(fileState);
                    conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
                }
            }
            // The path starts with //, so it matches StateTTS elements anywhere in the document,
            // not only children of conFElem, and the first one in document order wins.
            XmlNodeList nodeList = conFElem.SelectNodes("//StateTTS");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement node = (XmlElement)nodeList[i];
                int im = Convert.ToInt32(node.Attributes.GetNamedItem("imast").Value.Trim());
                int isv = Convert.ToInt32(node.Attributes.GetNamedItem("islv").Value.Trim());
                int st = Convert.ToInt32(node.Attributes.GetNamedItem("state").Value.Trim());
                if (imast == im && islv == isv)
                {
                    return st;
                }
            }
            return state;
        }

        /// <summary>
        /// Stores sts for the imast/islv pair and then writes the whole file back. A file that
        /// failed to load has already been reset to the header, so the save leaves only this one
        /// record.
        /// </summary>
        public void receiveState(int imast, int islv, int sts)
        {
            bool flOk = true;
            try
            {
                flOk = readDocument(fileState);
                conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
            }
            catch (Exception exc)
            {
                flOk = false;
            }
            finally
            {
                if (!flOk)
                {
                    File.Delete(fileState);
                    util.writeFile(solvaZa.Properties.Resources.header, fileState);
                    readDocument(fileState);
                    conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
                }
            }
            XmlNodeList nodeList = conFElem.SelectNodes("//StateTTS");
            XmlDocument dc = new XmlDocument();
            // The protstate resource supplies a prototype StateTTS element; its imast, islv and
            // state attributes are filled only when no existing record matches.
            dc.LoadXml(solvaZa.Properties.Resources.protstate);
            XmlElement node0 = (XmlElement)dc.SelectSingleNode("//StateTTS");
            bool found = false;
            for (int i = 0; i < nodeList.Count; i++)
            {

                XmlElement node = (XmlElement)nodeList[i];
                int im = Convert.ToInt32(node.Attributes.GetNamedItem("imast").Value.Trim());
                int isv = Convert.ToInt32(node.Attributes.GetNamedItem("islv").Value.Trim());
                if (imast == im && islv == isv)
                {
                    found = true;
                    node.Attributes.GetNamedItem("state").Value = sts.ToString();
                    break;
                }
            }
            if (!found)
            {
                node0.Attributes.GetNamedItem("imast").Value = imast.ToString();
                node0.Attributes.GetNamedItem("islv").Value = islv.ToString();
                node0.Attributes.GetNamedItem("state").Value = sts.ToString();
                // The filled prototype belongs to dc, so it must be imported into conFDocum before
                // it can be appended; appending a node owned by another document throws.
                XmlNode node1 = conFDocum.ImportNode(dc.SelectSingleNode("//StateTTS"), true);
                conFElem.AppendChild(node1);
            }
            // The save recreates the file from the in-memory copy, so anything written to the file
            // since the read above is overwritten.
            writeDocument(fileState);
            return;
        }
       
        /// <summary>
        /// Returns the state of the first StateMachine record whose trimmed type equals type, or 2
        /// when none matches. The comparison is ordinal and case-sensitive, and the argument itself
        /// is not trimmed, so " A" never matches a stored "A".
        /// </summary>
        public int sendStateMach(string type)
        { 
            int sm = 2;
            bool flOk = true;
            try
            {
                flOk = readDocument(fileStMach);
                conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
            }
            catch (Exception exc)
            {
                flOk = false;
            }
            finally
            {
                if (!flOk)
                {
                    File.Delete(fileStMach);
                    util.writeFile(solvaZa.Properties.Resources.header, fileStMach);
                    readDocument(fileStMach);
                    conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
                }
            }
            XmlNodeList nodeList = conFElem.SelectNodes("//StateMachine");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement node = (XmlElement)nodeList[i];
                string t = node.Attributes.GetNamedItem("type").Value.Trim();
                int s = Convert.ToInt32(node.Attributes.GetNamedItem("state").Value.Trim());
                if (t.Equals (type))
                {
                    return s;
                }
            }
            return sm;
        }

        /// <summary>
        /// Same update-or-append as receiveState, keyed by type and using the protstatemach
        /// prototype. Because only the stored value is trimmed before comparing, a type passed with
        /// surrounding spaces never matches and appends a new record on every call.
        /// </summary>
        public void receiveStateMach(string type, int stm)
        {
            bool flOk = true;
            try
            {
                flOk = readDocument(fileStMach);
                conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
            }
            catch (Exception exc)
            {
                flOk = false;
            }
            finally
            {
                if (!flOk)
                {
                    File.Delete(fileStMach);
                    util.writeFile(solvaZa.Properties.Resources.header, fileStMach);
                    readDocument(fileStMach);
                    conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");
                }
            }
            XmlNodeList nodeList = conFElem.SelectNodes("//StateMachine");
            XmlDocument dc = new XmlDocument();
            dc.LoadXml(solvaZa.Properties.Resources.protstatemach);
            XmlElement node0 = (XmlElement)dc.SelectSingleNode("//StateMachine");
            bool found = false;
            for (int i = 0; i < nodeList.Count; i++)
            {

                XmlElement node = (XmlElement)nodeList[i];
                string t = node.Attributes.GetNamedItem("type").Value.Trim();
                if (t.Equals(type))
                {
                    found = true;
                    node.Attributes.GetNamedItem("state").Value = stm.ToString();
                    break;
                }
            }
            if (!found)
            {
                node0.Attributes.GetNamedItem("type").Value = type;
                node0.Attributes.GetNamedItem("state").Value = stm.ToString();
                XmlNode node1 = conFDocum.ImportNode(dc.SelectSingleNode("//StateMachine"), true);
                conFElem.AppendChild(node1);
            }
            writeDocument(fileStMach);
            return;
        }

        /// <summary>
        /// Loads filePath into a new XmlDataDocument assigned to conFDocum, discarding the previous
        /// one. Any failure, including a missing file or malformed XML, returns false instead of
        /// throwing.
        /// </summary>
        public bool readDocument(string filePath)
        {
            bool status = true;
            try
            {
                conFDocum = new XmlDataDocument();
                xReader = XmlReader.Create(filePath);
                conFDocum.Load(xReader);
            }
            catch (Exception exc)
            {
                status = false;
            }
            finally
            {
                xReader?.Close();
            }
            return status;
        }

        /// <summary>
        /// Writes every child of conFDocum, including any XML declaration, to a writer that creates
        /// or replaces filePath. Default writer settings give unindented UTF-8. Closing in finally
        /// flushes the output; the method returns false if creating or writing threw.
        /// </summary>
        private bool writeDocument(string filePath)
        {
            bool status = true;
            try
            {
                xWriter = XmlWriter.Create(filePath);
                conFDocum.WriteContentTo(xWriter);
            }
            catch (Exception exc)
            {
                status = false;
            }
            finally
            {
                xWriter?.Close();
            }
            return status;
        }

        public bool isExternMode()
        {
            return externMode;
        }

        public void setExternMode(bool externMode)
        {
            this.externMode = externMode;
        }
    }
}
