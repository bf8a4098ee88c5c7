using System;
using System.Collections.Generic;
using System.Threading;
using solvaZa.objectTTS.OPC;
using solvaZa.objectTTS.StructDat;
using solvaZa.userTTS;

namespace solvaZa.objectTTS
{
    /// <summary>
    /// Sinottico: once a second asks StrTTS for the state of every configured master and slave,
    /// of every machine and of the host connection, which publishes the state files and the
    /// machine online/offline events. The thread runs while endThr is true.
    /// </summary>
    public class SynPan
    {
        /// <summary>OPC tables of the machine types, filled from the configuration.</summary>
        public static List<BundOPC> bundOPC = new List<BundOPC>();

        public bool endThr;

        private Ttsman objMan;
        private StrTTS strTTS;
        private Thread thrSyn;

        public SynPan(Ttsman eman, StrTTS estrTTS)
        {
            objMan = eman;
            strTTS = estrTTS;
            endThr = true;
            thrSyn = new Thread(new ThreadStart(runSyn));
            thrSyn.Name = "SynPan";
            thrSyn.IsBackground = true;
            thrSyn.Start();
        }

        private void runSyn()
        {
            while (endThr)
            {
                try
                {
                    // The master index is its slot in IPTTS; empty slots are not configured.
                    if (objMan.IPTTS != null)
                    {
                        int i = 0;
                        foreach (Master mast in objMan.IPTTS)
                        {
                            if (mast != null)
                            {
                                strTTS.synMasterState(i);
                                for (int j = 0; j < mast.TTS.Length; j++)
                                {
                                    if (mast.TTS[j] != null)
                                    {
                                        strTTS.synSlaveState(i, j);
                                    }
                                }
                            }
                            i++;
                        }
                    }

                    List<StructMachine> lm = objMan.maCHine;
                    for (int k = 0; k < lm.Count; k++)
                    {
                        strTTS.synMachineState(lm[k].type);
                    }

                    strTTS.synConnHost();
                }
                catch (Exception)
                { }
                Thread.Sleep(1000);
            }
        }
    }
}
