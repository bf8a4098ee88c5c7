/*
 * Reads an XML export of tags and turns it into the item configuration TtsOPC gives an OPCClient:
 * read item ids, write item ids and one write type name for each write id. The server prefix comes
 * from the name attribute of the first PLC element, and every tag element anywhere in the file
 * becomes a Tag whose fields all carry the name of the tag's parent element as a prefix.
 * extOpcGroup loads the file through readDocument, parses every tag first and only then sorts them
 * by access rights.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;

namespace solvaZa.machine.opcClient.extraction
{
    public class FastS7
    {
        // external configuration file
        private string fOpcS7;                                  // OPC group file
        public FastS7(string fOpcS7)
        {
            this.fOpcS7 = fOpcS7;
        }
        /// <summary>
        /// Filled by readDocument; if the file cannot be read it stays an empty document, so the
        /// first query in extOpcGroup finds no element and throws.
        /// </summary>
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
                // read name server
                conFElem = (XmlElement)conFDocum.SelectSingleNode("//PLC");
                string server = conFElem.Attributes.GetNamedItem("name").Value;
                // read structure mapping 
                XmlNodeList conTag = conFDocum.SelectNodes("//tag");
                for (int i = 0; i < conTag.Count; i++)
                {
                    tagItem.Add(extTag((XmlElement)conTag[i]));
                }
                // scann for build structure for TTS
                for (int i = 0; i < tagItem.Count; i++)
                {
                    // accessrights carries the parent prefix, and the test is a case-sensitive
                    // search for "READ" or "WRITE", so a tag whose rights hold both words goes
                    // into both lists.
                    Tag tagV = (Tag) tagItem[i];
                    // variables to read
                    if (tagV.accessrights.IndexOf("READ") != -1)
                    {
                        // Example: server "P1", parent "DB1" and name "Speed" give the item id
                        // "P1.DB1.Speed".
                        inItem.Add(server + "." + tagV.name);
                    }
                    // variables to write
                    if (tagV.accessrights.IndexOf("WRITE") != -1)
                    {
                        outItem.Add(server + "." + tagV.name);
                        int ii = 0;
                        if ((ii = tagV.datatype.IndexOf("VT_")) !=-1)
                        {
                            // Strips the parent prefix. For example, "DB1.VT_I2" gives "VT_I2". A
                            // write tag without "VT_" keeps its type as it is.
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
                // The exception is only printed. The three lists are filled only after every tag
                // was parsed, so an error while reading the file or any tag returns three empty
                // lists.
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
            // Each field is read from the first child element of that name; a missing element
            // gives null and throws, which extOpcGroup catches. comment uses the element's own
            // text, so it may be empty, while the other fields use the text of the element's first
            // child node.
            Tag tag = new Tag();
            // name
            string parent = conFElem.ParentNode.Name;
            tag.name = parent + "." + (conFElem.GetElementsByTagName("name")[0]).FirstChild.InnerText.Trim();
            // comment
            tag.comment = parent + "."  + (conFElem.GetElementsByTagName("comment")[0]).InnerText.Trim();
            // databyte
            tag.databyte = parent + "."  + (conFElem.GetElementsByTagName("databyte")[0]).FirstChild.InnerText.Trim();
            // datatype
            tag.datatype = parent + "."  + (conFElem.GetElementsByTagName("datatype")[0]).FirstChild.InnerText.Trim();
            // datablock
            tag.datablock = parent + "."  + (conFElem.GetElementsByTagName("datablock")[0]).FirstChild.InnerText.Trim();
            // access
            tag.accessrights = parent + "."  + (conFElem.GetElementsByTagName("accessrights")[0]).FirstChild.InnerText.Trim();
            // databit
            if (tag.datatype.IndexOf("VT_BOOL") != -1)
            {
                // databit is read only when the type contains VT_BOOL, so other tags need no
                // databit element.
                tag.databit = parent + "."  + (conFElem.GetElementsByTagName("databit")[0]).FirstChild.InnerText.Trim();
            }

            return tag;
        }
        // reading method
        private void readDocument()
        {
            // Configurazione
            try
            {
                // Any error while opening or loading is ignored; extOpcGroup then fails on its
                // first query.
                conFDocum = new XmlDataDocument();
                xReader = XmlReader.Create(fOpcS7);
                conFDocum.Load(xReader);
                xReader.Close();
            }
            catch (Exception exc)
            {  }
        }
        // tag description
        public class Tag
        {
            public string name = "";
            public string comment = "";
            public string databyte = "";
            public string datatype = "";
            public string datablock = "";
            public string accessrights = "";
            public string databit = "";
        }
    }
}
