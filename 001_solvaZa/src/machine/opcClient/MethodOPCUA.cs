using System;
using System.Collections;
using System.Collections.Generic;
using solvaZa.objectTTS.DB;
using Opc.Ua;

namespace solvaZa.machine.opcClient
{
    public interface MethodOPCUA
    {
        ArrayList extractOPC();

        /// <summary>
        /// Writes outMach to the OPC server for the given range and returns success.
        /// </summary>
        bool putOPC<OBJ>(String range, List<OBJ> outMach);

        bool setOPCUA(bool[] parm);

        int stateOPC();

        void killer();

        List<MethodUA> getGroupMethod();

        /// <summary>
        /// Overload that returns a single method by its ID.
        /// </summary>
        MethodUA getGroupMethod(String methodID);

        /// <summary>
        /// The output arguments of the methods last called through putOPC, in one field list in the
        /// column layout of the database.
        /// </summary>
        List<List<FieldColumn>> getMethodDB();

        ArrayList getTypeStructure(String nameSp);

    }

}
