// Stand-in for the OPC DA Automation server (OPCAutomation, COM): the item and item collection
// objects behind the library's OPCItem/OPCItems interfaces. An item's value is its line in
// opcda_items.txt (see OPCServer.cs); quality is good (192) when the item is in the file, bad (0)
// and no value when it is not.
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;

namespace OPCAutomation
{
    public class OPCItemsClass : OPCItems
    {
        private ArrayList items = new ArrayList();

        public bool DefaultIsActive { get; set; }

        // ItemSpecifier is the 1-based position of the item, as in COM collections
        public OPCItem Item(object ItemSpecifier)
        {
            return (OPCItem)items[Convert.ToInt32(ItemSpecifier) - 1];
        }

        public OPCItem AddItem(string ItemID, int ClientHandle)
        {
            OPCItem item = new OPCItemClass(ItemID);
            items.Add(item);
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class OPCItemClass : OPCItem
    {
        private string itemID;
        private object value = null;
        private short canType = (short)VarEnum.VT_EMPTY;

        public OPCItemClass(string eitemID)
        {
            itemID = eitemID;
        }

        public string ItemID { get { return itemID; } }
        public object Value { get { return value; } }
        public short CanonicalDataType { get { return canType; } }

        // cache and device read alike: the data file is read again
        public void Read(short Source, out object Value, out object Quality, out object TimeStamp)
        {
            string text;
            short quality = 0;
            value = null;
            if (OPCServer.letItems().TryGetValue(itemID, out text))
            {
                int iv;
                double dv;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out iv))
                {
                    value = iv;
                    canType = (short)VarEnum.VT_I4;
                }
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out dv))
                {
                    value = dv;
                    canType = (short)VarEnum.VT_R8;
                }
                else
                {
                    value = text;
                    canType = (short)VarEnum.VT_BSTR;
                }
                quality = 192;
            }
            Value = value;
            Quality = quality;
            TimeStamp = DateTime.Now;
        }

        public void Write(object Value)
        {
            OPCServer.putItem(itemID, Convert.ToString(Value, CultureInfo.InvariantCulture));
        }
    }
}
