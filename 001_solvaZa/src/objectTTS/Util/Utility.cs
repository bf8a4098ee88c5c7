using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.OPC;

namespace solvaZa.objectTTS.Util
{
    /// <summary>
    /// Helpers shared by the engine, the machines and the databases
    /// </summary>
    public class Utility
    {
        public Utility()
        {
        }

        /// <summary>
        /// The field named name among fims, or null
        /// </summary>
        public FieldInfo actLoad(FieldInfo[] fims, string name)
        {
            foreach (FieldInfo f in fims)
                if (f.Name.Equals(name)) return f;
            return null;
        }

        /// <summary>
        /// Writes text over the file, creating it
        /// </summary>
        public bool writeFile(string text, string file)
        {
            try
            {
                File.WriteAllText(file, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the lines over the file, creating it
        /// </summary>
        public bool writeFile(string[] lines, string file)
        {
            return writeFile(string.Join(Environment.NewLine, lines) + Environment.NewLine, file);
        }

        /// <summary>
        /// The lines of a file; with trim each line is trimmed and empty lines are left out.
        /// A file that can't be read gives an empty list.
        /// </summary>
        public ArrayList readFile(string file, bool trim)
        {
            ArrayList arr = new ArrayList();
            try
            {
                foreach (string l in File.ReadAllLines(file))
                {
                    if (!trim) arr.Add(l);
                    else if (l.Trim().Length > 0) arr.Add(l.Trim());
                }
            }
            catch (Exception) { }
            return arr;
        }

        /// <summary>
        /// Format for decimal.ToString: precision digits in all, decimals of them after the
        /// point, e.g. (6, 2) gives "0000.00"
        /// </summary>
        public string formatDec(int precision, int decimals)
        {
            int intDigits = Math.Max(1, precision - decimals);
            string f = new string('0', intDigits);
            if (decimals > 0) f += "." + new string('0', decimals);
            return f;
        }

        /// <summary>
        /// Pads text on the left with '0' up to len characters, or cuts it to len
        /// </summary>
        public string normBin(string text, int len)
        {
            if (text.Length > len) return text.Substring(0, len);
            return text.PadLeft(len, '0');
        }

        /// <summary>
        /// Pads a number on the left with '0' up to len characters
        /// </summary>
        public string norM(string text, int len)
        {
            return text.PadLeft(len, '0');
        }

        /// <summary>
        /// Two hex digits of a character, e.g. 'A' gives "41"
        /// </summary>
        public string inthex(char chr)
        {
            return ((int)chr).ToString("X2");
        }

        /// <summary>
        /// Value of a hex string, e.g. "41" gives 65
        /// </summary>
        public int strhex(string hex)
        {
            return Convert.ToInt32(hex, 16);
        }

        /// <summary>
        /// A decimal number as two hex digits, e.g. "10" gives "0A"
        /// </summary>
        public string decAscHex(string dec)
        {
            return Convert.ToInt32(dec).ToString("X2");
        }

        /// <summary>
        /// Values of an ini file in order (port, user, password): a "key=value" line gives its
        /// value, sections and comments are skipped
        /// </summary>
        public ArrayList readIniServer(string file)
        {
            ArrayList ret = new ArrayList();
            foreach (string l in readFile(file, true))
            {
                if (l.StartsWith("[") || l.StartsWith(";") || l.StartsWith("#")) continue;
                int p = l.IndexOf('=');
                ret.Add(p == -1 ? l : l.Substring(p + 1).Trim());
            }
            return ret;
        }

        /// <summary>
        /// Names of the Heidenhain connections, one a line in connHeidenhain.txt
        /// </summary>
        public List<string> readConHeidenhain()
        {
            List<string> ret = new List<string>();
            foreach (string l in readFile("connHeidenhain.txt", true))
                ret.Add(l);
            return ret;
        }

        /// <summary>
        /// The items of the table that the field list selects ("*", null or empty selects all)
        /// </summary>
        public List<string> listField(ArrayList tabOPC, List<string> fieldList)
        {
            List<string> ret = new List<string>();
            foreach (FieldOPC f in tabOPC)
                if (isField(fieldList, f.item)) ret.Add(f.item);
            return ret;
        }

        /// <summary>
        /// True when the topic matches a subscribed item of the table (MQTT wildcards + and #)
        /// and the field list selects it
        /// </summary>
        public bool filterMQTT(ArrayList tabOPC, List<string> fieldList, string topic)
        {
            if (!isField(fieldList, topic)) return false;
            foreach (FieldOPC f in tabOPC)
            {
                string pat = "^" + Regex.Escape(f.item).Replace("\\+", "[^/]*").Replace("\\#", ".*") + "$";
                if (f.item.Equals("#") || Regex.IsMatch(topic, pat)) return true;
            }
            return false;
        }

        private bool isField(List<string> fieldList, string name)
        {
            return fieldList == null || fieldList.Count == 0 || fieldList.Contains("*") || fieldList.Contains(name);
        }

        /// <summary>
        /// Applies the reading options to the rows (ArrayList of FieldColumn) a machine read:
        /// with variation only the fields whose value changed since the previous reading are kept;
        /// with jsConv each row becomes one field named jsName holding the row as JSON.
        /// Returns [rows, this reading for the next call].
        /// </summary>
        public ArrayList[] manParmMachine(ArrayList record, ArrayList pre, bool variation, bool jsConv, string jsName, int row)
        {
            Dictionary<string, string> old = new Dictionary<string, string>();
            if (pre != null)
                foreach (IList r in pre)
                    foreach (FieldColumn f in r)
                        old[f.nameField] = f.objField?.ToString();
            ArrayList ret = new ArrayList();
            foreach (IList r in record)
            {
                ArrayList nr = new ArrayList();
                foreach (FieldColumn f in r)
                {
                    string v;
                    if (!variation || !old.TryGetValue(f.nameField, out v) || v != f.objField?.ToString())
                        nr.Add(f);
                }
                if (nr.Count == 0) continue;
                if (jsConv)
                {
                    Dictionary<string, object> js = new Dictionary<string, object>();
                    foreach (FieldColumn f in nr) js[f.nameField] = f.objField;
                    FieldColumn fj = new FieldColumn();
                    fj.nameField = jsName;
                    fj.objField = JsonConvert.SerializeObject(js);
                    fj.row = ((FieldColumn)nr[0]).row;
                    nr = new ArrayList { fj };
                }
                ret.Add(nr);
            }
            return new ArrayList[] { ret, record };
        }
    }
}
