using System;
using solvaZa.machine;
using solvaZa.objectTTS.StructDat;
using solvaZa.userTTS;
using SYRONIX;

namespace solvaZa.file
{
    /// <summary>
    /// The IF304 panel's link to the engine: it starts the engine on confObjectTTS.xml, reports
    /// the board's connection to the panel and hands the values the board sends to it
    /// </summary>
    public class TTSIF304 : StrTTS
    {
        private IF304 if304;
        private Delegate delegIP;

        public TTSIF304(IF304 eif304, Delegate edelegIP)
        {
            if304 = eif304;
            delegIP = edelegIP;
            // The masters, machines and OPC tables come from confObjectTTS.xml.
            setFl_extpar(true);
            initialize();
        }

        public override void isMachineOnline(Machine<StructMachine, Object> mach, bool conn)
        {
            delegIP.DynamicInvoke(getTtsManInst(), mach.conn.eUrl, mach.type, conn);
        }

        /// <summary>
        /// Frames are "row = R name = node value = V": the node tells the panel field
        /// </summary>
        public override void MACHINE(Machine<StructMachine, Object> mach, Strframe letsocket)
        {
            string fr = letsocket.Frame;
            int pn = fr.IndexOf(" name = ");
            int pv = fr.IndexOf(" value = ");
            if (pn == -1 || pv == -1) return;
            string node = fr.Substring(pn + 8, pv - pn - 8);
            string value = fr.Substring(pv + 9);
            if (value.Length == 0) return;
            if (node.EndsWith("Slave.DigitalPort.DigInput"))
                if304.manDigio(value);
            else if (node.EndsWith("Slave.RS232CPort1.RS1DataIn"))
                if304.manRS(value);
            else if (node.EndsWith("Slave.RS232CPort2.RS2DataIn"))
                if304.manRS1(value);
            else if (node.EndsWith("Slave.AnalogPort.AnalogIn"))
                if304.manAnalog(value);
            else if (node.EndsWith("Slave.BarcodePort.BarcodeIn"))
                if304.manBarcode(value);
        }

        /// <summary>
        /// Builds the board's machine again on the address now stored in confObjectTTS.xml
        /// </summary>
        public void restart()
        {
            Ttsman man = getTtsManInst();
            StructMachine sm = man.maCHine[0];
            sm.eUrl = new ConfIP().getIp();
            man.restartMachine(sm.type);
        }
    }
}
