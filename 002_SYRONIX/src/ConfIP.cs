/*
 * Reads and rewrites the eUrl attribute of the first Machine element in an XML configuration file.
 * updateIP turns an address into an OPC UA URL and saves the whole document, while getIp returns
 * the stored attribute value trimmed, which is the full URL and not only the address. Both reload
 * the file into the shared conFDocum field through readDocument first, and writeDocument saves
 * that same field. Errors come back as false or an empty string, not as exceptions.
 */
using System;
using System.Xml;
using solvaZa;

namespace SYRONIX
{
    public class ConfIP
    {
        String fileConf = "confObjectTTS.xml";
        private System.Xml.XmlDataDocument conFDocum = null;
        private System.Xml.XmlElement conFElem = null;
        private System.Xml.XmlReader xReader = null;
        private System.Xml.XmlWriter xWriter = null;

        public ConfIP()
        {
        }
        public bool updateIP(String ipText)
        {
            try
            {
                if (readDocument())
                {

                    conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");//Trova l'elemento Configurazioni

                    // The path starts with //, so the search covers the whole document, not only
                    // the children of Configurazioni.
                    XmlNodeList listaMachine = conFElem.SelectNodes("//Machine");// per ogni Machine

                    // If there is no Machine element, this yields null and the next line throws,
                    // so the method returns false.
                    XmlElement mach = (System.Xml.XmlElement)listaMachine[0];
                    System.Xml.XmlNode itemEurl = mach.Attributes.GetNamedItem("eUrl");
                    itemEurl.Value = "opc.tcp://" + ipText + ":4840"; //imposta l'url

                    return writeDocument();
                }
            }
            catch (Exception)
            {
                //do nothing
            }

            // Reached when the read fails or any step above throws.
            return false;
        }

        public String getIp()
        {

            try
            {
                if (readDocument())
                {

                    conFElem = (XmlElement)conFDocum.SelectSingleNode("//Configurazioni");//Trova l'elemento Configurazioni

                    XmlNodeList listaMachine = conFElem.SelectNodes("//Machine");// per ogni Machine

                    XmlElement mach = (System.Xml.XmlElement)listaMachine[0];
                    System.Xml.XmlNode itemEurl = mach.Attributes.GetNamedItem("eUrl");
                    return itemEurl.Value.Trim();
                }
            }
            catch (Exception)
            {
                //do nothing
            }

            return "";
        }

        private bool readDocument()
        {
            bool retVal = true;

            try
            {
                //UTILITA per la lettura documento xml
                conFDocum = new XmlDataDocument();
                // The relative name is resolved against the process's current working directory.
                xReader = XmlReader.Create(fileConf);
                conFDocum.Load(xReader);
            }
            catch (Exception)
            {
                retVal = false;
            }
            finally
            {
                xReader?.Close();
            }
            return retVal;
        }

        private bool writeDocument()
        {

            bool retVal = true;

            try
            {
                //UTILITA per la scrittura documento xml
                xWriter = XmlWriter.Create(fileConf);
                conFDocum.WriteContentTo(xWriter);

            }
            catch (Exception)
            {
                retVal = false;
            }
            finally
            {
                // Closing flushes the writer's buffered output to the file.
                xWriter.Close();
            }
            return retVal;

        }
    }
}
