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

        public void Dispose()
        {
            Environment.CurrentDirectory = old;
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
