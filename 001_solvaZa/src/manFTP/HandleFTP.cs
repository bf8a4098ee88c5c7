/*
 * State holder exposed as get and set pairs: a handler System.Type, client IP and port, a control
 * session and a data socket both typed on FTPServer, a pending data function, a current directory,
 * a file type string, a ulong ID and a record string. The two emptiness checks report on the
 * record and on the holder's own notion of empty.
 */
using solvaZa.socketIP;
using System;
using System.Runtime.CompilerServices;

namespace solvaZa.manFTP
{
    public interface HandleFTP
    {
        /// <summary>
        /// The handler is stored as a System.Type, not as an instance, and the getter and setter
        /// differ in capitalization.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        System.Type getClUpHandle();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setclUpHandle(System.Type type);

        [MethodImpl(MethodImplOptions.Synchronized)]
        string getClientIP();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setClientIP(string ip);

        [MethodImpl(MethodImplOptions.Synchronized)]
        int getClientPort();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setClientPort(int port);

        /// <summary>
        /// The control session and data socket share the FTPServer type argument, so both must be
        /// built for that same server type.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        SessionServer<FTPServer> getSesCNTL();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setSesCNTL(SessionServer<FTPServer> session);

        [MethodImpl(MethodImplOptions.Synchronized)]
        SocketTCP<FTPServer> getClientDATA();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setClientDATA(SocketTCP<FTPServer> client);

        [MethodImpl(MethodImplOptions.Synchronized)]
        int getFunctionDATA();

        /// <summary>
        /// setFunctionDATA stores four values in one call, but getFunctionDATA returns only the int
        /// function; the paths and the fullInfo flag have no getter here.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void setFunctionDATA(int function, string path, string remotePath, bool fullInfo);

        [MethodImpl(MethodImplOptions.Synchronized)]
        string getCurDir();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setCurDir(string dir);

        [MethodImpl(MethodImplOptions.Synchronized)]
        string getTypeFile();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setTypeFile(String typeFile);

        [MethodImpl(MethodImplOptions.Synchronized)]
        ulong getHandID();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setHandID(ulong id);

        /// <summary>
        /// getHandle, isEmptyHandle and setHandle work on the record string; isEmpty below is a
        /// separate check with no argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        string getHandle();

        [MethodImpl(MethodImplOptions.Synchronized)]
        bool isEmptyHandle();

        [MethodImpl(MethodImplOptions.Synchronized)]
        void setHandle(string record);

        [MethodImpl(MethodImplOptions.Synchronized)]
        bool isEmpty();

    }
}
