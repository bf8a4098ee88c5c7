/*
 * Late-bound COM contract with two operations that pair a Ttsman or Ttsman.Assign with an
 * ArrayList of parameters; only ext_buildp returns a list.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Parmup
    {
        ArrayList ext_buildp(Ttsman mantT, ArrayList Aparm);
        void let_parm(Ttsman.Assign parmTT, ArrayList Aparm);
     
    }
}
