/*
 * Contract keyed by a ulong funID and an int funReq: a request with a path and a file type, its
 * response, a liveness check and an end call. It also has an init and acquire pair for puts, where
 * acquire takes a HandBuffer. Results come back as plain object.
 */
using solvaZa.socketIP;
using System.Runtime.CompilerServices;

namespace solvaZa.manFTP
{
    public interface EnvironmentFTP
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        object requestFUN(ulong funID, int funReq, string pathFile, string typeFile);

        [MethodImpl(MethodImplOptions.Synchronized)]
        object responseFUN(ulong funID, int funReq);

        [MethodImpl(MethodImplOptions.Synchronized)]
        object isAlive(ulong funID, int funReq);

        [MethodImpl(MethodImplOptions.Synchronized)]
        void endFUN(ulong funID, int funReq);

        [MethodImpl(MethodImplOptions.Synchronized)]
        object funPUTinit(string getFile);

        /// <summary>
        /// funPUTaquire is keyed only by funID, with no funReq, unlike the request family above.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        object funPUTaquire(HandBuffer handBuf, ulong funID);

        [MethodImpl(MethodImplOptions.Synchronized)]
        void killer();

    }
}
