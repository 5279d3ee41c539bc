/*
 * Pairs a service contract type with a factory that builds a communication client for an endpoint
 * address. Both CreateClient overloads call the same factory; the string overload first wraps its
 * address in an EndpointAddress.
 */
using System.ServiceModel;

namespace BRANELOR.Cyrarex.Util
{
    public class ServiceDescriptor
    {
        private System.Func<EndpointAddress, ICommunicationObject> m_clientFactory;

        public ServiceDescriptor(System.Type serviceType, System.Func<EndpointAddress, ICommunicationObject> clientFactory)
        {
            m_clientFactory = clientFactory;
            ServiceType = serviceType;
            // serviceType must not be null, because its Name is read here.
            ServiceTypeName = ServiceType.Name;
        }

        public System.Type ServiceType { get; private set; }
        public string ServiceTypeName { get; private set; }

        public ICommunicationObject CreateClient(EndpointAddress serviceAddress)
        {
            return m_clientFactory.Invoke(serviceAddress);
        }

        /// <summary>
        /// The string must be a valid absolute URI for the EndpointAddress constructor.
        /// </summary>
        public ICommunicationObject CreateClient(string serviceAddress)
        {
            return m_clientFactory.Invoke(new EndpointAddress(serviceAddress));
        }
    }
}
