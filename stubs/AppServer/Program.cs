// Stand-in for the application server behind the WCF contract IKNmIctelWCF. It is not that
// server: it keeps a login per session and answers each call from the call's own input, so that
// KNmIctel can run against it. Runs under Mono: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KNmIctelBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IKNmIctelWCF
    {
        private string user;
        private readonly List<string> providers = new List<string>();

        private IContextChannel channel;

        private void Log(string text)
        {
            // When a client aborts its session, Mono closes this instance but leaves the channel
            // open, and its listener then takes no new client: the channel is aborted with it.
            // Added at the first call, since Mono's own handler has to run first.
            if (channel == null)
            {
                channel = OperationContext.Current.Channel;
                OperationContext.Current.InstanceContext.Closed += (sender, e) => channel.Abort();
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
        }

        /// <summary>Logs the call and refuses it while the session has no user.</summary>
        private void Call(string text, string providerName = null)
        {
            Log(text + " (" + (user ?? "sin usuario") + ")");
            if (user == null)
                throw new FaultException("Sesion sin usuario: ingrese con ProgramLogin");
            if (providerName != null && !providers.Contains(providerName))
                providers.Add(providerName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin");
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Usuario no valido";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL " + string.Join(" ", pDataIN));
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Call("procesar");
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Call("progreso");
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo " + pStParams + " " + pStTipUsua + " " + pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa " + string.Join(" ", pDataIN));
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas " + pStCodProg);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords " + ProviderName + " " + CommandText, ProviderName);
            RecsOut = Params.Length;
            return Params;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates " + ProviderName, ProviderName);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest " + ProviderName, ProviderName);
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest " + ProviderName, ProviderName);
            return Row;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams " + ProviderName, ProviderName);
            return OwnerData;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute " + ProviderName + " " + CommandText, ProviderName);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("Comando vacio");
        }

        /// <summary>The contract names no known type here, so the names go as one string.</summary>
        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", providers);
        }
    }

    /// <summary>
    /// Mono ignores the contract's operation-level ServiceKnownType(typeof(object[])): this adds it.
    /// </summary>
    public class KnownArrays : DataContractSerializerOperationBehavior
    {
        public KnownArrays(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            knownTypes.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, knownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            knownTypes.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, knownTypes);
        }
    }

    /// <summary>
    /// Mono's fault reply has no RelatesTo header and drops the reason, so the .NET client would
    /// never match it: this builds the fault with both.
    /// </summary>
    public class Faults : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var reason = MessageFault.CreateFault(new FaultCode("Receiver"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, reason, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmIctelWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKNmIctelWCF");
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            host.Description.Behaviors.Add(new Faults());
            host.Open();
            Console.WriteLine("AppServer listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
