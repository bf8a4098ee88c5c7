using System.Collections;
using solvaZa.userTTS;

namespace solvaZa
{
    /// <summary>
    /// Joins the engine and its parameter store to the program: BuildParm reaches the store
    /// through parmT and the engine through manT
    /// </summary>
    public class PARMup : Parmup
    {
        public Ttsman.Assign parmT = null;
        public Ttsman manT = null;
        private StrTTS strTTS;

        public PARMup(StrTTS estrTTS)
        {
            strTTS = estrTTS;
        }

        /// <summary>
        /// Takes the engine, and its store when let_parm has not given one yet; returns Aparm
        /// (a new list if null) filled as let_parm fills it
        /// </summary>
        public ArrayList ext_buildp(Ttsman mantT, ArrayList Aparm)
        {
            manT = mantT;
            if (Aparm == null)
                Aparm = new ArrayList();
            let_parm(parmT ?? manT.A_parm, Aparm);
            return Aparm;
        }

        /// <summary>
        /// Takes the store; Aparm, if given, is refilled with the addresses of the configured
        /// masters
        /// </summary>
        public void let_parm(Ttsman.Assign parmTT, ArrayList Aparm)
        {
            parmT = parmTT;
            if (Aparm != null && parmT != null)
            {
                Aparm.Clear();
                Aparm.AddRange(parmT.p10_keyM(null));
            }
        }
    }
}
