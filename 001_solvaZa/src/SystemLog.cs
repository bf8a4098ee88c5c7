using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace solvaZa
{
    /// <summary>
    /// System log of the engine: each line is appended, with its date, to the log file;
    /// fl_consol sends the messages that are not logged to the console
    /// </summary>
    public class SystemLog
    {
        public bool fl_consol = true;
        private string fileLog = "logTTS.txt";

        public SystemLog(string efileLog, bool efl_consol)
        {
            fileLog = efileLog;
            fl_consol = efl_consol;
        }
        /// <summary>
        /// Date and time that starts every line of the log
        /// </summary>
        public string letDate()
        {
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " ";
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void writelog(string text)
        {
            try
            {
                File.AppendAllText(fileLog, letDate() + text + Environment.NewLine);
                if (fl_consol)
                    Console.Out.WriteLine(letDate() + text);
            }
            catch (Exception) { }
        }
    }
}
