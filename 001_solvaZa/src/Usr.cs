/*
 * Late-bound COM contract whose operations take a Master with int indexes, Strframe frames and a
 * Ttsman, along with notices about configuration end or failure, slave and master online state,
 * saving, exit, the queue, and machine frames.
 */
using solvaZa.machine;
using solvaZa.objectTTS.StructDat;
using System.Runtime.InteropServices;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Usr
    {
        /// <summary>
        /// h_frame gets the slave and hwobject numbers as plain ints next to the Master, not as
        /// resolved objects.
        /// </summary>
        void h_frame(Master iptts, int slave, int hwobject, Strframe letbm, Ttsman man);
        void endConf(Master iptts, int slave);
        bool failConf(Master iptts, int slave);
        void isSlaveOnline(Master IPTTS, int isl, bool conn);
        void isMasterOnline(Master IPTTS, bool conn);
        void endSave();
        void manExit();
        void manQue();

        void mframe(Machine<StructMachine, object> mach, Strframe letsocket);
        bool parseMachine<OM>(OM machParm, object file);
        
    }
}
