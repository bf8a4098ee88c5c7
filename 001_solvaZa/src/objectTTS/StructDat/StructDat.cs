using System;
using System.Collections;

namespace solvaZa.objectTTS.StructDat
{
    /// <summary>
    /// Configurazione di un master: campi testo, parametri A..Z in parmMast, slave in slaveA.
    /// </summary>
    public class StructMaster
    {
        public string add = "";
        public string position = "";
        public string application = "";
        public string type = "";
        public string desc = "";
        public string confM = "";
        public string logM = "";
        public ArrayList parmMast = new ArrayList();
        public ArrayList slaveA = new ArrayList();

        public void setAdd(string eadd)
        {
            add = eadd;
        }

        public string getAdd()
        {
            return add;
        }
    }

    /// <summary>
    /// Configurazione di uno slave: i 16 oggetti hardware in hwoA.
    /// </summary>
    public class StructSlave
    {
        public string add = "";
        public string position = "";
        public string application = "";
        public string type = "";
        public string desc = "";
        public ArrayList hwoA = new ArrayList();

        public void setAdd(string eadd)
        {
            add = eadd;
        }
    }

    /// <summary>
    /// Oggetto hardware di uno slave: flag "0"/"1", parametri e abilitazioni in parallelo.
    /// </summary>
    public class StructHwo
    {
        public string tipHwo = "";
        public string existHwo = "";
        public string confHwo = "";
        public string lockHwo = "";
        public string setupHwo = "";
        public string setupStr = "";
        public ArrayList parmHwo = new ArrayList();
        public ArrayList checkHwo = new ArrayList();
    }

    /// <summary>
    /// Maschera del display: numero (testo), tipo e testo.
    /// </summary>
    public class StructMask
    {
        public string nmask = "";
        public string type = "";
        public string mask = "";
    }

    /// <summary>
    /// Configurazione di una macchina; il significato di eUrl, tabFile, user e password dipende da typeCon.
    /// </summary>
    public class StructMachine
    {
        public string type = "";
        public string desc = "";
        public string typeCon = "";
        public string eUrl = "";
        public string tabFile = "";
        public string user = "";
        public string password = "";
        public string add = "";
        public string vc = "";
        public string position = "";
        public string cadenza = "";
        public string log = "";

        public void setAdd(string eadd)
        {
            add = eadd;
        }
    }
}
