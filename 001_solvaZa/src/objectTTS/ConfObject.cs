/*
 * Loading and saving both run through reflection over each structure's public instance fields.
 * letRoot loads the file. letAllConf sorts the root's children by tag into five lists and has
 * letObj fill a fresh instance of each. readSpecial fills the existing strTTS.specialParm in
 * place. setAllConf builds a new document with putObj and overwrites the file. The tagS and typeS
 * arrays map tags to types in both directions, so they must stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.VAC;
using solvaZa.objectTTS.WebServer;
using solvaZa.userTTS;

namespace solvaZa.objectTTS
{
    /// <summary>
    /// Reads and writes confObjectTTS.xml in the working directory. Under the root Configurazioni
    /// every structure is one element whose public fields are attributes; an ArrayList field is a
    /// child element named after the field, holding its items (a text item is obj str="...").
    /// </summary>
    public class ConfObject
    {
        private string fileConf = "confObjectTTS.xml";
        private StrTTS strTTS;

        /// <summary>
        /// Each tag pairs with the type at the same index in typeS, and both arrays hold 11
        /// entries. A structure added to one array without the other shifts every later pairing.
        /// </summary>
        private static string[] tagS = { "Master", "Slave", "Hwo", "Mask", "Machine", "HostDB", "HostVAC", "HostWEB", "TabOPC", "FieldOPC", "Special" };
        private static Type[] typeS = { typeof(StructMaster), typeof(StructSlave), typeof(StructHwo), typeof(StructMask), typeof(StructMachine),
                                        typeof(StructIniDB), typeof(StructIniVAC), typeof(StructIniWebServer), typeof(BundOPC), typeof(FieldOPC), typeof(StrTTS.SpeialParm) };

        public ConfObject(StrTTS estrTTS)
        {
            strTTS = estrTTS;
        }

        /// <summary>
        /// Fills strTTS.specialParm from the Special element, if the file has one.
        /// </summary>
        public void readSpecial()
        {
            XmlElement root = letRoot();
            // The indexer returns the first child element named Special. When the file has none,
            // specialParm keeps whatever values it already had.
            if (root != null && root["Special"] != null)
            {
                // letObj writes into the existing object rather than replacing it, so fields
                // without an attribute keep their current values.
                letObj(root["Special"], strTTS.specialParm);
            }
        }

        /// <summary>
        /// [0] masters, [1] masks, [2] machines, [3] host entries, [4] List of BundOPC. A missing
        /// file gives five empty lists.
        /// </summary>
        public ArrayList letAllConf()
        {
            ArrayList mast = new ArrayList();
            ArrayList mask = new ArrayList();
            ArrayList mach = new ArrayList();
            ArrayList host = new ArrayList();
            List<BundOPC> bund = new List<BundOPC>();

            // letRoot returns null for a missing or unreadable file, which leaves all five lists
            // empty.
            XmlElement root = letRoot();
            if (root != null)
            {
                foreach (XmlNode nd in root.ChildNodes)
                {
                    XmlElement el = nd as XmlElement;
                    if (el == null) continue;
                    // Only the tags listed here are read at the top level. Special is handled by
                    // readSpecial, and every other tag is skipped.
                    switch (el.Name)
                    {
                        case "Master": mast.Add(letObj(el, new StructMaster())); break;
                        case "Mask": mask.Add(letObj(el, new StructMask())); break;
                        case "Machine": mach.Add(letObj(el, new StructMachine())); break;
                        // Plain Host strings and the HostDB, HostVAC and HostWEB objects all go
                        // into the same list, so its entries are of mixed types.
                        case "Host": host.Add(el.GetAttribute("hostCon")); break;
                        case "HostDB": host.Add(letObj(el, new StructIniDB())); break;
                        case "HostVAC": host.Add(letObj(el, new StructIniVAC())); break;
                        case "HostWEB": host.Add(letObj(el, new StructIniWebServer())); break;
                        case "TabOPC": bund.Add((BundOPC)letObj(el, new BundOPC())); break;
                    }
                }
            }
            return new ArrayList { mast, mask, mach, host, bund };
        }

        /// <summary>
        /// Rewrites the whole file from the same layout letAllConf returns (lists may be ArrayList
        /// or List; null entries are skipped), plus strTTS.specialParm.
        /// </summary>
        public void setAllConf(ArrayList confTTS)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement("Configurazioni");
            doc.AppendChild(root);
            // Entries that are not lists are skipped. Elements are written in list order;
            // letAllConf sorts them back by tag, so a save followed by a load returns the same
            // layout.
            for (int k = 0; k < confTTS.Count; k++)
            {
                IList li = confTTS[k] as IList;
                if (li == null) continue;
                foreach (object o in li)
                {
                    // A string can only come from a Host entry, so it is written back as a Host
                    // element with a hostCon attribute.
                    if (o is string)
                    {
                        XmlElement h = doc.CreateElement("Host");
                        h.SetAttribute("hostCon", (string)o);
                        root.AppendChild(h);
                    }
                    else if (o != null)
                    {
                        root.AppendChild(putObj(doc, o));
                    }
                }
            }
            // specialParm is appended once, after all the lists, where readSpecial looks for it.
            root.AppendChild(putObj(doc, strTTS.specialParm));
            doc.Save(fileConf);
        }

        private XmlElement letRoot()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileConf);
                return doc.DocumentElement;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(fileConf + ": " + e.Message);
            }
            return null;
        }

        private XmlElement putObj(XmlDocument doc, object o)
        {
            // The lookup matches the exact runtime type. A type absent from typeS is written under
            // its own class name, and letAllConf's switch does not read that tag back.
            int t = Array.IndexOf(typeS, o.GetType());
            XmlElement el = doc.CreateElement(t < 0 ? o.GetType().Name : tagS[t]);
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object v = f.GetValue(o);
                if (f.FieldType == typeof(ArrayList))
                {
                    XmlElement li = doc.CreateElement(f.Name);
                    if (v != null)
                    {
                        foreach (object it in (ArrayList)v)
                        {
                            // Items of a type in typeS nest as full elements. Any other item,
                            // including null, is stored as its ToString text and comes back as a
                            // string; a null item comes back as "".
                            if (it != null && Array.IndexOf(typeS, it.GetType()) >= 0)
                            {
                                li.AppendChild(putObj(doc, it));
                            }
                            else
                            {
                                XmlElement s = doc.CreateElement("obj");
                                s.SetAttribute("str", it == null ? "" : it.ToString());
                                li.AppendChild(s);
                            }
                        }
                    }
                    el.AppendChild(li);
                }
                else
                {
                    // Invariant culture writes 1.5 as "1.5" whatever the machine's locale, which
                    // matches the parse in letObj.
                    el.SetAttribute(f.Name, v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture));
                }
            }
            return el;
        }

        // An attribute that is missing or does not convert leaves the field at its default.
        private object letObj(XmlElement el, object o)
        {
            // A failure on one field is caught and does not stop the others. For example, an int
            // field with the attribute "abc" makes ChangeType throw, so that field keeps its
            // default and the loop moves on.
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                try
                {
                    if (f.FieldType == typeof(ArrayList))
                    {
                        ArrayList li = new ArrayList();
                        if (el[f.Name] != null)
                        {
                            foreach (XmlNode nd in el[f.Name].ChildNodes)
                            {
                                XmlElement it = nd as XmlElement;
                                if (it == null) continue;
                                // A tag found in tagS creates the paired type and fills it
                                // recursively. Any other tag is read as text; GetAttribute gives
                                // "" when str is absent.
                                int t = Array.IndexOf(tagS, it.Name);
                                if (t < 0)
                                    li.Add(it.GetAttribute("str"));
                                else
                                    li.Add(letObj(it, Activator.CreateInstance(typeS[t])));
                            }
                        }
                        // An ArrayList field is always replaced, and it becomes an empty list when
                        // the element has no child with the field's name.
                        f.SetValue(o, li);
                    }
                    else if (el.HasAttribute(f.Name))
                    {
                        f.SetValue(o, Convert.ChangeType(el.GetAttribute(f.Name), f.FieldType, CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception)
                { }
            }
            return o;
        }
    }
}
