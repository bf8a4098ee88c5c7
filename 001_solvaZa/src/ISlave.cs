/*
 * Late-bound COM contract that returns Hwobject instances by index, plus type and description
 * strings.
 */
using System.Runtime.InteropServices;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISlave
    {
        Hwobject getlunit(int i);
        string getType();
        string getDesc();
    }
}
