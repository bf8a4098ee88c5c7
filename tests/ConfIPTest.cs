/*
 * Checks ConfIP against a confObjectTTS.xml in the working directory: getIp gives the first
 * Machine's eUrl, updateIP swaps only its host, and a missing or write-locked file makes updateIP
 * fail.
 */
using System.IO;
using SYRONIX;
using Xunit;

namespace tests
{
    public class ConfIPTest
    {
        /// <summary>
        /// Two machines let the test see that only the first eUrl changes, with port 4840 kept.
        /// </summary>
        private const string conf = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Configurazioni>\n" +
            "<Machine type=\"IF304\" typeCon=\"OPC_client UA\" eUrl=\"opc.tcp://127.0.0.1:4840\" />\n" +
            "<Machine type=\"B\" eUrl=\"opc.tcp://127.0.0.9:4840\" />\n</Configurazioni>\n";

        [Fact]
        public void GetIpReadsFirstMachineAndUpdateRewritesIt()
        {
            using (new TestDir())
            {
                File.WriteAllText("confObjectTTS.xml", conf);
                ConfIP c = new ConfIP();
                Assert.Equal("opc.tcp://127.0.0.1:4840", c.getIp());
                Assert.True(c.updateIP("127.0.0.2"));
                // A new ConfIP reads the file again, so this shows the update was written to disk.
                Assert.Equal("opc.tcp://127.0.0.2:4840", new ConfIP().getIp());
                Assert.Contains("opc.tcp://127.0.0.9:4840", File.ReadAllText("confObjectTTS.xml"));
                // a file locked against writing: the read goes on, the update is refused
                using (new FileStream("confObjectTTS.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.False(c.updateIP("127.0.0.3"));
            }
        }

        [Fact]
        public void MissingFileGivesEmptyAndNoUpdate()
        {
            using (new TestDir())
            {
                ConfIP c = new ConfIP();
                // With no file, getIp gives an empty string instead of throwing.
                Assert.Equal("", c.getIp());
                Assert.False(c.updateIP("127.0.0.2"));
            }
        }
    }
}
