using System.ServiceModel;


namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds a WCF client channel of T to the application server. valueA is the server's host
    /// name and valueB its TCP port; the service listens at net.tcp://{valueA}:{valueB}/KRlEmpleWCF.
    /// net.tcp gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KRlEmpleWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
