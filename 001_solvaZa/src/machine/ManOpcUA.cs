/*
 * Creates and holds one OPC UA client, either ClientOPCUA or the generic ClientOPCUAPlus, choosing
 * by the static flag isPlusOPCUA at the moment the constructor runs. The synchronized methods pass
 * reads, writes, settings, state queries and shutdown to that client, one call at a time per
 * instance. getClientOPCUA returns the client itself without taking that lock. The static strings
 * hold the OPC UA security policy URIs and the names of the message security modes as shared
 * constants.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using solvaZa.objectTTS.DB;
using solvaZa.machine.opcClient;
using solvaZa.machine.connMachine;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
    public class ManOpcUA<SM,DS>
    {
        /// <summary>
        /// Only the constructor reads this flag, so changing it affects only instances built
        /// afterwards; true selects ClientOPCUAPlus and false selects ClientOPCUA.
        /// </summary>
        public static bool isPlusOPCUA = true;
       
        /// <summary>
        /// Security policy URIs as published by the OPC Foundation.
        /// </summary>
        public static readonly string polNone = "http://opcfoundation.org/UA/SecurityPolicy#None";
        public static readonly string polBASIC128RSA15 = "http://opcfoundation.org/UA/SecurityPolicy#Basic128Rsa15";
        public static readonly string polBASIC256 = "http://opcfoundation.org/UA/SecurityPolicy#Basic256";
        public static readonly string polBASIC256SHA256 = "http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256";

        /// <summary>
        /// Taken from ToString of the Opc.Ua MessageSecurityMode values, so each string equals its
        /// enum member name, such as SignAndEncrypt.
        /// </summary>
        public static readonly string mesNone = Opc.Ua.MessageSecurityMode.None.ToString();
        public static readonly string mesSign = Opc.Ua.MessageSecurityMode.Sign.ToString();
        public static readonly string mesSignEnc = Opc.Ua.MessageSecurityMode.SignAndEncrypt.ToString();
        /// <summary>
        /// Declared as the common MethodOPCUA type so it can hold either client; it stays null when
        /// the constructor skips creation or creation fails.
        /// </summary>
        MethodOPCUA clientOPCUA = null;
        public ManOpcUA(ConnMachine<OpcUAParm> mach, SystemLog logSys, Ttsman man,Machine<SM,DS> machOP)
        {
            if (SignalState.isFlsecur())
            {
                try
                {
                    if (!isPlusOPCUA)
                    {
                        clientOPCUA = new ClientOPCUA(mach, logSys, "Client OPCUA TTS", man);
                    }
                    else
                    {
                        clientOPCUA = new ClientOPCUAPlus<SM,DS>(mach, logSys, "Client OPCUA_Plus TTS",man, machOP);
                    }
                }
                catch (Exception oe)
                {
                    // A failure to create the client is only written to the console, and the
                    // ManOpcUA instance is still built.
                    Console.WriteLine(oe.Message);
                }
            }
            else SignalState.msgBox();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractOPC()
        {
            return clientOPCUA.extractOPC();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putOPC<OBJ>(string range, List<OBJ> outMach)
        {
            return clientOPCUA.putOPC(range, outMach);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool setOPC(bool[] parm)
        {
            return clientOPCUA.setOPCUA(parm);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateOPC()
        {
            return clientOPCUA.stateOPC();
        }
       [MethodImpl(MethodImplOptions.Synchronized)]
        public void killer()
        {
            try
            {
                clientOPCUA.killer();
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Not synchronized, so code that uses the returned client directly does not go through
        /// this wrapper's instance lock.
        /// </summary>
        public MethodOPCUA getClientOPCUA()
        {
            return clientOPCUA;
        }
      
    }
}
