using System;

namespace solvaZa
{
    /// <summary>
    /// Error of the engine and of its objects (master, slave, hardware object, VAC, VSC)
    /// </summary>
    public class TTSException : Exception
    {
        public TTSException(string message) : base(message)
        {
        }
    }
}
