/*
 * Read-only COM view of one event through getters for an event string, the Master, the isl and ish
 * indexes, frame text, the CmaskF array, a connection flag and adVC.
 */
using System.Runtime.InteropServices;

namespace solvaZa.userTTS
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEvStrTTS
    {
        string getevTTS();
        Master getIPTTS();
        int getisl();
        int getish();
        string getframe();
        string[] getCmaskF();
        bool getconn();
        string getadVC();
    }
}
