using System;

namespace solvaZa
{
    /// <summary>
    /// Frame queued for the engine: the text received and the name of who sent it
    /// (master address or "MACHINE_" + machine type)
    /// </summary>
    public class Strframe
    {
        public string Frame = "";
        public string NAMEm = "";
    }
}
