namespace solvaZa.configuratore
{
    /// <summary>
    /// Display mask of the formatted display generator: its type (e.g. "F") and its text, as
    /// kept by the parameter store (p9) under the mask number
    /// </summary>
    public class Cmsk
    {
        public string Tipo = "";
        public string mask = "";
    }
}
