// Stand-in for SinuCom's Machine object (SINCOM, COM) of Sinumerik controllers. Not the real
// library: the value of a requested variable is its line "name=value" in sinumerik_vars.txt in the
// working directory, which a person edits; it comes back through the RxVARxH event. A variable
// missing from the file gets no answer. Compiled into the library, whose delegate the event uses.
using System;
using System.IO;
using System.Threading;

namespace SINCOM
{
    public class Machine
    {
        public const string fileVars = "sinumerik_vars.txt";

        public event _IMachineEvents_RxVARxHEventHandler RxVARxH;

        /// <summary>
        /// Asks for the variable VarDescr; the answer is raised from another thread, as the
        /// controller's would be, carrying back OrderNum, VarMode, VarSet and VarDescr.
        /// </summary>
        public void RxVAR(int OrderNum, int VarMode, string VarSet, string VarDescr)
        {
            Console.Out.WriteLine("SINCOM stand-in: request " + OrderNum + " " + VarSet + " " + VarDescr);
            ThreadPool.QueueUserWorkItem(o =>
            {
                string VarData = letVar(VarDescr);
                if (VarData != null && RxVARxH != null)
                {
                    RxVARxH(OrderNum, VarMode, VarSet, VarDescr, VarData);
                }
            });
        }

        private static string letVar(string name)
        {
            if (File.Exists(fileVars))
            {
                foreach (string line in File.ReadAllLines(fileVars))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq).Trim().Equals(name))
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return null;
        }
    }
}
