using System;
using System.Collections;
using System.Xml;

namespace solvaZa.machine.opcClient.extraction
{
    /// <summary>
    /// Parses a TwinCAT symbol export (Symbol elements with Name and Type) into read item IDs, write
    /// item IDs and write types. Every symbol is read; a symbol is written only when its type has a
    /// VT_ translation, so write items and types stay paired.
    /// </summary>
    public class TwinCat
    {
        // external configuration file
        private string fOpcTc;                                  // OPC group file
        public TwinCat(string fOpcTc)
        {
            this.fOpcTc = fOpcTc;
        }
        // extraction method
        public ArrayList extOpcGroup()
        {
            ArrayList inItem = new ArrayList();
            ArrayList outItem = new ArrayList();
            ArrayList typeItem = new ArrayList();
            // read from external file
            try
            {
                XmlDocument conFDocum = new XmlDocument();
                conFDocum.Load(fOpcTc);
                XmlNodeList conSym = conFDocum.GetElementsByTagName("Symbol");
                for (int i = 0; i < conSym.Count; i++)
                {
                    XmlElement sym = (XmlElement)conSym[i];
                    XmlNodeList nName = sym.GetElementsByTagName("Name");
                    if (nName.Count == 0) continue;
                    string name = nName[0].InnerText.Trim();
                    if (name.Length == 0) continue;
                    XmlNodeList nType = sym.GetElementsByTagName("Type");
                    string type = (nType.Count > 0) ? convType(nType[0].InnerText.Trim()) : "";
                    // variables to read
                    inItem.Add(name);
                    // variables to write
                    if (type.Length > 0)
                    {
                        outItem.Add(name);
                        typeItem.Add(type);
                    }
                }
            }
            catch (Exception exOPC)
            {
                Console.Out.WriteLine(exOPC.Message);
            }
            ArrayList wrap = new ArrayList();
            wrap.Add(inItem);
            wrap.Add(outItem);
            wrap.Add(typeItem);
            return wrap;
        }
        // translation of the IEC type into the OPC variant type, "" when it has none
        private string convType(string iec)
        {
            string t = iec.ToUpper();
            // STRING(80) and the like
            if (t.StartsWith("STRING") || t.StartsWith("WSTRING")) return "VT_BSTR";
            switch (t)
            {
                case "BOOL": return "VT_BOOL";
                case "SINT": return "VT_I1";
                case "BYTE":
                case "USINT": return "VT_UI1";
                case "INT": return "VT_I2";
                case "WORD":
                case "UINT": return "VT_UI2";
                case "DINT": return "VT_I4";
                case "DWORD":
                case "UDINT": return "VT_UI4";
                case "REAL": return "VT_R4";
                case "LREAL": return "VT_R8";
            }
            return "";
        }
    }
}
