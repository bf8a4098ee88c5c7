// Stands in for the OPC Foundation UA stack (namespace Opc.Ua): configuration, certificate, node,
// value, status and collection types, with only the members the library calls. Discovery and
// sessions talk to the host:port of the opc.tcp URL with the line protocol of UaLine.cs; security
// is not applied (only policy None / mode None are served by the board stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Mono.Security.X509;
using Mono.Security.X509.Extensions;

namespace Opc.Ua
{
    public enum ApplicationType { Server = 0, Client = 1, ClientAndServer = 2, DiscoveryServer = 3 }

    public enum MessageSecurityMode { Invalid = 0, None = 1, Sign = 2, SignAndEncrypt = 3 }

    public static class Attributes
    {
        public const uint Value = 13;
    }

    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadTimeout = 0x800A0000;
        public const uint BadServiceUnsupported = 0x800B0000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadNotWritable = 0x803B0000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadMethodInvalid = 0x80750000;

        internal static string name(uint code){
            foreach (var f in typeof(StatusCodes).GetFields()){
                if ((uint)f.GetValue(null) == code) return f.Name;
            }
            return "0x" + code.ToString("X8");
        }

        internal static uint code(string name){
            var f = typeof(StatusCodes).GetField(name);
            return f != null ? (uint)f.GetValue(null) : BadCommunicationError;
        }
    }

    public struct StatusCode
    {
        public uint Code { get; set; }

        public StatusCode(uint code) { Code = code; }

        public static bool IsGood(uint code) { return (code & 0xC0000000) == 0; }
        public static bool IsGood(StatusCode code) { return IsGood(code.Code); }

        public static implicit operator StatusCode(uint code) { return new StatusCode(code); }
        public static implicit operator uint(StatusCode code) { return code.Code; }

        public override string ToString() { return StatusCodes.name(Code); }
    }

    public class StatusCodeCollection : List<StatusCode> { }

    public class ServiceResult
    {
        public StatusCode StatusCode { get; }

        public ServiceResult(StatusCode code) { StatusCode = code; }

        public override string ToString() { return StatusCode.ToString(); }
    }

    public class ServiceResultException : Exception
    {
        public uint StatusCode { get; }

        public ServiceResultException(uint code, string message) : base(StatusCodes.name(code) + ": " + message) { StatusCode = code; }
    }

    public class DiagnosticInfo { }
    public class DiagnosticInfoCollection : List<DiagnosticInfo> { }
    public class StringCollection : List<string> { }
    public class RequestHeader { }

    public class ResponseHeader
    {
        public StatusCode ServiceResult { get; set; }
    }

    public class NodeId
    {
        private readonly string text;

        /// <summary>
        /// The text is kept trimmed and compared as text, unlike the stack's NodeId, which parses a
        /// string into namespace index and identifier and throws on text it cannot parse.
        /// </summary>
        public NodeId(string text) { this.text = (text ?? "").Trim(); }

        public static implicit operator NodeId(string text) { return new NodeId(text); }

        public override string ToString() { return text; }
        public override bool Equals(object obj) { return obj is NodeId n && n.text == text; }
        public override int GetHashCode() { return text.GetHashCode(); }
    }

    public class ReadValueId { }

    // names the built-in type of a value as the stack does (Boolean, Int32, String, ByteString...)
    public class TypeInfo
    {
        private readonly string name;

        internal TypeInfo(object value){
            Type t = value?.GetType();
            if (t == null) name = "Null";
            else if (t == typeof(byte[])) name = "ByteString";
            else{
                Type e = t.IsArray ? t.GetElementType() : t;
                string n = e == typeof(float) ? "Float" : e == typeof(sbyte) ? "SByte" : e.Name;
                name = t.IsArray ? n + "[]" : n;
            }
        }

        public override string ToString() { return name; }
    }

    public struct Variant
    {
        public static readonly Variant Null = new Variant(null);

        public object Value { get; set; }

        public Variant(object value) { Value = value; }

        public TypeInfo TypeInfo { get { return new TypeInfo(Value); } }

        // scalars as invariant text, arrays as {a|b|c}
        public override string ToString(){
            if (Value == null) return "";
            if (Value is string || !(Value is IEnumerable)) return Convert.ToString(Value, CultureInfo.InvariantCulture);
            return "{" + join((IEnumerable)Value) + "}";
        }

        internal static string join(IEnumerable values){
            return string.Join("|", values.Cast<object>().Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        // the text a value travels as
        internal static string wire(object value){
            if (value == null) return "";
            if (value is string || !(value is IEnumerable)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return join((IEnumerable)value);
        }

        // text from the device converted to the type the caller expects
        internal static object fromWire(string text, Type type){
            if (type == null || type == typeof(string) || type == typeof(object)) return text;
            if (!type.IsArray) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            string[] parts = text.Length == 0 ? new string[0] : text.Split('|');
            Array arr = Array.CreateInstance(type.GetElementType(), parts.Length);
            for (int i = 0; i < parts.Length; i++){
                arr.SetValue(fromWire(parts[i], type.GetElementType()), i);
            }
            return arr;
        }
    }

    public class VariantCollection : List<Variant>
    {
        public VariantCollection() { }
        public VariantCollection(IEnumerable<Variant> values) : base(values) { }
    }

    public class DataValue
    {
        public Variant WrappedValue { get; set; }

        public DataValue(Variant value) { WrappedValue = value; }

        public override string ToString() { return WrappedValue.ToString(); }
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public DataValue Value { get; set; }
    }

    public class WriteValueCollection : List<WriteValue> { }

    public class CallMethodRequest
    {
        public NodeId ObjectId { get; set; }
        public NodeId MethodId { get; set; }
        public VariantCollection InputArguments { get; set; }
    }

    public class CallMethodRequestCollection : List<CallMethodRequest> { }

    public class CallMethodResult
    {
        public StatusCode StatusCode { get; set; }
        public VariantCollection OutputArguments { get; set; } = new VariantCollection();
    }

    public class CallMethodResultCollection : List<CallMethodResult> { }

    // ---- configuration ----

    public class CertificateIdentifier
    {
        public string StoreType { get; set; }
        public string StorePath { get; set; }
        public string SubjectName { get; set; }
        public X509Certificate2 Certificate { get; set; }
    }

    public class CertificateTrustList
    {
        public string StoreType { get; set; }
        public string StorePath { get; set; }
    }

    public class SecurityConfiguration
    {
        public bool AutoAcceptUntrustedCertificates { get; set; }
        public int NonceLength { get; set; }
        public CertificateIdentifier ApplicationCertificate { get; set; }
        public CertificateTrustList TrustedPeerCertificates { get; set; }
        public CertificateTrustList TrustedIssuerCertificates { get; set; }
        public CertificateTrustList RejectedCertificateStore { get; set; }
    }

    public class TransportConfigurationCollection : List<object> { }

    public class TransportQuotas
    {
        public int OperationTimeout { get; set; } = 120000;
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; }
    }

    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public string ApplicationUri { get; set; }
        public SecurityConfiguration SecurityConfiguration { get; set; }
        public CertificateValidator CertificateValidator { get; set; }
        public ClientConfiguration ClientConfiguration { get; set; }

        /// <summary>
        /// This stub checks only the application name and the certificate identifier, then sets the
        /// type. The stack's Validate also checks the rest of the security configuration and
        /// prepares its certificate stores.
        /// </summary>
        public Task Validate(ApplicationType applicationType){
            if (string.IsNullOrEmpty(ApplicationName) || SecurityConfiguration?.ApplicationCertificate == null){
                throw new ServiceResultException(StatusCodes.BadCommunicationError, "ApplicationConfiguration incomplete");
            }
            ApplicationType = applicationType;
            return Task.FromResult(0);
        }
    }

    public class EndpointConfiguration
    {
        public int OperationTimeout { get; set; } = 120000;

        /// <summary>
        /// The configuration argument is ignored and the defaults are returned. The stack's Create
        /// copies the transport quotas from the application configuration.
        /// </summary>
        public static EndpointConfiguration Create(ApplicationConfiguration config){
            return new EndpointConfiguration();
        }
    }

    public class CertificateValidationEventArgs : EventArgs
    {
        public ServiceResult Error { get; }
        public bool Accept { get; set; }

        public CertificateValidationEventArgs(ServiceResult error) { Error = error; }
    }

    public delegate void CertificateValidationEventHandler(CertificateValidator validator, CertificateValidationEventArgs e);

    // the board serves security None only, so no server certificate ever reaches the validator
    public class CertificateValidator
    {
        public event CertificateValidationEventHandler CertificateValidation;
    }

    public static class CertificateFactory
    {
        public const ushort DefaultKeySize = 2048;
        public const ushort DefaultHashSize = 256;

        // self-signed certificate with the application URI as subject alternative name; not stored
        public static X509Certificate2 CreateCertificate(string storeType, string storePath, string password,
            string applicationUri, string applicationName, string subjectName, IList<string> domainNames,
            ushort keySize, DateTime startTime, ushort lifetimeInMonths, ushort hashSizeInBits,
            bool isCA, X509Certificate2 issuerCAKeyCert, byte[] publicKey, int pathLengthConstraint){
            RSA rsa = RSA.Create();
            rsa.KeySize = keySize;
            X509CertificateBuilder b = new X509CertificateBuilder(3);
            b.SerialNumber = Guid.NewGuid().ToByteArray();
            b.IssuerName = b.SubjectName = subjectName.Contains("=") ? subjectName : "CN=" + subjectName;
            b.NotBefore = startTime;
            b.NotAfter = startTime.AddMonths(lifetimeInMonths);
            b.SubjectPublicKey = rsa;
            b.Hash = "SHA" + hashSizeInBits;
            b.Extensions.Add(new SubjectAltNameExtension(null, domainNames?.ToArray(), null, new[] { applicationUri }));
            return new X509Certificate2(b.Sign(rsa));
        }
    }

    public static class X509Utils
    {
        public static string GetApplicationUriFromCertificate(X509Certificate2 certificate){
            var ext = new Mono.Security.X509.X509Certificate(certificate.RawData).Extensions["2.5.29.17"];
            return ext == null ? null : new SubjectAltNameExtension(ext).UniformResourceIdentifiers.FirstOrDefault();
        }
    }

    public static class Utils
    {
        public static string GetHostName() { return Dns.GetHostName(); }

        public static string ReplaceLocalhost(string uri, string hostname){
            int i = uri == null ? -1 : uri.IndexOf("localhost", StringComparison.OrdinalIgnoreCase);
            return i == -1 ? uri : uri.Substring(0, i) + hostname + uri.Substring(i + "localhost".Length);
        }
    }

    // ---- discovery and identity ----

    public class UserTokenPolicy
    {
        public string PolicyId { get; set; }
    }

    public class UserTokenPolicyCollection : List<UserTokenPolicy> { }

    public class ApplicationDescription
    {
        public StringCollection DiscoveryUrls { get; set; } = new StringCollection();
    }

    public class EndpointDescription
    {
        public string EndpointUrl { get; set; }
        public ApplicationDescription Server { get; set; } = new ApplicationDescription();
        public MessageSecurityMode SecurityMode { get; set; }
        public string SecurityPolicyUri { get; set; }
        public UserTokenPolicyCollection UserIdentityTokens { get; set; } = new UserTokenPolicyCollection();
        public string TransportProfileUri { get; set; }
    }

    public class EndpointDescriptionCollection : List<EndpointDescription> { }

    public class ConfiguredEndpoint
    {
        public EndpointConfiguration Configuration { get; }
        public Uri EndpointUrl { get; set; }

        public ConfiguredEndpoint(ApplicationDescription server, EndpointConfiguration configuration){
            Configuration = configuration ?? new EndpointConfiguration();
        }

        public void Update(EndpointDescription description){
            EndpointUrl = new Uri(description.EndpointUrl);
        }
    }

    public class AnonymousIdentityToken { }

    public class UserIdentity
    {
        public string PolicyId { get; set; }

        // the board knows no users: the identity is not sent
        public UserIdentity(AnonymousIdentityToken token) { }
        public UserIdentity(string username, string password) { }
    }

    // one TCP link to opc.tcp://host:port speaking UaLine; a failed link reports BadCommunicationError
    internal class UaChannel : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public UaChannel(Uri url, int timeout){
            try{
                tcp = new TcpClient();
                if (!tcp.ConnectAsync(url.Host, url.Port).Wait(timeout)) throw new IOException("connect timeout");
                tcp.ReceiveTimeout = tcp.SendTimeout = timeout;
                reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }catch (Exception e){
                tcp?.Close();
                throw new ServiceResultException(StatusCodes.BadCommunicationError, url + " " + e.Message);
            }
        }

        public int Timeout { set { tcp.ReceiveTimeout = tcp.SendTimeout = value; } }

        // sends one request line; returns the reply's status code and its escaped tokens
        public string[] exchange(string request, out uint status){
            string reply;
            lock (this){
                try{
                    writer.WriteLine(request);
                    reply = reader.ReadLine();
                }catch (Exception e){
                    throw new ServiceResultException(StatusCodes.BadCommunicationError, e.Message);
                }
            }
            if (reply == null) throw new ServiceResultException(StatusCodes.BadCommunicationError, "link closed");
            string[] tok = reply.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            status = StatusCodes.code(tok.Length > 0 ? tok[0] : "");
            return tok.Skip(1).Select(UaLine.unesc).ToArray();
        }

        public void Dispose() { tcp.Close(); }
    }

    public class DiscoveryClient : IDisposable
    {
        private readonly UaChannel channel;
        private readonly Uri url;

        private DiscoveryClient(Uri url, EndpointConfiguration configuration){
            this.url = url;
            channel = new UaChannel(url, configuration?.OperationTimeout ?? 120000);
        }

        public static DiscoveryClient Create(Uri discoveryUrl, EndpointConfiguration configuration){
            return new DiscoveryClient(discoveryUrl, configuration);
        }

        /// <summary>
        /// profileUris is ignored, and the one endpoint the board reports comes back as a
        /// single-element collection. The stack's GetEndpoints filters by those transport profiles
        /// and returns every endpoint the server lists.
        /// </summary>
        public EndpointDescriptionCollection GetEndpoints(StringCollection profileUris){
            string[] tok = channel.exchange("ENDPOINTS", out uint status);
            if (!StatusCode.IsGood(status) || tok.Length < 4) throw new ServiceResultException(status, "GetEndpoints " + url);

            EndpointDescription ep = new EndpointDescription{
                EndpointUrl = tok[0],
                SecurityPolicyUri = tok[1],
                SecurityMode = (MessageSecurityMode)Enum.Parse(typeof(MessageSecurityMode), tok[2]),
                TransportProfileUri = tok[3]
            };
            ep.Server.DiscoveryUrls.Add(url.ToString());
            foreach (string policy in tok.Skip(4)){
                ep.UserIdentityTokens.Add(new UserTokenPolicy { PolicyId = policy });
            }
            return new EndpointDescriptionCollection { ep };
        }

        public void Dispose() { channel.Dispose(); }
    }
}
