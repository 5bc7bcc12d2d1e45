using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF hacia un servicio del servidor de aplicaciones ("servidor:puerto"), con la seguridad
    // de transporte de Windows (cifra y firma) en .NET Framework; el net.tcp de Mono no la implementa y envía en claro.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = fabrica.CreateChannel();
        }
    }
}
