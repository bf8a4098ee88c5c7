using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// The code reads and writes its files in the working directory: each test runs in a fresh one
    /// </summary>
    public class TestDir : IDisposable
    {
        private readonly string old;
        public readonly string dir;

        public TestDir()
        {
            old = Environment.CurrentDirectory;
            dir = Path.Combine(Path.GetTempPath(), "solvaZaTest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
        }

        /// <summary>
        /// The licensed state, set from the test itself (PLAN: no pass is ever made)
        /// </summary>
        public static void licence(bool on)
        {
            typeof(solvaZa.objectTTS.SignalState).GetField("flsecur", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, on);
        }

        public static int freePort()
        {
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = old;
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
