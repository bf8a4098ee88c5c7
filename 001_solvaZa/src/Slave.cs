/*
 * Builds a slave's 16 units on the master's socket from the store's per-unit flags, parameters and
 * strings, then sends their configuration texts; STS records the outcome, and type and description
 * are read back from the store by master and slave address.
 */
using System;
using System.Runtime.InteropServices;

namespace solvaZa
{
    /// <summary>
    /// A slave of a master: its 16 hardware objects (units) on the master's socket
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class Slave : ISlave
    {
        /// <summary>
        /// 0 configured, 1 not configured, 2 configuration failed
        /// </summary>
        public int STS = 1;
        private int i_mast;
        private int i_slv;
        private bool[,] eTconf_lu;
        private Hwobject[] lunit = new Hwobject[DefConst.n_lu];
        private Ttsman.Assign A_parm;

        public Slave(System.Net.Sockets.Socket SKtts, int isl, int ittmax, bool[,] eTconf_lu, string[,] eParm_lu, string[,] eConf_lu, SystemLog logSys, bool mflg, Ttsman.Assign A_p, int imast)
        {
            i_slv = isl;
            i_mast = imast;
            A_parm = A_p;
            this.eTconf_lu = eTconf_lu;
            for (int k = 0; k < DefConst.n_lu; k++)
            {
                // Each unit is named by its index as one hexad digit (10 gives ":") and carries
                // the slave address as two hexad digits (26 gives "1:"; a value outside 0-255
                // gives "??").
                lunit[k] = new Hwobject(A_p.inthex(k), SKtts, logSys, mflg);
                lunit[k].h_Aduf = A_p.dechex(isl + "");
                for (int j = 0; j < DefConst.n_parm; j++)
                    if (!string.IsNullOrEmpty(eParm_lu[k, j])) lunit[k].h_Parm_lu[j] = eParm_lu[k, j];
                // Null strings become "" so confSlave can read the length of string 2.
                for (int j = 0; j < 3; j++)
                    lunit[k].h_Conf_lu[j] = eConf_lu[k, j] ?? "";
            }
        }
        /// <summary>
        /// Sends the configuration text of every existing unit marked to configure; true when
        /// all were sent
        /// </summary>
        public bool confSlave()
        {
            try
            {
                for (int k = 0; k < DefConst.n_lu; k++)
                {
                    if (eTconf_lu[k, 3] && eTconf_lu[k, 0] && lunit[k].h_Conf_lu[2].Length > 0)
                        lunit[k].s_wconf(lunit[k].h_Conf_lu[2]);
                }
                STS = 0;
            }
            catch (Exception)
            {
                // The first send that fails ends the loop, so the units after it are not sent,
                // while the units before it stay sent.
                STS = 2;
            }
            return STS == 0;
        }
        public Hwobject getlunit(int i)
        {
            return lunit[i];
        }
        public string getType()
        {
            return A_parm.p5_conv(i_mast, i_slv);
        }
        public string getDesc()
        {
            return A_parm.p5_letd(i_mast, i_slv);
        }
    }
}
