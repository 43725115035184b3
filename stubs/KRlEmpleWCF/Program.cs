// Stand-in for the application server that KRlEmple calls: hosts KRlEmpleServicio over net.tcp
// at net.tcp://localhost:PORT/KRlEmpleWCF. Run with Mono: mono KRlEmpleWCF.exe PORT
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

using KRlEmpleBD.ServiceReference;

namespace KRlEmpleWCF
{
    class Program
    {
        static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + args[0] + "/KRlEmpleWCF";
            ServiceHost host = new ServiceHost(typeof(KRlEmpleServicio));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKRlEmpleWCF),
                new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new Serializador(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new ManejadorErrores());
            }
            Console.WriteLine("KRlEmpleWCF escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations; this serializer takes the
    /// operation's known types itself, so an object[] returned as object is accepted.
    /// </summary>
    class Serializador : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operacion;

        public Serializador(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
        }
    }

    /// <summary>
    /// Mono's own fault never reaches the .NET client; this one, tied to the request's MessageId,
    /// arrives there as a FaultException with the exception's message.
    /// </summary>
    class ManejadorErrores : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault contenido = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, contenido, null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
