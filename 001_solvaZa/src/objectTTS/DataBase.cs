/*
 * Loads the terminal configuration and pushes it into a BuildParm. The first rdParm call does a
 * full load: when strTTS.isFl_extpar() is true, readDB takes five lists from strTTS.getAllConf()
 * and reads their public fields by name through reflection; otherwise readFtxt rebuilds the
 * masters from the Ttsman.Assign tables in strTTS.PARMUP.parmT. Masters read by readDB go through
 * setSingle, which writes their type, parameters, flags, slaves and hardware units into BuildParm.
 * All masters from either path are then added to strTTS.listObject. Every later rdParm call only
 * replays setSingle for parmTerm.
 */
using System;
using System.Collections;
using solvaZa.objectTTS.StructDat;
using solvaZa.objectTTS.DB;
using solvaZa.objectTTS.VAC;
using solvaZa.objectTTS.WebServer;
using solvaZa.objectTTS.Util;
using solvaZa.userTTS;
using solvaZa.objectTTS.OPC;
using System.Collections.Generic;





namespace solvaZa.objectTTS {
    public class DataBase
    {
        /// <summary>
        /// Shared program state: it supplies the configuration and receives listObject, machines,
        /// host settings and parameter tables.
        /// </summary>
        StrTTS strTTS;
        public ConfObject confObj=null;
        /// <summary>
        /// Set by readDB to the master list at confTTS[0].
        /// </summary>
        public ArrayList mastA=null;
        ArrayList slaveA = null;
        ArrayList hwoA = null;
        ArrayList maskF = null;
        ArrayList machA = null;
        ArrayList host = null;
       
        ArrayList bundOPC = null;
        ArrayList confTTS = null;

        Ttsman objMan;

        Utility util;

        /// <summary>
        /// True until the first rdParm call, which picks the full load; every later call takes the
        /// setSingle path.
        /// </summary>
        bool initConf;
        public bool getConf;

        public bool validConf;
        /// <summary>
        /// The master that later rdParm calls replay into BuildParm; the constructor starts it as
        /// an empty StructMaster.
        /// </summary>
        public StructMaster parmTerm;




        /// <summary>
        /// readSpecial runs right after the ConfObject is built. Both flags start true, so the
        /// first rdParm does the full load.
        /// </summary>
        public DataBase(StrTTS estrTTS) {
              strTTS = estrTTS; //riferimento a StrTTS

              util = new Utility();

              confObj = new ConfObject(strTTS);
              confObj.readSpecial();

              initConf = true;
              getConf = true;

              parmTerm = new StructMaster();
        }


       public void wrParm(BuildParm parmBuild)
       {
     

     }


     /// <summary>
     /// initConf is cleared before setAll runs, so even if the full load fails, the next call takes
     /// the setSingle path. Exceptions are printed, not rethrown.
     /// </summary>
     public void rdParm(BuildParm parmBuild)
       {
        try
        {
          if (initConf)
          {
             initConf = false;
             setAll(parmBuild);
          }
          else
          {
            setSingle(parmBuild, parmTerm);
          }
        }
        catch(Exception e){Console.Out.WriteLine(e);}
     }

       /// <summary>
       /// pak_parm on REC_PARM runs only after a database read, never after readFtxt. Exceptions
       /// from either path are swallowed with no output.
       /// </summary>
       private void setAll(BuildParm parmBuild)
       {
         try
         { 
           if (strTTS.isFl_extpar())
           { 
               readDB(parmBuild);

               strTTS.PARMUP.manT.REC_PARM.pak_parm();
           }
           else
           {
               readFtxt();
           }
         }
         catch (Exception)
         {}
       }


       /// <summary>
       /// The list order is fixed: [0] masters, [1] masks, [2] machines, [3] host settings, [4] OPC
       /// bundles. The whole body sits in one try with an empty catch, so a failure in one list
       /// stops every list after it.
       /// </summary>
       private void readDB(BuildParm parmBuild)
       {

         try
         {

             // This local list hides the confTTS field of the same name, so the field is not set
             // here.
             ArrayList confTTS = strTTS.getAllConf();

         mastA = (ArrayList)confTTS[0];
         StructMaster stm;

         for (int i = 0; i < mastA.Count; i++)
         {
             stm = new StructMaster();
             
             object mA = mastA[i];
             Type typeM = mA.GetType();

             // GetFields returns public fields only; util.actLoad picks the FieldInfo named by the
             // second argument.
             System.Reflection.FieldInfo[] fims = typeM.GetFields();


             // position keeps "0" when the read fails before the position field.
             stm.position = "0";
             try
             {
                 // The fields are read in order. The first read that throws skips the rest, yet
                 // stm still goes through setSingle and into listObject with what was filled.
                 stm.setAdd((string)util.actLoad(fims, "add").GetValue(mA));
                 stm.position = (string)util.actLoad(fims, "position").GetValue(mA);
                 stm.application = (string)util.actLoad(fims, "application").GetValue(mA);
                 stm.type = (string)util.actLoad(fims, "type").GetValue(mA);
                 stm.desc = (string)util.actLoad(fims, "desc").GetValue(mA);
                 stm.confM = (string)util.actLoad(fims, "confM").GetValue(mA);
                 stm.logM = (string)util.actLoad(fims, "logM").GetValue(mA);
                 stm.parmMast = (ArrayList)util.actLoad(fims, "parmMast").GetValue(mA);
                 stm.slaveA = (ArrayList)util.actLoad(fims, "slaveA").GetValue(mA);
             }
             catch (Exception cex)
             {
                 Console.Out.WriteLine(cex);
             }

             // setSingle writes this master into parmBuild and returns the same object.
             stm = setSingle(parmBuild, stm);

             strTTS.listObject.Add(stm);
         }

         maskF = (ArrayList)confTTS[1];
         for (int i = 0; i < maskF.Count; i++)
         {
             object mA = maskF[i];
             Type typeM = mA.GetType();

             System.Reflection.FieldInfo[] fims = typeM.GetFields();

             try
             {
                 // nmask is stored as a string. A non-numeric value makes Convert.ToInt32 throw,
                 // and that mask is printed and skipped.
                 int num = Convert.ToInt32((string)util.actLoad(fims, "nmask").GetValue(mA));
                 string type = (string)util.actLoad(fims, "type").GetValue(mA);
                 string mask = (string)util.actLoad(fims, "mask").GetValue(mA);

                 parmBuild.setMask(num, type, mask);
             }
             catch (Exception cex)
             {
                 Console.Out.WriteLine(cex);
             }
         }

         machA = (ArrayList)confTTS[2];
         for (int i = 0; i < machA.Count; i++)
         {
             StructMachine stma = new StructMachine();

             object mA = machA[i];
             Type typeM = mA.GetType();

             System.Reflection.FieldInfo[] fims = typeM.GetFields();

             // Same pattern as the masters: position defaults to "0", and a failed read skips the
             // remaining fields.
             stma.position = "0";
             try
             {
                 stma.type = (string)util.actLoad(fims, "type").GetValue(mA);
                 stma.desc = (string)util.actLoad(fims, "desc").GetValue(mA);
                 stma.typeCon = (string)util.actLoad(fims, "typeCon").GetValue(mA);
                 stma.eUrl = (string)util.actLoad(fims, "eUrl").GetValue(mA);
                 stma.tabFile = (string)util.actLoad(fims, "tabFile").GetValue(mA);
                 stma.user = (string)util.actLoad(fims, "user").GetValue(mA);
                 stma.password = (string)util.actLoad(fims, "password").GetValue(mA);
                 stma.setAdd((string)util.actLoad(fims, "add").GetValue(mA));
                 stma.vc = (string)util.actLoad(fims, "vc").GetValue(mA);
                 stma.position = (string)util.actLoad(fims, "position").GetValue(mA);
                 stma.cadenza = (string)util.actLoad(fims, "cadenza").GetValue(mA);
                 stma.log = (string)util.actLoad(fims, "log").GetValue(mA);
             }
             catch (Exception cex)
             {
                 Console.Out.WriteLine(cex);
             }

             // The machine is added even when some of its fields could not be read.
             strTTS.PARMUP.manT.maCHine.Add(stma);
         }



         // Host entries are told apart by a substring of their type's full name, tested in this
         // order, so a name containing "String" matches the first branch. Entries that match no
         // branch are ignored. A later entry of the same kind overwrites an earlier one.
         host = (ArrayList)confTTS[3];
         for (int i = 0; i < host.Count; i++)
         {
             object mA = host[i];
             Type typeM = mA.GetType();

             if (typeM.ToString().IndexOf("String") != -1)
             {
               strTTS.hostCon = (string)mA;
             }
             else if (typeM.ToString().IndexOf("StructIniDB") != -1)
             {
                 strTTS.structIniDB = (StructIniDB)mA;
             }
             else if (typeM.ToString().IndexOf("StructIniVAC") != -1)
             {
               strTTS.structIniVAC = (StructIniVAC)mA;
             }
             else if (typeM.ToString().IndexOf("StructIniWebServer") != -1)
             {
               strTTS.structIniWebServer = (StructIniWebServer)mA;
             }

         }

       
            try
            {
                // When confTTS[4] already is a List<BundOPC>, that list itself becomes
                // SynPan.bundOPC. If the cast fails, the catch refills the existing list from an
                // ArrayList.
                SynPan.bundOPC = (List<BundOPC>)confTTS[4];

            }
            catch (Exception)
            {
             try
             {
              // The list is cleared before refilling, so bundles left from an earlier load are
              // dropped. Any failure here is swallowed.
              SynPan.bundOPC.Clear();
              ArrayList bo = (ArrayList)confTTS[4];

              int sizeBo = bo.Count;
              for (int i = 0; i < sizeBo; i++)
              {
                BundOPC bOpc = (BundOPC)bo[i];
                SynPan.bundOPC.Add(bOpc);
              }
             }
             catch(Exception)
             {
                 
             }


            }
       
         }
         catch(Exception)
         {
             
         }
       }

       /// <summary>
       /// Builds every master from the p-prefixed accessors of parmT. Unlike readDB, it does not
       /// call setSingle: the masters go only into listObject.
       /// </summary>
       private void readFtxt()
       {
         try
         {
         Ttsman.Assign tF = strTTS.PARMUP.parmT;

         int size = tF.p10_sizeM();
         for (int k = 0; k < size; k++)
         {

             StructMaster stm = new StructMaster();
             // add is the master's address and the key for every later accessor call; position is
             // just the loop index k.
             int add = tF.p10_addM(k);
             stm.setAdd(add+"");
             stm.position = k+"";
             stm.application = "0";
             stm.type = tF.p4_conv(tF.p4_let(add));
             stm.desc = tF.p4_letd(add);
             stm.confM = "0";
             // Bit 1 of p3_let sets confM and bit 0 sets logM, each stored as "1" or "0".
             if (tF.p3_let(add, 1))
             {
                 stm.confM = "1";
             }
             stm.logM = "0";
             if (tF.p3_let(add, 0))
             {
                 stm.logM = "1";
             }

             stm.parmMast = new ArrayList();
             // parmMast always holds DefConst.n_parm entries, one per parameter index.
             for (int i = 0; i < DefConst.n_parm; i++)
             {
                 stm.parmMast.Insert(i, tF.p_let(add, i));
             }

             stm.slaveA = new ArrayList();

             // The slave count and key array both come from letV(add); key[i] is the slave address
             // used by every p5..p8 call below.
             int sizeS = tF.p10_sizeS(tF.letV(add));
             int[] key = tF.p10_keyS(tF.letV(add));
             for(int i=0; i<sizeS; i++) {
                  StructSlave sts = new StructSlave();

                  int pos = key[i];

                  sts.desc=tF.p5_letd(add,pos);
                  sts.setAdd(pos+"");
                  sts.type=tF.p5_conv(add,pos);

                  sts.position = i+"";
                  sts.application = "0";

                  ArrayList hwoA = new ArrayList();
                  // Each slave gets DefConst.n_lu hardware units, indexed by k2, with tipHwo taken
                  // from ParmDefault.dechw[k2].
                  for (int k2 = 0; k2 < DefConst.n_lu; k2++)
                  {

                      StructHwo stho = new StructHwo();
                      stho.tipHwo = ParmDefault.dechw[k2];

                      stho.existHwo = "0";
                      // In p8_let, bit 3 sets existHwo, bit 0 confHwo, bit 1 lockHwo and bit 2
                      // setupHwo.
                      if (tF.p8_let(add, pos, k2, 3))
                      {
                          stho.existHwo = "1";
                      }
                      stho.confHwo = "0";
                      if (tF.p8_let(add, pos, k2, 0))
                      {
                          stho.confHwo = "1";
                      }
                      stho.lockHwo = "0";
                      if (tF.p8_let(add, pos, k2, 1))
                      {
                          stho.lockHwo = "1";
                      }
                      stho.setupHwo = "0";
                      if (tF.p8_let(add, pos, k2, 2))
                      {
                          stho.setupHwo = "1";
                      }
                      // Index 1 of p7_let1 gives the setup string; index 0, read below, gives the
                      // check string.
                      stho.setupStr = tF.p7_let1(add, pos, k2, 1);

                      // check lists the enabled parameters as letters, where 'A'+j enables
                      // parameter j. For objects 4, 8 and 10, a letter ('D', 'F', 'A') followed by
                      // a channel number sets one channel in a 4-, 8- or 12-character mask.
                      string check = tF.p7_let1(add, pos, k2, 0);

                      ArrayList parmHwo = new ArrayList();

                      ArrayList tempCheck = new ArrayList();
                      // nint is the read cursor into check. It moves only when a letter, or a
                      // mask's letter-digit pairs, is consumed, so one pass of j walks check from
                      // left to right.
                      int nint = 0;

                      // The parameter count comes from ParmDefault.n_parm_lu[k2], so it depends on
                      // the unit type.
                      for (int j = 0; j < ParmDefault.n_parm_lu[k2]; j++)
                      {
                          parmHwo.Insert(j, tF.p6_let(add, pos, k2, j));

                          string c1 = "0";
                          string c2 = "1";
                          try
                          {
                              // Each parameter first gets "0", so a parameter whose letter is
                              // missing stays disabled.
                              tempCheck.Insert(j, c1);

                              // The letter minus 65 gives the parameter index, so 'A' is 0 and 'C'
                              // is 2. For check "AC": j=0 matches 'A' and moves the cursor to 'C';
                              // j=1 does not match; j=2 matches 'C'.
                              int ins = (check.ToCharArray(nint, 1)[0]) - 65;
                              switch (k2)
                              {
                                  case 4:
                                      {
                                          // The loop takes the letter-digit pairs up to the last
                                          // 'D'. Example: "D1D3" turns "0000" into "1010".
                                          if (ins == j && (check.ToCharArray(nint, 1)[0]) == ('D'))
                                          {
                                              tempCheck.Insert(j, "0000");
                                              c2 = (string)tempCheck[j];
                                              while (check.IndexOf("D", nint) != -1)
                                              {
                                                  nint = nint + 1;/*letter*/

                                                  c2 = checkNum(check, c2, nint);

                                                  nint = nint + 1;/*num*/

                                              }
                                          }
                                      }
                                      break;

                                  case 8:
                                      {
                                          if (ins == j && (check.ToCharArray(nint, 1)[0]) == ('F'))
                                          {
                                              tempCheck.Insert(j, "00000000");
                                              c2 = (string)tempCheck[j];
                                              while (check.IndexOf("F", nint) != -1)
                                              {
                                                  nint = nint + 1;

                                                  c2 = checkNum(check, c2, nint);

                                                  nint = nint + 1;
                                              }
                                          }
                                      }
                                      break;

                                  case 10:
                                      {
                                          // Unlike units 4 and 8, this case does not compare ins
                                          // with j, so an 'A' at the cursor starts the 12-channel
                                          // mask for whichever parameter j is current.
                                          if ((check.ToCharArray(nint, 1)[0]) == ('A'))
                                          {
                                              tempCheck.Insert(j, "000000000000");
                                              c2 = (string)tempCheck[j];
                                              while (check.IndexOf("A", nint) != -1)
                                              {
                                                  nint = nint + 1;/*letter*/
                                                  c2 = checkNum(check, c2, nint);

                                                  nint = nint + 1;/*num*/
                                                  if (nint < check.Length && char.IsDigit(check[nint]))
                                                      nint = nint + 1;/*second digit of 10..12*/


                                              }
                                          }
                                      }
                                      break;



                                  default:
                                      break;



                              }

                              // When the current letter names parameter j, its value or mask is
                              // stored and the letter is consumed (a mask's letter-digit pairs were
                              // consumed by its loop). An exception, such as nint running past the
                              // end of check, is swallowed, so the remaining parameters keep "0".
                              if (ins == j)
                              {
                                  tempCheck.Insert(ins, c2);
                                  if (c2.Length == 1) nint = nint + 1;
                              }
                          }
                          catch (Exception)
                          {

                          }

                      }

                      stho.parmHwo = parmHwo;
                      stho.checkHwo = tempCheck;


                      hwoA.Add(stho);
                  }


                  sts.hwoA = hwoA;


                  stm.slaveA.Add(sts);
             }
             strTTS.listObject.Add(stm);
         }
         }
         catch(Exception)
         {}
       }

       

     /// <summary>
     /// Returns chktrue with index (number-1) set to '1', where the number is the one or two digits
     /// at check[pos]. It must be between 1 and the length; 0 makes Substring throw. Example:
     /// "0000" with digit 3 gives "0010".
     /// </summary>
     private string checkNum(string check, string chktrue, int pos)
     {
         // Subtracting 48 turns an ASCII digit into its value; "12" at pos gives 1, and the next
         // line turns it into 12.
         int ci = (check.ToCharArray(pos, 1)[0]) - 48;
         if (pos + 1 < check.Length && char.IsDigit(check[pos + 1])) ci = ci * 10 + check[pos + 1] - 48;

         string s1 = chktrue.Substring(0, ci);
         string s2 = chktrue.Substring(ci);

         int len = s1.Length;

         // Dropping the last character of s1 and putting "1" there sets index ci-1, so channel 1
         // sets the first character.
         chktrue = (s1.Substring(0, len - 1)) + "1" + s2;

         return chktrue;
     }
       /// <summary>
       /// The inverse of the check parsing in readFtxt. Master fields are read directly, while
       /// slaves and their hardware units are read by field name through reflection. It returns the
       /// master it was given.
       /// </summary>
       private StructMaster setSingle(BuildParm parmBuild, StructMaster parmTerm)
       {
           int add = Convert.ToInt32(parmTerm.getAdd());
           string type = parmTerm.type;
           // "IF30Virtual" is registered as "IF30" in BuildParm; parmTerm.type itself keeps the
           // original value.
           if (type.Equals("IF30Virtual"))
           { type = "IF30"; }

           parmBuild.setTypeMaster(add, type);
           for (int i = 0; i < parmTerm.parmMast.Count; i++)
           {
               string temp = (string)parmTerm.parmMast[i];
               // Empty parameter strings are skipped. A non-empty one at index i is sent with
               // letter 'A'+i, so index 2 becomes "C".
               if (temp.Length > 0)
               {
                   parmBuild.setParmMaster(add, (char)(65 + i) + "", temp);
               }
           }
           parmBuild.setConfMaster(add, parmTerm.confM);
           parmBuild.setLogMaster(add, parmTerm.logM);
           parmBuild.setDescMaster(add, parmTerm.desc);

           for (int i = 0; i < parmTerm.slaveA.Count; i++)
           {
               object sA = parmTerm.slaveA[i];
               Type typeS = sA.GetType();

               System.Reflection.FieldInfo[] fims = typeS.GetFields();

               string desc = "";
               string add0 = "";
               string type0 = "";
               string position = "";
               string application = "";

               ArrayList hwoAr = null;

               try
               {
                   desc = (string)util.actLoad(fims, "desc").GetValue(sA);
                   add0 = (string)util.actLoad(fims, "add").GetValue(sA);
                   type0 = (string)util.actLoad(fims, "type").GetValue(sA);
                   position = (string)util.actLoad(fims, "position").GetValue(sA);
                   application = (string)util.actLoad(fims, "application").GetValue(sA);

                   hwoAr = (ArrayList)util.actLoad(fims, "hwoA").GetValue(sA);
               }
               catch (Exception sex)
               {
                   Console.Out.WriteLine(sex);
               }
               // If the add field cannot be read, add0 stays empty and Convert.ToInt32 throws out
               // of setSingle.
               int add1 = Convert.ToInt32(add0);
               // newSlv is threaded through every setParmSlave call for this slave, so each call
               // receives the previous result.
               bool newSlv = true;

               parmBuild.setTypeSlave(add, add1, type0);
               parmBuild.setDescSlave(add, add1, desc);

               for (int j = 0; j < hwoAr.Count; j++)
               {
                   object hA = hwoAr[j];
                   Type typeH = hA.GetType();

                   System.Reflection.FieldInfo[] fimsH = typeH.GetFields();

                   // The unit number is the unit's index in hwoA, matching k2 in readFtxt.
                   int nsg = j;
                   string tipHwo = "";
                   // existHwo defaults to "1" and the other flags to "0" when the fields cannot be
                   // read.
                   string existHwo = "1";
                   string confHwo = "0";
                   string lockHwo = "0";

                   string setupHwo = "0";
                   string setupStr = "";

                   ArrayList parmHwo = null;
                   ArrayList checkHwo = null;

                   try
                   {
                       tipHwo = (string)util.actLoad(fimsH, "tipHwo").GetValue(hA);
                       existHwo = (string)util.actLoad(fimsH, "existHwo").GetValue(hA);
                       confHwo = (string)util.actLoad(fimsH, "confHwo").GetValue(hA);
                       lockHwo = (string)util.actLoad(fimsH, "lockHwo").GetValue(hA);
                       setupHwo = (string)util.actLoad(fimsH, "setupHwo").GetValue(hA);
                       setupStr = (string)util.actLoad(fimsH, "setupStr").GetValue(hA);
                       // The literal text "null" in setupStr is sent as an empty string.
                       if (setupStr.Equals("null"))
                       {
                           setupStr = "";
                       }

                       parmHwo = (ArrayList)util.actLoad(fimsH, "parmHwo").GetValue(hA);
                       checkHwo = (ArrayList)util.actLoad(fimsH, "checkHwo").GetValue(hA);
                   }
                   catch (Exception sex)
                   {
                       Console.Out.WriteLine(sex);
                   }


                   parmBuild.setExistHwo(add, add1, nsg, existHwo);
                   parmBuild.setConfHwo(add, add1, nsg, confHwo);

                   parmBuild.setLockHwo(add, add1, nsg, lockHwo);
                   parmBuild.setSetupHwo(add, add1, nsg, setupHwo, setupStr);

                   string listHwo = "";

                   if (parmHwo == null)
                   { parmHwo = new ArrayList(); }
                   // checkHwo is read in step with parmHwo. A one-character entry "1" enables
                   // parameter 'A'+k; "0" or an empty entry enables nothing.
                   for (int k = 0; k < parmHwo.Count; k++)
                   {

                       string temp = (string)parmHwo[k];
                       string temp2 = (string)checkHwo[k];



                       if (temp2.Length > 0)
                       {
                           if (temp2.Length == 1)
                           {
                               if (temp2.Equals("1"))
                               {
                                   newSlv = parmBuild.setParmSlave(add, add1, nsg, (char)(65 + k) + "", temp, newSlv);
                                   listHwo += (char)(65 + k);
                               }
                           }
                           else
                           {
                               // A longer entry is a channel mask, accepted only for units 4, 8
                               // and 10. The parameter is sent once, and each set channel is added
                               // as letter plus 1-based channel: "0010" on unit 4 gives "D3".
                               switch (nsg)
                               {
                                   case 4:
                                       {
                                           newSlv = parmBuild.setParmSlave(add, add1, nsg, (char)(65 + k) + "", temp, newSlv);
                                           for (int flu = 0; flu < 4; flu++)
                                           {
                                               if(temp2.Substring(flu,1).Equals("1"))
                                               listHwo+="D"+(flu+1);
                                           }
                                       }
                                       break;
                                   case 8:
                                       {
                                           newSlv = parmBuild.setParmSlave(add, add1, nsg, (char)(65 + k) + "", temp, newSlv);
                                           for (int flu = 0; flu < 8; flu++)
                                           {
                                               if (temp2.Substring(flu, 1).Equals("1"))
                                                   listHwo += "F" + (flu + 1);
                                           }
                                       }
                                       break;
                                   case 10:
                                       {
                                           newSlv = parmBuild.setParmSlave(add, add1, nsg, (char)(65 + k) + "", temp, newSlv);
                                           for (int flu = 0; flu < 12; flu++)
                                           {
                                               if (temp2.Substring(flu, 1).Equals("1"))
                                                   listHwo += "A" + (flu + 1);
                                           }
                                       }
                                       break;
                                   default:
                                       break;

                               }

                           }
                       }



                   }

                   // listHwo is the rebuilt check string, such as "AC" when parameters 0 and 2 are
                   // enabled.
                   parmBuild.setListHwo(add, add1, nsg, listHwo);


               }
           }
           return parmTerm;

       }

       /// <summary>
       /// Passes straight through to confObj.letAllConf().
       /// </summary>
       public ArrayList getAllConf()
       {

           return confObj.letAllConf();
       }

       public void setAllConf(ArrayList confTTS)
       {
           confObj.setAllConf(confTTS);
       }
    
    }
}
