using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the client channel of the contract T for the service serviceName on the server
    /// serverAddress (host:port). The channel is a net.tcp one, whose transport session the
    /// contract needs.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string serverAddress, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + serverAddress + "/" + serviceName));
            Channel = factory.CreateChannel();
        }
    }
}
