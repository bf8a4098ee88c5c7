/*
 * Handler contract with one method per frame kind; most take the Master, two ints isl and ish, and
 * the Strframe. It also carries members whose parameters and returns match Usr's notices for
 * configuration end and failure, online state, saving, exit, the queue and machine frames.
 */
using System;
using solvaZa.machine;
using solvaZa.objectTTS.StructDat;

namespace solvaZa.userTTS
{
    public interface HandFrame
    {
        /// <summary>
        /// Kinds that take CmaskF also get a String array next to the frame; the others get only
        /// the frame.
        /// </summary>
        void RS232C(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        /// <summary>
        /// VAC and VSC are the only kinds addressed by a string instead of the isl and ish indexes.
        /// </summary>
        void VAC(Master IPTTS, String adVAC, Strframe letsocket);
        void VSC(Master IPTTS, String adVSC, Strframe letsocket);
        void BARCOD(Master IPTTS, int isl, int ish, Strframe letsocket);
        void BADGE(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        void KEYB(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        void CLK(Master IPTTS, int isl, int ish, Strframe letsocket);
        void DIGIO(Master IPTTS, int isl, int ish, Strframe letsocket);
        void ADCONV(Master IPTTS, int isl, int ish, Strframe letsocket);
        void BUTTONS(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        void RS232C1(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        void GLOBAL(Master IPTTS, int isl, int ish, Strframe letsocket);
        void RS232D(Master IPTTS, int isl, int ish, Strframe letsocket);
        void RS232D1(Master IPTTS, int isl, int ish, Strframe letsocket);
        void GLOBAD(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        void GLOBAC(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);

        /// <summary>
        /// SESSIOND and SESECO take the same arguments as the masked kinds above.
        /// </summary>
        void SESSIOND(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        void SESECO(Master IPTTS, int isl, int ish, Strframe letsocket, String[] CmaskF);
        
        /// <summary>
        /// These seven match Usr's endConf, failConf, isSlaveOnline, isMasterOnline, endSave,
        /// manExit and manQue in parameters and return types.
        /// </summary>
        void endConfiguration(Master IPTTS, int isl);
        bool failConfiguration(Master IPTTS, int isl);
        void isSlaveOnline(Master IPTTS, int isl, bool conn);
        void isMasterOnline(Master IPTTS, bool conn);
        void endSaveFile();
        void manExit();
        void manQue();

        /// <summary>
        /// MACHINE and parseMachine have the same signatures as Usr's mframe and parseMachine.
        /// </summary>
        void MACHINE(Machine<StructMachine, object> mach, Strframe letsocket);
        bool parseMachine<OM>(OM machParm, object file);
    }
}
