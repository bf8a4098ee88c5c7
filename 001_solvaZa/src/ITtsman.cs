using System.Runtime.InteropServices;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITtsman
    {
        /// <summary>
        /// Activates one master by index within the given session. actAllMasters activates every
        /// master.
        /// </summary>
        void actMaster(int i, int session);
        void actAllMasters();
        void deactMaster(int i);
        void deactAllMasters();

        int getStateMaster(int i_mast);
        string getParmMaster(int i_mast, string parm);

        /// <summary>
        /// Slave state is read by master index first, then slave index.
        /// </summary>
        int getStateSlave(int i_mast, int i_slv);
        string getParmSlave(int i_mast, int i_slv, int i_hwo, string parm);

        int getStateTtsman();
        void actSave();
        /// <summary>
        /// thrTime is the pause of the dispatch thread in milliseconds (100 when not positive).
        /// stopThread ends it.
        /// </summary>
        void startThread(int thrTime);
        void stopThread();
    }
}
