namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Crea el canal WCF hacia el servidor de aplicaciones: net.tcp sin seguridad, con la base de
    /// datos como ruta de la dirección, de modo que el servidor sabe sobre qué base trabaja la sesión.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal creado por la fábrica
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="server">Servidor como host:puerto</param>
        /// <param name="database">Base de datos</param>
        public ServiceWrapper(string server, string database)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + "/" + database));
            Channel = factory.CreateChannel();
        }
    }
}
