// Stands in for the OPC UA TCP binary encoding: the line protocol that the Opc.Ua replacement
// (stubs/OpcUa) and the IF304 board stand-in (stubs/IF304Device, which compiles this file too) speak.
// One request line, one reply line, UTF-8; a reply starts with a status name of StatusCodes.
//   ENDPOINTS                      -> Good <endpointUrl> <securityPolicyUri> <securityMode> <transportProfileUri> <userTokenPolicyId>
//   READ <nodeId>                  -> Good <value>  | BadNodeIdUnknown
//   WRITE <nodeId> <value>         -> Good          | BadNodeIdUnknown
//   CALL <objectId> <methodId> [<arg> ...] -> Good [<out> ...] | BadMethodInvalid
// Every token is escaped: \ space CR LF as \\ \s \r \n. Arrays travel as val|val|val.
using System.Text;

namespace Opc.Ua
{
    internal static class UaLine
    {
        public static string esc(string s){
            return (s ?? "").Replace("\\", "\\\\").Replace(" ", "\\s").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static string unesc(string s){
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++){
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length){
                    c = s[++i];
                    c = c == 's' ? ' ' : c == 'r' ? '\r' : c == 'n' ? '\n' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
