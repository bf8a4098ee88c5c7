/*
 * Late-bound COM contract that stores and reads configuration values addressed by master, slave
 * and hardware-object indexes, in member groups named p through p10. Each group pairs assign or
 * def setters with let getters, and some add conv methods that map an index to a string and back.
 * The remaining members convert between hexadecimal, decimal and ASCII forms, copy a master or a
 * slave, and work on Cmsk masks.
 */
using System.Collections;
using System.Runtime.InteropServices;
using solvaZa.configuratore;

namespace solvaZa
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface assign
    {
        /// <summary>
        /// p_assign sets a whole string array for a master, while p_assign1 sets one field by index
        /// and p_let reads one field back with the same master and parameter indexes.
        /// </summary>
        void p_assign(int i_mast, string[] campo);
        void p_assign1(int i_mast, int i_parm, string campo);
        string p_let(int i_mast, int i_parm);
        int p_convG(int i_mast);

        /// <summary>
        /// p3 stores and reads one bool flag addressed by master index and flag index.
        /// </summary>
        void p3_assign(int i_mast, int i_flg, bool flg);
        bool p3_let(int i_mast, int i_flg);

        /// <summary>
        /// p4 keeps one int per master; p4_conv turns a master index into a string and p4_conv1
        /// takes a string back to an int.
        /// </summary>
        void p4_assign(int i_mast, int i_et);
        int p4_let(int i_mast);
        string p4_conv(int i_mast);
        int p4_conv1(string mast);
        void p4_def(int i_mast);
        void p4_assignl(int i_mast, string i_lb);
        string p4_letl(int i_mast);

        void p4_assd(int i_mast, string text);
        string p4_letd(int i_mast);

        /// <summary>
        /// p5 repeats the p4 pattern one level down, keyed by master and slave indexes.
        /// </summary>
        void p5_assign(int i_mast, int i_slv, int i_et);
        int p5_let(int i_mast, int i_slv);
        string p5_conv(int i_mast, int i_slv);
        int p5_conv1(string slv);
        void p5_def(int i_mast, int i_slv);
        void p5_def1(int i_mast, int i_slv);

        void p5_assd(int i_mast, int i_slv, string text);
        string p5_letd(int i_mast, int i_slv);

        /// <summary>
        /// p6 fields are addressed by master, slave, hardware object and parameter index, set
        /// either all at once from an array or one at a time.
        /// </summary>
        string p6_let(int i_mast, int i_slv, int i_hwo, int i_parm);
        void p6_assign(int i_mast, int i_slv, int i_hwo, string[] campo);
        void p6_assign1(int i_mast, int i_slv, int i_hwo, int i_parm, string campo);

        void p7_assign(int i_mast, int i_slv, int i_hwo, string Campo1, string[] Campo1s);
        void p7_assign1(int i_mast, int i_slv, int i_hwo, int ipar, string Campo3s);
        bool p7_let(int i_mast, int i_slv, int i_hwo, string chr);
        string p7_let1(int i_mast, int i_slv, int i_hwo, int ipar);

        /// <summary>
        /// p8_assign sets a bool array and a string together, while p8_assign1 and p8_let work on
        /// one bool element by index.
        /// </summary>
        void p8_assign(int i_mast, int i_slv, int i_hwo, bool[] Campo2s, string Campo3s);
        void p8_assign1(int i_mast, int i_slv, int i_hwo, int iel, bool Campo2s);
        bool p8_let(int i_mast, int i_slv, int i_hwo, int iel);

        /// <summary>
        /// p9 members take, return or initialize Cmsk masks; p9_setM and p9_letM store and read a
        /// single int.
        /// </summary>
        void p9_assign(Cmsk mask, int i_msk, string TYP);
        Cmsk p9_let(Cmsk mask, int i_msk, string TYP);
        Cmsk p9_let1(int i_msk);
        string p9_let2(int i_msk);
        bool p9_shfM(int i_msk);
        Cmsk p9_init(Cmsk msk);
        void p9_setM(int NMC);
        int p9_letM();
        int p9_selM(int pos);

        int p10_sizeM();
        int[] p10_keyM(ArrayList slave);
        int[] p10_keyVect(ArrayList vec);
        int p10_sizeS(ArrayList slaveV);
        int p10_addS(ArrayList slaveV, int j_v);
        int[] p10_keyS(ArrayList slaveV);

        ArrayList letV(int i_mast);
        /// <summary>
        /// Conversions among hex strings, decimal strings, ASCII character codes and ints.
        /// </summary>
        int p_chexaduf(string asci);
        string dechex(string decVa);
        int valascii(string car);
        string inthex(int index);
        int hexint(string dig);

        /// <summary>
        /// clonM takes two master indexes; clonS takes a master index and two slave indexes within
        /// it.
        /// </summary>
        void clonM(int i_ms, int i_md);
        void clonS(int i_mast, int i_ss, int i_sd);

        void extpan();
    }
}
