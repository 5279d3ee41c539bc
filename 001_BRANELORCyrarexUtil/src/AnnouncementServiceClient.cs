using System.ServiceModel;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Client of the DirectDiscoveryService host that listens for one service in one instance
    /// slot, over the binding that host uses.
    /// </summary>
    internal class AnnouncementServiceClient : ClientBase<IDirectDiscoveryService>
    {
        internal AnnouncementServiceClient(string version, string service, int bindingIndex)
            : base(new WSHttpBinding(SecurityMode.Message), new EndpointAddress(string.Format("{0}/{1}",
                   string.Format(DirectDiscoveryService.ALT_DISCOVERY_ADDRESS_BASE, version, service), bindingIndex)))
        {
        }

        internal bool Announce(string address)
        {
            return Channel.RegisterAddress(address);
        }

        internal bool Announce2(string address, string scope)
        {
            return Channel.RegisterAddressAndScope(address, scope);
        }

        internal bool Withdraw(string address)
        {
            return Channel.UnregisterAddress(address);
        }

        internal bool Withdraw2(string address, string scope)
        {
            return Channel.UnregisterAddressAndScope(address, scope);
        }
    }
}
