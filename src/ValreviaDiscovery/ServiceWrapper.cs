using System.ServiceModel;


namespace ValreviaDiscovery
{
    /// <summary>
    /// Builds a WCF client channel of T to the application server. host is the server's host
    /// name and port its TCP port; the service listens at net.tcp://{host}:{port}/KRlEmpleWCF.
    /// net.tcp gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/KRlEmpleWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
