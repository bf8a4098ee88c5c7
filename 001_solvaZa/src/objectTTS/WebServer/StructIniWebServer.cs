using System;

namespace solvaZa.objectTTS.WebServer
{
    /// <summary>
    /// Server HTTP del configuratore: cartelle vuote lasciano i valori di default di StrTTS.initialize.
    /// </summary>
    public class StructIniWebServer
    {
        public string workingDir = "";
        public string phpDir = "";
        public string classHandler = "";
        public string localHost = "";
        public int portHTTP = 8090;
    }
}
