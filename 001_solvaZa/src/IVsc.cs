/*
 * Late-bound COM contract whose read and write calls take a string target plus block and offset
 * integers, with values passed in an ArrayList that an implementation can fill or read, since the
 * list is a reference.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVsc
    {
        string vscRead(string adVSC, int timer, int block, int offset, ArrayList varin);
        string vscWrite(string adVSC, int block, int offset, ArrayList varout);
        ArrayList convVar(string val);
        string letGroupIn(int index);
        string buildStr(int len);
        void setVscGrin(ArrayList vscGrin);
    }
}
