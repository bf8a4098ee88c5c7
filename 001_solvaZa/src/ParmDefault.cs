namespace solvaZa
{
    /// <summary>
    /// Defaults of the 16 hardware objects (units) of a slave: type name, number of parameters
    /// (letters from A) and the default value of each of the 26 parameters
    /// </summary>
    public class ParmDefault
    {
        public static string[] dechw = {"rs232c", "barcode", "badge", "display", "keyb", "relè", "buzzer",
            "orologio", "digital", "adconv", "", "", "", "", "", "global"};

        public static int[] n_parm_lu = new int[DefConst.n_lu];

        public static string[,] h_default = new string[DefConst.n_lu, DefConst.n_parm];

        static ParmDefault()
        {
            for (int i = 0; i < DefConst.n_lu; i++)
            {
                n_parm_lu[i] = DefConst.n_parm;
                for (int j = 0; j < DefConst.n_parm; j++)
                    h_default[i, j] = "";
            }
        }
    }
}
