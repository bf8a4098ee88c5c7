using System;

namespace solvaZa.objectTTS.VAC
{
    /// <summary>
    /// Host TTS_VAC: master e porta.
    /// </summary>
    public class StructIniVAC
    {
        public string ipMaster = "";
        public string portVAC = "";
    }

    /// <summary>
    /// Stato della connessione con l'host TTS_VAC (0 connesso, 1 non connesso).
    /// </summary>
    public class HostVAC
    {
        public static int stateVac = 1;
    }
}
