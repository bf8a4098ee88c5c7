/*
 * Late-bound COM contract with indexed getters that return Vac, Vsc and Slave objects, a pair of
 * hex conversion helpers working on an ArrayList and an object, and three descriptive getters.
 */
using System.Collections;
using System.Runtime.InteropServices;
    
namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMaster{
        Vac getVAC(int i);
        Vsc getVSC(int i);
        Slave getTTS(int i);
        ArrayList convFromHex(ArrayList read, string val);
        string convToHex(object val);
        string getType();
        string getDesc();
        int getInd();
        
    }
}
