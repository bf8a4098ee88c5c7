/*
 * Late-bound COM interface of four operations, each taking one string and returning one string;
 * callers reach them through IDispatch.
 */
using System.Runtime.InteropServices;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHwobject
    {
        string s_dat(string TEXT);
        string s_cmd(string TEXT);
        string s_rconf(string TEXT);
        string s_wconf(string TEXT);
    }
}
