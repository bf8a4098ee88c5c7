using System;

namespace solvaZa.objectTTS.DB
{
    /// <summary>
    /// One field of a record: column name, value and the row it belongs to
    /// </summary>
    public class FieldColumn : ICloneable
    {
        public string nameField = "";
        public object objField = null;
        public string row = "";

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
