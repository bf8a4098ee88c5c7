using System;
using System.Collections;
using System.IO;
using System.Text;
using solvaZa.configuratore;
using static solvaZa.DefConst;

namespace solvaZa
{
    public partial class Ttsman
    {
        /// <summary>
        /// Parameter store: masters (0-254) with 26 parameters (A-Z), flags [0] log [1] configure
        /// at start, type, description and library; their slaves (0-254) with type and
        /// description; the 16 units of each slave with 26 parameters, strings [0] letter list
        /// [1] setup [2] config text and flags [0] conf [1] lock [2] setup [3] exist; the display
        /// masks (0-127). Getters of what is not configured give "", false, or -1 for a type.
        ///
        /// Parameter file (loadParm/saveParm, ttsparm.txt): UTF-8 text, one line per set value,
        /// fields split by ';'. In text values '\' ';' LF CR are written \\ \s \n \r.
        ///   M;mast;T;code             master type (DefConst m30..ifterm), one for every master
        ///   M;mast;D;text             description          M;mast;L;text    library
        ///   M;mast;P;i;text           parameter i (0-25)   M;mast;F;i;1     flag i
        ///   S;mast;slv;T;code         slave type (DefConst S00..Sterm), one for every slave
        ///   S;mast;slv;D;text         slave description
        ///   U;mast;slv;unit;P;i;text  unit parameter i, when not its ParmDefault value
        ///   U;mast;slv;unit;S;i;text  unit string i        U;mast;slv;unit;F;i;1   unit flag i
        ///   K;mask;type;text          display mask
        /// Empty text and false flags are not written; lines starting with '#' are skipped.
        /// </summary>
        public class Assign : assign
        {
            private static string hexad = "0123456789:;<=>?";
            private static string[] tabM = {"M30", "IF30", "IF302", "IF304", "IF306", "IF310", "IF330", "IF340", "IF350", "IF360", "IFTERM"};
            private static string[] tabS = {"S00", "S01", "S02", "S04", "S06", "S10", "S30", "S40", "S50", "S60", "STERM"};

            private class Lu
            {
                public string[] parm = new string[n_parm];
                public string[] str = {"", "", ""};
                public bool[] flg = new bool[4];

                public Lu(int u)
                {
                    for (int i = 0; i < n_parm; i++)
                        parm[i] = ParmDefault.h_default[u, i];
                }
                public Lu copy()
                {
                    Lu c = (Lu)MemberwiseClone();
                    c.parm = (string[])parm.Clone();
                    c.str = (string[])str.Clone();
                    c.flg = (bool[])flg.Clone();
                    return c;
                }
            }

            private class Slv
            {
                public int et = S00;
                public string desc = "";
                public Lu[] lu = new Lu[n_lu];

                public Slv()
                {
                    for (int u = 0; u < n_lu; u++)
                        lu[u] = new Lu(u);
                }
                public Slv copy()
                {
                    Slv c = (Slv)MemberwiseClone();
                    c.lu = new Lu[n_lu];
                    for (int u = 0; u < n_lu; u++)
                        c.lu[u] = lu[u].copy();
                    return c;
                }
            }

            private class Mst
            {
                public int et = m30;
                public string desc = "", lib = "";
                public string[] parm = new string[n_parm];
                public bool[] flg = new bool[2];
                public Slv[] slv = new Slv[n_slave];

                public Mst()
                {
                    for (int i = 0; i < n_parm; i++)
                        parm[i] = "";
                }
                public Mst copy()
                {
                    Mst c = (Mst)MemberwiseClone();
                    c.parm = (string[])parm.Clone();
                    c.flg = (bool[])flg.Clone();
                    c.slv = new Slv[n_slave];
                    for (int s = 0; s < n_slave; s++)
                        c.slv[s] = (slv[s] == null) ? null : slv[s].copy();
                    return c;
                }
            }

            private Mst[] mast = new Mst[n_mast];
            private Cmsk[] msk = new Cmsk[n_maskF];
            private int nmc = 0;

            #region store
            // Setters create the master or slave they name; readers never do.
            private Mst M(int m)
            {
                if (mast[m] == null)
                    mast[m] = new Mst();
                return mast[m];
            }
            private Slv S(int m, int s)
            {
                Mst x = M(m);
                if (x.slv[s] == null)
                    x.slv[s] = new Slv();
                return x.slv[s];
            }
            private Mst Mx(int m)
            {
                return (m >= 0 && m < n_mast) ? mast[m] : null;
            }
            private Slv Sx(int m, int s)
            {
                Mst x = Mx(m);
                return (x != null && s >= 0 && s < n_slave) ? x.slv[s] : null;
            }
            private Lu Ux(int m, int s, int u)
            {
                Slv x = Sx(m, s);
                return (x != null && u >= 0 && u < n_lu) ? x.lu[u] : null;
            }
            private static string nz(string s)
            {
                return s ?? "";
            }
            #endregion

            #region master
            public void p_assign(int i_mast, string[] campo)
            {
                for (int i = 0; i < n_parm && i < campo.Length; i++)
                    M(i_mast).parm[i] = nz(campo[i]);
            }
            public void p_assign1(int i_mast, int i_parm, string campo)
            {
                M(i_mast).parm[i_parm] = nz(campo);
            }
            public string p_let(int i_mast, int i_parm)
            {
                Mst x = Mx(i_mast);
                return (x != null && i_parm >= 0 && i_parm < n_parm) ? x.parm[i_parm] : "";
            }
            /// <summary>
            /// TCP port of the master (parameter G), 99 when not set
            /// </summary>
            public int p_convG(int i_mast)
            {
                int port;
                return int.TryParse(p_let(i_mast, 6).Trim(), out port) ? port : 99;
            }

            public void p3_assign(int i_mast, int i_flg, bool flg)
            {
                M(i_mast).flg[i_flg] = flg;
            }
            public bool p3_let(int i_mast, int i_flg)
            {
                Mst x = Mx(i_mast);
                return x != null && i_flg >= 0 && i_flg < 2 && x.flg[i_flg];
            }

            public void p4_assign(int i_mast, int i_et)
            {
                M(i_mast).et = i_et;
            }
            public int p4_let(int i_mast)
            {
                Mst x = Mx(i_mast);
                return (x != null) ? x.et : -1;
            }
            /// <summary>
            /// Type name of a master type code (DefConst m30..ifterm), "" for any other value
            /// </summary>
            public string p4_conv(int i_mast)
            {
                return (i_mast >= 0 && i_mast < tabM.Length) ? tabM[i_mast] : "";
            }
            /// <summary>
            /// Master type code of a type name such as "IF304", -1 when unknown
            /// </summary>
            public int p4_conv1(string mast)
            {
                return Array.IndexOf(tabM, nz(mast).Trim().ToUpper());
            }
            /// <summary>
            /// Defines the master (type M30, everything empty) when it does not exist
            /// </summary>
            public void p4_def(int i_mast)
            {
                M(i_mast);
            }
            public void p4_assignl(int i_mast, string i_lb)
            {
                M(i_mast).lib = nz(i_lb);
            }
            public string p4_letl(int i_mast)
            {
                Mst x = Mx(i_mast);
                return (x != null) ? x.lib : "";
            }
            public void p4_assd(int i_mast, string text)
            {
                M(i_mast).desc = nz(text);
            }
            public string p4_letd(int i_mast)
            {
                Mst x = Mx(i_mast);
                return (x != null) ? x.desc : "";
            }
            #endregion

            #region slave
            public void p5_assign(int i_mast, int i_slv, int i_et)
            {
                S(i_mast, i_slv).et = i_et;
            }
            public int p5_let(int i_mast, int i_slv)
            {
                Slv x = Sx(i_mast, i_slv);
                return (x != null) ? x.et : -1;
            }
            /// <summary>
            /// Type name of the slave, "" when the slave does not exist
            /// </summary>
            public string p5_conv(int i_mast, int i_slv)
            {
                int et = p5_let(i_mast, i_slv);
                return (et >= 0 && et < tabS.Length) ? tabS[et] : "";
            }
            /// <summary>
            /// Slave type code of a type name such as "S01", -1 when unknown
            /// </summary>
            public int p5_conv1(string slv)
            {
                return Array.IndexOf(tabS, nz(slv).Trim().ToUpper());
            }
            /// <summary>
            /// Defines the slave (type S00, units at their defaults) when it does not exist
            /// </summary>
            public void p5_def(int i_mast, int i_slv)
            {
                S(i_mast, i_slv);
            }
            /// <summary>
            /// Removes the slave
            /// </summary>
            public void p5_def1(int i_mast, int i_slv)
            {
                if (Sx(i_mast, i_slv) != null)
                    mast[i_mast].slv[i_slv] = null;
            }
            public void p5_assd(int i_mast, int i_slv, string text)
            {
                S(i_mast, i_slv).desc = nz(text);
            }
            public string p5_letd(int i_mast, int i_slv)
            {
                Slv x = Sx(i_mast, i_slv);
                return (x != null) ? x.desc : "";
            }
            #endregion

            #region unit
            public string p6_let(int i_mast, int i_slv, int i_hwo, int i_parm)
            {
                if (i_hwo < 0 || i_hwo >= n_lu || i_parm < 0 || i_parm >= n_parm)
                    return "";
                Lu x = Ux(i_mast, i_slv, i_hwo);
                return (x != null) ? x.parm[i_parm] : ParmDefault.h_default[i_hwo, i_parm];
            }
            public void p6_assign(int i_mast, int i_slv, int i_hwo, string[] campo)
            {
                for (int i = 0; i < n_parm && i < campo.Length; i++)
                    S(i_mast, i_slv).lu[i_hwo].parm[i] = nz(campo[i]);
            }
            public void p6_assign1(int i_mast, int i_slv, int i_hwo, int i_parm, string campo)
            {
                S(i_mast, i_slv).lu[i_hwo].parm[i_parm] = nz(campo);
            }

            /// <summary>
            /// Sets the letter list (string 0) and, when Campo1s is given, the parameters
            /// </summary>
            public void p7_assign(int i_mast, int i_slv, int i_hwo, string Campo1, string[] Campo1s)
            {
                S(i_mast, i_slv).lu[i_hwo].str[0] = nz(Campo1);
                if (Campo1s != null)
                    p6_assign(i_mast, i_slv, i_hwo, Campo1s);
            }
            public void p7_assign1(int i_mast, int i_slv, int i_hwo, int ipar, string Campo3s)
            {
                S(i_mast, i_slv).lu[i_hwo].str[ipar] = nz(Campo3s);
            }
            /// <summary>
            /// True when the letter chr is in the letter list of the unit
            /// </summary>
            public bool p7_let(int i_mast, int i_slv, int i_hwo, string chr)
            {
                return nz(chr).Length > 0 && p7_let1(i_mast, i_slv, i_hwo, 0).Contains(chr);
            }
            public string p7_let1(int i_mast, int i_slv, int i_hwo, int ipar)
            {
                Lu x = Ux(i_mast, i_slv, i_hwo);
                return (x != null && ipar >= 0 && ipar < 3) ? x.str[ipar] : "";
            }

            /// <summary>
            /// Sets the four flags and the setup string (string 1)
            /// </summary>
            public void p8_assign(int i_mast, int i_slv, int i_hwo, bool[] Campo2s, string Campo3s)
            {
                Lu x = S(i_mast, i_slv).lu[i_hwo];
                for (int i = 0; i < 4 && i < Campo2s.Length; i++)
                    x.flg[i] = Campo2s[i];
                x.str[1] = nz(Campo3s);
            }
            public void p8_assign1(int i_mast, int i_slv, int i_hwo, int iel, bool Campo2s)
            {
                S(i_mast, i_slv).lu[i_hwo].flg[iel] = Campo2s;
            }
            public bool p8_let(int i_mast, int i_slv, int i_hwo, int iel)
            {
                Lu x = Ux(i_mast, i_slv, i_hwo);
                return x != null && iel >= 0 && iel < 4 && x.flg[iel];
            }
            #endregion

            #region mask
            /// <summary>
            /// Stores a copy of mask as mask i_msk of type TYP
            /// </summary>
            public void p9_assign(Cmsk mask, int i_msk, string TYP)
            {
                Cmsk c = new Cmsk();
                c.Tipo = nz(TYP);
                c.mask = nz(mask.mask);
                msk[i_msk] = c;
            }
            /// <summary>
            /// Copies mask i_msk into mask when it exists and its type is TYP ("" takes any type)
            /// </summary>
            public Cmsk p9_let(Cmsk mask, int i_msk, string TYP)
            {
                Cmsk c = msk[i_msk];
                if (c != null && (nz(TYP).Length == 0 || c.Tipo.Equals(TYP)))
                {
                    mask.Tipo = c.Tipo;
                    mask.mask = c.mask;
                }
                return mask;
            }
            /// <summary>
            /// Copy of mask i_msk, empty when not defined
            /// </summary>
            public Cmsk p9_let1(int i_msk)
            {
                return p9_let(new Cmsk(), i_msk, "");
            }
            public string p9_let2(int i_msk)
            {
                return p9_let1(i_msk).mask;
            }
            /// <summary>
            /// True when mask i_msk is defined
            /// </summary>
            public bool p9_shfM(int i_msk)
            {
                return i_msk >= 0 && i_msk < n_maskF && msk[i_msk] != null;
            }
            public Cmsk p9_init(Cmsk msk)
            {
                if (msk == null)
                    msk = new Cmsk();
                msk.Tipo = "";
                msk.mask = "";
                return msk;
            }
            /// <summary>
            /// Current mask number
            /// </summary>
            public void p9_setM(int NMC)
            {
                nmc = NMC;
            }
            public int p9_letM()
            {
                return nmc;
            }
            /// <summary>
            /// Number of the pos-th defined mask, -1 when there are fewer
            /// </summary>
            public int p9_selM(int pos)
            {
                for (int i = 0; i < n_maskF; i++)
                    if (msk[i] != null && pos-- == 0)
                        return i;
                return -1;
            }
            #endregion

            #region enumeration
            public int p10_sizeM()
            {
                return p10_keyM(null).Length;
            }
            /// <summary>
            /// Address of the k-th configured master
            /// </summary>
            public int p10_addM(int k)
            {
                return p10_keyM(null)[k];
            }
            /// <summary>
            /// Addresses of the configured masters; slave, if given, is refilled with the letV of
            /// each of them, in the same order
            /// </summary>
            public int[] p10_keyM(ArrayList slave)
            {
                ArrayList key = new ArrayList();
                if (slave != null)
                    slave.Clear();
                for (int m = 0; m < n_mast; m++)
                {
                    if (mast[m] == null)
                        continue;
                    key.Add(m);
                    if (slave != null)
                        slave.Add(letV(m));
                }
                return (int[])key.ToArray(typeof(int));
            }
            /// <summary>
            /// Keys of a vector: the first element of each pair, or the element itself
            /// </summary>
            public int[] p10_keyVect(ArrayList vec)
            {
                int[] key = new int[vec.Count];
                for (int i = 0; i < vec.Count; i++)
                    key[i] = Convert.ToInt32((vec[i] is ArrayList) ? ((ArrayList)vec[i])[0] : vec[i]);
                return key;
            }
            public int p10_sizeS(ArrayList slaveV)
            {
                return slaveV.Count;
            }
            public int p10_addS(ArrayList slaveV, int j_v)
            {
                return p10_keyVect(slaveV)[j_v];
            }
            public int[] p10_keyS(ArrayList slaveV)
            {
                return p10_keyVect(slaveV);
            }

            /// <summary>
            /// Pairs [slave address, StructSlave] of the slaves of the master, by address
            /// </summary>
            public ArrayList letV(int i_mast)
            {
                ArrayList slaveV = new ArrayList();
                for (int s = 0; s < n_slave; s++)
                {
                    Slv x = Sx(i_mast, s);
                    if (x == null)
                        continue;
                    StructSlave ss = new StructSlave();
                    ss.et_slave = x.et;
                    for (int u = 0; u < n_lu; u++)
                    {
                        for (int i = 0; i < 4; i++)
                            ss.eTconf_lu[u, i] = x.lu[u].flg[i];
                        for (int i = 0; i < n_parm; i++)
                            ss.eParm_lu[u, i] = x.lu[u].parm[i];
                        for (int i = 0; i < 3; i++)
                            ss.eConf_lu[u, i] = x.lu[u].str[i];
                    }
                    ArrayList pair = new ArrayList();
                    pair.Add(s);
                    pair.Add(ss);
                    slaveV.Add(pair);
                }
                return slaveV;
            }
            #endregion

            #region conversions
            /// <summary>
            /// Value of two hexad digits: "01" gives 1, "??" gives 255
            /// </summary>
            public int p_chexaduf(string asci)
            {
                return hexint(asci.Substring(0, 1)) * 16 + hexint(asci.Substring(1, 1));
            }
            /// <summary>
            /// Decimal text 0-255 as two hexad digits ("26" gives "1:"); "??" for anything else
            /// </summary>
            public string dechex(string decVa)
            {
                int v;
                if (!int.TryParse(nz(decVa).Trim(), out v) || v < 0 || v > 255)
                    return "??";
                return inthex(v / 16) + inthex(v % 16);
            }
            public int valascii(string car)
            {
                return (nz(car).Length > 0) ? car[0] : 0;
            }
            /// <summary>
            /// A value in hexad digits, without leading zeros (10 gives ":")
            /// </summary>
            public string inthex(int index)
            {
                string h = "";
                do
                {
                    h = hexad.Substring(index % 16, 1) + h;
                    index /= 16;
                } while (index > 0);
                return h;
            }
            /// <summary>
            /// Value of one hexad digit; a hex digit 0-9 A-F is read as hex, anything else gives 0
            /// </summary>
            public int hexint(string dig)
            {
                int i = hexad.IndexOf(dig[0]);
                if (i < 0)
                    i = Math.Max(0, "0123456789ABCDEF".IndexOf(char.ToUpper(dig[0])));
                return i;
            }
            #endregion

            #region clone and file
            public void clonM(int i_ms, int i_md)
            {
                mast[i_md] = (mast[i_ms] == null) ? null : mast[i_ms].copy();
            }
            public void clonS(int i_mast, int i_ss, int i_sd)
            {
                Mst x = M(i_mast);
                x.slv[i_sd] = (x.slv[i_ss] == null) ? null : x.slv[i_ss].copy();
            }

            /// <summary>
            /// Shows the whole configuration on the console, in the parameter file format
            /// </summary>
            public void extpan()
            {
                wrParm(Console.Out);
            }

            public bool saveParm(string path)
            {
                try
                {
                    using (StreamWriter w = new StreamWriter(path, false, new UTF8Encoding(false)))
                        wrParm(w);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Replaces the store with the file; on a missing file or a bad line the store is
            /// left as it was and false is returned
            /// </summary>
            public bool loadParm(string path)
            {
                Mst[] oldM = mast;
                Cmsk[] oldK = msk;
                mast = new Mst[n_mast];
                msk = new Cmsk[n_maskF];
                try
                {
                    foreach (string l in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        if (l.Length > 0 && l[0] != '#')
                            rdLine(l.Split(';'));
                    }
                    return true;
                }
                catch (Exception)
                {
                    mast = oldM;
                    msk = oldK;
                    return false;
                }
            }

            private void wrParm(TextWriter w)
            {
                for (int m = 0; m < n_mast; m++)
                {
                    Mst x = mast[m];
                    if (x == null)
                        continue;
                    string k = "M;" + m + ";";
                    w.WriteLine(k + "T;" + x.et);
                    wrText(w, k + "D;", x.desc);
                    wrText(w, k + "L;", x.lib);
                    for (int i = 0; i < n_parm; i++)
                        wrText(w, k + "P;" + i + ";", x.parm[i]);
                    for (int i = 0; i < 2; i++)
                        if (x.flg[i])
                            w.WriteLine(k + "F;" + i + ";1");
                    for (int s = 0; s < n_slave; s++)
                    {
                        Slv y = x.slv[s];
                        if (y == null)
                            continue;
                        k = "S;" + m + ";" + s + ";";
                        w.WriteLine(k + "T;" + y.et);
                        wrText(w, k + "D;", y.desc);
                        for (int u = 0; u < n_lu; u++)
                        {
                            k = "U;" + m + ";" + s + ";" + u + ";";
                            for (int i = 0; i < n_parm; i++)
                                if (!y.lu[u].parm[i].Equals(ParmDefault.h_default[u, i]))
                                    w.WriteLine(k + "P;" + i + ";" + esc(y.lu[u].parm[i]));
                            for (int i = 0; i < 3; i++)
                                wrText(w, k + "S;" + i + ";", y.lu[u].str[i]);
                            for (int i = 0; i < 4; i++)
                                if (y.lu[u].flg[i])
                                    w.WriteLine(k + "F;" + i + ";1");
                        }
                    }
                }
                for (int i = 0; i < n_maskF; i++)
                    if (msk[i] != null)
                        w.WriteLine("K;" + i + ";" + esc(msk[i].Tipo) + ";" + esc(msk[i].mask));
            }

            private static void wrText(TextWriter w, string key, string text)
            {
                if (text.Length > 0)
                    w.WriteLine(key + esc(text));
            }

            private void rdLine(string[] f)
            {
                int m = int.Parse(f[1]);
                if (f[0].Equals("M"))
                {
                    switch (f[2])
                    {
                        case "T": p4_assign(m, int.Parse(f[3])); break;
                        case "D": p4_assd(m, unesc(f[3])); break;
                        case "L": p4_assignl(m, unesc(f[3])); break;
                        case "P": p_assign1(m, int.Parse(f[3]), unesc(f[4])); break;
                        case "F": p3_assign(m, int.Parse(f[3]), f[4].Equals("1")); break;
                        default: throw new FormatException(f[2]);
                    }
                }
                else if (f[0].Equals("S"))
                {
                    int s = int.Parse(f[2]);
                    switch (f[3])
                    {
                        case "T": p5_assign(m, s, int.Parse(f[4])); break;
                        case "D": p5_assd(m, s, unesc(f[4])); break;
                        default: throw new FormatException(f[3]);
                    }
                }
                else if (f[0].Equals("U"))
                {
                    int s = int.Parse(f[2]), u = int.Parse(f[3]), i = int.Parse(f[5]);
                    switch (f[4])
                    {
                        case "P": p6_assign1(m, s, u, i, unesc(f[6])); break;
                        case "S": p7_assign1(m, s, u, i, unesc(f[6])); break;
                        case "F": p8_assign1(m, s, u, i, f[6].Equals("1")); break;
                        default: throw new FormatException(f[4]);
                    }
                }
                else if (f[0].Equals("K"))
                {
                    Cmsk c = new Cmsk();
                    c.mask = unesc(f[3]);
                    p9_assign(c, m, unesc(f[2]));
                }
                else
                    throw new FormatException(f[0]);
            }

            private static string esc(string text)
            {
                return text.Replace("\\", "\\\\").Replace(";", "\\s").Replace("\n", "\\n").Replace("\r", "\\r");
            }

            private static string unesc(string text)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (c == '\\' && i + 1 < text.Length)
                    {
                        c = text[++i];
                        c = (c == 's') ? ';' : (c == 'n') ? '\n' : (c == 'r') ? '\r' : c;
                    }
                    sb.Append(c);
                }
                return sb.ToString();
            }
            #endregion
        }
    }
}
