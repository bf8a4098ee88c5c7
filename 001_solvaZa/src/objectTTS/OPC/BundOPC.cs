using System;
using System.Collections;

namespace solvaZa.objectTTS.OPC
{
    /// <summary>
    /// Tabella delle variabili (FieldOPC) di un tipo macchina.
    /// </summary>
    public class BundOPC
    {
        public string typeMach = "";
        public ArrayList tabOPC = new ArrayList();
    }

    /// <summary>
    /// Variabile della tabella: access contiene "Read" e/o "Write", varType il tipo (es. "String").
    /// </summary>
    public class FieldOPC
    {
        public string row = "";
        public string item = "";
        public string varType = "";
        public string access = "";
        public string comment = "";
    }
}
