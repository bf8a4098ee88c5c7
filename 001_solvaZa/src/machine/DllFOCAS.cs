/*
 * Holds a reader object built from the StructFOCAS settings and exposes its connection state and a
 * stop call.
 */
using clientFOCASTTS64;
using solvaZa.machine.connMachine;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
    /// <summary>
    /// Thin wrapper over FOCASRead. Its state is always read live from FOCASRead.
    /// </summary>
    public class DllFOCAS
    {
        private StructFOCAS structFOCAS = null; 
        private int stateFOCAS = 2;

        public FOCASRead readFOCAS = null;

        public DllFOCAS(StructFOCAS estructFOCAS)
        {
            structFOCAS = estructFOCAS;
            readFOCAS = new FOCASRead(structFOCAS);
        }

        public int getStateFOCAS()
        {
            return stateFOCAS = readFOCAS.getStatCon();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            readFOCAS.client.killer();
            // The 1 set here lasts only until the next getStateFOCAS call.
            stateFOCAS = 1;
        }

    }
}
