/*
 * Late-bound COM contract with one operation taking two strings, the first named adVAC, and
 * returning a string.
 */
using System.Runtime.InteropServices;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVac
    {
        string s_dat(string adVAC, string TEXT);
    }
}
