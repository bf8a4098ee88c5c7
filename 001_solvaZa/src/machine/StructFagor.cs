/*
 * Holds a string and a list of response strings, both starting empty rather than null.
 */
using System.Collections.Generic;

namespace solvaZa.machine
{
    public class StructFagor
    {
        public string ipCN = "";
    
        public List<string> responseFagor= new List<string>();

        public StructFagor()
        {
        }
    }
}
