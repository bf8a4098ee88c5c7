/*
 * Reads pass.txt line by line and tracks progress in flg. A "Key " line whose characters 6 to 21
 * equal macAdGet() moves flg from 0 to 1. A following "Pass" line whose value equals passGet()
 * moves it to 2. A "Sign" line at flg 2 ends the loop. licence returns true only when flg ends at
 * 2, and the machine count it reads can be fetched afterwards with getNumMachine.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace solvaZa.objectTTS
{
   /// <summary>
   /// Checks pass.txt against the key and pass returned by SecurIXBELIA.dll, and reads the licensed
   /// machine count.
   /// </summary>
   public  class Licence
    {
       String pass;
       String macAd;
       /// <summary>
       /// Stays 0 until licence() runs; licence() then sets it to 10 or to a count read from a Pass
       /// line.
       /// </summary>
       private int numMachine=0;

       /// <summary>
       /// Both native functions return a pointer to a zero-terminated byte string, which
       /// PtrToStringUtf8 decodes.
       /// </summary>
       [DllImport("SecurIXBELIA.dll", EntryPoint = "passGet", CharSet = CharSet.Ansi)]
       static extern IntPtr passGet();

       [DllImport("SecurIXBELIA.dll", EntryPoint = "macAdGet", CharSet = CharSet.Ansi)]
       static extern IntPtr macAdGet();

       public int getNumMachine() { return numMachine; }
       
       public Licence() {
       }



       public Boolean licence()
       {

           FileStream flStreD = null;
           StreamReader inStreamD = null;

           try
           {

                pass = getpass();
                macAd = getmacAd();

                flStreD = File.OpenRead("pass.txt");

                inStreamD = new System.IO.StreamReader(flStreD);

                String  xd;
                String s1;
                int flg = 0;

                while (true)
                {
                    if ((xd = inStreamD.ReadLine()) != null)
                    {
                        String ts;

                        ts = "";
                        // Lines of four characters or fewer leave ts empty, so they match no
                        // branch and are skipped.
                        if (xd.Length > 4)
                            ts = xd.Substring(0, 4);

                        if (ts.Equals("Key "))
                        {

                            // A Key line shorter than 22 characters makes Substring throw, and
                            // licence returns false.
                            ts = xd.Substring(6, 16);
                            // The key is accepted only at flg 0. A second matching Key line while
                            // flg is 1 resets flg to 0.
                            if (ts.Equals(macAd) && flg == 0)
                            {
                                flg = 1;
                            }
                            else
                            {
                                flg = 0;
                            }

                        }
                        else if (ts.Equals("Pass"))
                        {
                            s1 = xd.Substring(7, 32);

                            numMachine=10;
                            // The text after column 7 is Base64-decoded. If the decoded text is
                            // longer than 32 characters and has a ':', the part before it is
                            // compared with pass and the part after it becomes numMachine; a ":25"
                            // suffix gives 25.
                            ts = xd.Substring(7);
                            Byte[] decbuff = Convert.FromBase64String(ts);
                            String sout = System.Text.Encoding.UTF8.GetString(decbuff);
                            if (sout.Length > s1.Length)
                            {
                                int ii = 0;
                               if ((ii=sout.IndexOf(":")) != -1) {
                                ts = sout.Substring(0, ii);
                                    numMachine = Convert.ToInt32(sout.Substring(ii + 1));
                               }
                            }
                            else
                            {
                                ts = xd.Substring(7, 32);
                            }

                            if (ts.Equals(pass) && flg == 1)
                            {
                                flg = 2;
                                // With no count read, the loop stops here. Otherwise reading goes
                                // on until a Sign line or the end of the file.
                                if (numMachine == 10)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                flg = 0;
                            }

                        }
                        else if (ts.Equals("Sign"))
                        {

                            String tes1;

                            tes1 = xd.Substring(7, 32);

                            if (flg == 2)
                                break;

                        }

                    }
                    else
                    {
                        // Reaching the end of the file sets numMachine back to 10, so a parsed
                        // count survives only when a Sign line ends the loop.
                        numMachine = 10;
                        break;
                    }


                }

                inStreamD.Close();
                flStreD.Close();

                if (flg == 2)
                {


                    return true;

                }


            }
            catch (Exception exi)
            {

                Console.Out.WriteLine(exi.StackTrace);

                Console.Out.WriteLine("**********************************");
                Console.Out.WriteLine("******* Licence fail *************");
                Console.Out.WriteLine("**********************************");

            }

            // Closes the reader again after an exception; if the reader was never opened, the
            // close throws and the catch swallows it.
            try{ inStreamD.Close(); }catch (Exception){}
        
      
            return false;

           
        }

        
       /// <summary>
       /// Synchronized locks on the instance, so concurrent calls are serialized. Each call fetches
       /// a fresh value from passGet.
       /// </summary>
       [MethodImpl(MethodImplOptions.Synchronized)]
       public Boolean testPass(String pass)
       {
           
           return pass.Equals(getpass());
       }


       public String getpass()
       {
           IntPtr retPtr = passGet();

           return PtrToStringUtf8(retPtr);
       }

       public String getmacAd()
       {
           IntPtr retPtr = macAdGet();

           return PtrToStringUtf8(retPtr);

       }

       /// <summary>
       /// Scans for the zero terminator, copies that many bytes and decodes them as UTF-8. A null
       /// pointer or a zero-length string gives "".
       /// </summary>
       private String PtrToStringUtf8(IntPtr ptr)
       {
           if (ptr == IntPtr.Zero)
           {
               return "";
           }

           int len = 0;
           while (Marshal.ReadByte(ptr, len) != 0)
           {
               len++;
           }

           if (len == 0)
           {
               return "";
           }

           byte[] buffer = new byte[len];

           Marshal.Copy(ptr, buffer, 0, len);

           return System.Text.Encoding.UTF8.GetString(buffer);
       }


    }
}
