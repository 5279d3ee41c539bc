using System.ServiceModel;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// The endpoint contract of DirectDiscoveryService. A service calls it, through
    /// AnnouncementServiceClient, to say that it has gone online or offline.
    /// </summary>
    [ServiceContract]
    public interface IDirectDiscoveryService
    {
        [OperationContract]
        bool RegisterAddress(string address);

        [OperationContract]
        bool RegisterAddressAndScope(string address, string scope);

        [OperationContract]
        bool UnregisterAddress(string address);

        [OperationContract]
        bool UnregisterAddressAndScope(string address, string scope);
    }
}
