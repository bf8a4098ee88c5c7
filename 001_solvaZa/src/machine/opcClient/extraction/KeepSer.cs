/*
 * Reads an XML export that uses servermain-prefixed element names and turns it into the same three
 * lists FastS7 gives: read item ids, write item ids and write type names. Only the first Channel,
 * the first DeviceList inside it and the first Device in that list are used, and every Tag in that
 * device's TagList becomes an item id of the form channel.device.tag. extTag translates the
 * export's type names into VarEnum names so that putOPC in TtsOPC can pick a conversion, and
 * upper-cases the access text before extOpcGroup tests it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;

namespace solvaZa.machine.opcClient.extraction
{
    public class KeepSer
    {
        // external configuration file
        private string fOpcKp;                                  // OPC group file
        public KeepSer(string fOpcKp)
        {
            this.fOpcKp = fOpcKp;
        }
        private XmlDataDocument conFDocum = null;               // DOM annidato per descrizione esterna macchina
        private XmlElement conFElem = null;                     // elemento DOM annidato
        private XmlReader xReader = null;                       // Reader
        // extraction method
        public ArrayList extOpcGroup()
        {
            ArrayList inItem = new ArrayList();
            inItem.Clear();
            ArrayList outItem = new ArrayList();
            outItem.Clear();
            ArrayList typeItem = new ArrayList();
            typeItem.Clear();
            ArrayList tagItem = new ArrayList();
            tagItem.Clear();
            // read from external file
            try
            {
                readDocument();
                // read servermain:Channel
                conFElem = (XmlElement)conFDocum.GetElementsByTagName("servermain:Channel")[0];
                // The channel's name is the text of its first child node, so that child must be
                // the name element.
                string channelName = (conFElem.FirstChild).InnerText.Trim();
                XmlElement devList = (XmlElement)conFElem.GetElementsByTagName("servermain:DeviceList")[0];
                XmlElement device = (XmlElement) devList.GetElementsByTagName("servermain:Device")[0];

                string deviceName = ((XmlElement)device.GetElementsByTagName("servermain:Name")[0]).FirstChild.InnerText.Trim();

                XmlElement tagList = (XmlElement)device.GetElementsByTagName("servermain:TagList")[0];

                // GetElementsByTagName searches all descendants, so a Tag nested deeper inside the
                // TagList is taken as well.
                XmlNodeList conTag = tagList.GetElementsByTagName("servermain:Tag");
                for (int i = 0; i < conTag.Count; i++)
                {
                    tagItem.Add(extTag((XmlElement)conTag[i]));
                }
                // scann for build structure for TTS
                for (int i = 0; i < tagItem.Count; i++)
                {
                    // readwriteaccess was upper-cased in extTag, so the file's case does not
                    // matter: "Read/Write" becomes "READ/WRITE" and puts the tag in both lists.
                    Tag tagV = (Tag)tagItem[i];
                    // variables to read
                    if (tagV.readwriteaccess.IndexOf("READ") != -1)
                    {
                        // Example: channel "Ch1", device "Dev1" and tag "Temp" give the item id
                        // "Ch1.Dev1.Temp".
                        inItem.Add(channelName + "." + deviceName + "." + tagV.name);
                    }
                    // variables to write
                    if (tagV.readwriteaccess.IndexOf("WRITE") != -1)
                    {
                        outItem.Add(channelName + "." + deviceName + "." + tagV.name);
                        int ii = 0;
                        // Only types that extTag translated contain "VT_". Any other type is kept
                        // as it is, so each write item has its own type.
                        if ((ii = tagV.datatype.IndexOf("VT_")) != -1)
                        {
                            typeItem.Add(tagV.datatype.Substring(ii));
                        }
                        else
                        {
                            typeItem.Add(tagV.datatype);
                        }
                    }
                }
            }
            catch (Exception exOPC)
            {
                // Only printed; since every tag is parsed before any list is filled, an error in
                // any tag returns three empty lists.
                Console.Out.WriteLine(exOPC);
            }
            ArrayList wrap = new ArrayList();
            wrap.Clear();
            wrap.Add(inItem);
            wrap.Add(outItem);
            wrap.Add(typeItem);
            return wrap;
        }
        // estrazione elemento struct 
        private Tag extTag(XmlElement conFElem)
        {
            // A missing Name, DataType, ReadWriteAccess or Description element throws, which stops
            // the whole extraction. Known type names become VarEnum names, for example "Float"
            // becomes "VT_R4"; any other name, such as "Double", stays as it is and then matches
            // no VarEnum name in putOPC, so a write to that tag does nothing unless the field
            // supplies its own type.
            Tag tag = new Tag();
            tag.name = (conFElem.GetElementsByTagName("servermain:Name")[0]).FirstChild.InnerText.Trim();
            // datatype
            tag.datatype = (conFElem.GetElementsByTagName("servermain:DataType")[0]).FirstChild.InnerText.Trim();
            // translation
            if (tag.datatype.Equals("Char"))
             {
                tag.datatype = "VT_I1";
             }
             else if (tag.datatype.Equals("Short"))
             {
                tag.datatype = "VT_I2";
            }
            else if (tag.datatype.Equals("Long"))
            {
                tag.datatype = "VT_I4";
            }
            else if (tag.datatype.Equals("Float"))
            {
                tag.datatype = "VT_R4";
            }
            else if (tag.datatype.Equals("Byte"))
            {
                tag.datatype = "VT_UI1";
            }
            else if (tag.datatype.Equals("Word"))
            {
                tag.datatype = "VT_UI2";
            }
            else if (tag.datatype.Equals("Dword"))
            {
                tag.datatype = "VT_UI4";
            }
            else if (tag.datatype.Equals("Boolean"))
            {
                tag.datatype = "VT_BOOL";
            }
            else if (tag.datatype.Equals("String"))
            {
                tag.datatype = "VT_BSTR";
            }
            // access
            tag.readwriteaccess = (conFElem.GetElementsByTagName("servermain:ReadWriteAccess")[0]).FirstChild.InnerText.Trim().ToUpper();
            // description
            tag.description = (conFElem.GetElementsByTagName("servermain:Description")[0]).InnerText.Trim();


            // The name is the text of the Name element's first child, while the description uses
            // the element's own text and may be empty.
            return tag;
        }
        // reading method
        private void readDocument()
        {
            // Configurazione
            try
            {
                // Errors are ignored; a file that cannot be loaded leaves an empty document, and
                // the Channel lookup in extOpcGroup then fails.
                conFDocum = new XmlDataDocument();
                xReader = XmlReader.Create(fOpcKp);
                conFDocum.Load(xReader);
                xReader.Close();
            }
            catch (Exception exc)
            { }
        }
        // tag description
        public class Tag
        {
            public string name = "";
            public string datatype = "";
            public string readwriteaccess = "";
            public string description = "";
        }
    }
}
