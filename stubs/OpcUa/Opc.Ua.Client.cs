// Stands in for the OPC Foundation UA client library (namespace Opc.Ua.Client): Session over one TCP
// link to the endpoint's host:port, speaking the line protocol of UaLine.cs (READ/WRITE/CALL), and
// the MonitoredItem type the library names. Only the members the library calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Opc.Ua.Client
{
    /// <summary>
    /// Sends each read, write and method call as one line over a UaChannel opened from the endpoint
    /// URL and waits for its answer; setting OperationTimeout also changes the channel's timeout.
    /// </summary>
    public class Session
    {
        private readonly UaChannel channel;
        private int operationTimeout;

        private Session(UaChannel channel, int timeout){
            this.channel = channel;
            operationTimeout = timeout;
        }

        /// <summary>
        /// Of the arguments only the endpoint is used: security, user identity, session name,
        /// timeout and locales are ignored, where the library negotiates a secure channel and
        /// activates a session with them.
        /// </summary>
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint,
            bool updateBeforeConnect, string sessionName, uint sessionTimeout, UserIdentity identity, IList<string> preferredLocales){
            return Task.Run(() => {
                int timeout = endpoint.Configuration.OperationTimeout;
                return new Session(new UaChannel(endpoint.EndpointUrl, timeout), timeout);
            });
        }

        public int OperationTimeout{
            get { return operationTimeout; }
            set { operationTimeout = value; channel.Timeout = value; }
        }

        // value attribute of each node, converted to the expected type; a failed link throws
        public void ReadValues(IList<NodeId> variableIds, IList<Type> expectedTypes, out IList<object> values, out IList<ServiceResult> errors){
            values = new List<object>();
            errors = new List<ServiceResult>();

            for (int i = 0; i < variableIds.Count; i++){
                string[] tok = channel.exchange("READ " + UaLine.esc(variableIds[i].ToString()), out uint status);
                object value = null;
                if (StatusCode.IsGood(status)){
                    try{
                        value = Variant.fromWire(tok.Length > 0 ? tok[0] : "", expectedTypes?[i]);
                    }catch (Exception){
                        status = StatusCodes.BadTypeMismatch;
                    }
                }
                values.Add(value);
                errors.Add(new ServiceResult(status));
            }
        }

        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite,
            out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos){
            results = new StatusCodeCollection();
            diagnosticInfos = new DiagnosticInfoCollection();

            foreach (WriteValue wv in nodesToWrite){
                channel.exchange("WRITE " + UaLine.esc(wv.NodeId.ToString()) + " " + UaLine.esc(Variant.wire(wv.Value.WrappedValue.Value)), out uint status);
                results.Add(status);
            }
            return new ResponseHeader { ServiceResult = StatusCodes.Good };
        }

        public ResponseHeader Call(RequestHeader requestHeader, CallMethodRequestCollection methodsToCall,
            out CallMethodResultCollection results, out DiagnosticInfoCollection diagnosticInfos){
            results = new CallMethodResultCollection();
            diagnosticInfos = new DiagnosticInfoCollection();

            foreach (CallMethodRequest cmr in methodsToCall){
                string req = "CALL " + UaLine.esc(cmr.ObjectId.ToString()) + " " + UaLine.esc(cmr.MethodId.ToString());
                foreach (Variant arg in cmr.InputArguments ?? new VariantCollection()){
                    req += " " + UaLine.esc(Variant.wire(arg.Value));
                }
                string[] tok = channel.exchange(req, out uint status);
                results.Add(new CallMethodResult { StatusCode = status, OutputArguments = new VariantCollection(tok.Select(t => new Variant(t))) });
            }
            return new ResponseHeader { ServiceResult = StatusCodes.Good };
        }

        public void Close() { channel.Dispose(); }
    }

    public class MonitoredItemNotificationEventArgs : EventArgs { }

    // this replacement makes no subscriptions, so no notification ever queues a value
    public class MonitoredItem
    {
        public IList<DataValue> DequeueValues() { return new List<DataValue>(); }
    }
}
