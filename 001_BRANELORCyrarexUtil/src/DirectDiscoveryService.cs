/*
 * Hosts a WCF discovery endpoint for each expected service on local HTTP addresses and turns
 * incoming register and unregister calls into ServiceOnline and ServiceOffline events. The
 * constructor builds one base address per expected service. Start opens at most one ServiceHost
 * per base address, trying numbered suffixes until one is free. Every host wraps this same
 * instance, so the events and the two address collections are shared by all hosts. A host that
 * faults is torn down and reopened on its old address, and Stop closes every tracked host and
 * clears the collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Single mode is required by the ServiceHost(object) constructor used in StartServiceHost,
    /// where every host serves this one object; IncludeExceptionDetailInFaults sends server
    /// exception details back to callers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    internal class DirectDiscoveryService : DiscoveryService, IDirectDiscoveryService
    {
        /// <summary>
        /// Formatted with the version and a service type name to give one base address per expected
        /// service; StartDirectDiscovery then appends "/0", "/1" or "/2".
        /// </summary>
        internal const string ALT_DISCOVERY_ADDRESS_BASE = @"http://localhost:8000/BRANELOR/Cyrarex/{0}/Discovery/{1}";
        private const int MAX_SERVICE_HOST_FAULTS = 10;
        /// <summary>
        /// Number of numbered suffixes tried per base address, so the suffixes are 0, 1 and 2.
        /// </summary>
        internal const int MAX_INSTANCES = 3;

        private IDebugReporter _reporter;
        private string _version;

        /// <summary>
        /// One address per expected service, compared case-insensitively, so type names that differ
        /// only in case collapse into one entry and get one host.
        /// </summary>
        private HashSet<string> _baseAddresses;
        /// <summary>
        /// Full addresses of hosts that opened successfully; an incoming call raises an event only
        /// when the endpoint it arrived on is listed here.
        /// </summary>
        private HashSet<string> _serviceAddresses;

        /// <summary>
        /// Maps each open host to its address, so a faulted host can be reopened at the same
        /// address and Stop can reach every host.
        /// </summary>
        private Dictionary<ServiceHost, string> _serviceAddressByHost;

        /// <summary>
        /// Only computes addresses; no host listens until Start is called.
        /// </summary>
        internal DirectDiscoveryService(IDebugReporter reporter, string version, IEnumerable<ServiceDescriptor> expectedServices) : base()
        {
            _version = version;
            _reporter = reporter;
            _baseAddresses = new HashSet<string>(expectedServices.Select(
                sd => string.Format(ALT_DISCOVERY_ADDRESS_BASE, _version, sd.ServiceTypeName)), StringComparer.OrdinalIgnoreCase);
            _serviceAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _serviceAddressByHost = new Dictionary<ServiceHost, string>();
        }

        #region eventss

        internal event EventHandler<ServiceDiscoveryEventArgs> ServiceOnline;
        internal event EventHandler<ServiceDiscoveryEventArgs> ServiceOffline;

        #endregion

        #region API

        internal void Start()
        {
            _reporter.DebugReport("DirectDiscoveryService::Start");
            foreach (string baseAddress in _baseAddresses)
            {
                StartDirectDiscovery(baseAddress);
            }
        }

        internal void Stop()
        {
            _reporter.DebugReport("DirectDiscoveryService::Stop");
            // Hosts are closed or aborted from a copy of the keys, then both collections are
            // emptied so a later Start rebuilds them from nothing.
            List<ServiceHost> LocalServicesHosts = _serviceAddressByHost.Keys.ToList();
            foreach (var serviceHost in LocalServicesHosts)
            {
                ResetServiceHost(serviceHost);
            }
            _serviceAddressByHost.Clear();
            _serviceAddresses.Clear();
        }

        public bool RegisterAddress(string address)
        {
            return RegisterAddressAndScope(address, null);
        }

        public bool RegisterAddressAndScope(string address, string scope)
        {
            try
            {
                // The service name and the membership check come from the endpoint the request
                // arrived on, not from the address argument, which is only logged and forwarded in
                // the event args. Outside a WCF call OperationContext.Current is null, the access
                // throws, and the catch returns false.
                var addressToRegister = OperationContext.Current.Channel.LocalAddress.Uri;
                var serviceNameFromAddressToRegister = GetServiceNameFromURI(addressToRegister);
                _reporter.DebugReport("DirectDiscoveryService::RegisterAddressAndScope requested for address: {0} of service: {1} from full uri: {2}", 
                    address, serviceNameFromAddressToRegister, addressToRegister);
                // With no handler, or an endpoint this instance did not open, the call still
                // succeeds and returns true without raising anything.
                if (ServiceOnline != null && _serviceAddresses.Contains(addressToRegister.AbsoluteUri))
                {
                    ServiceOnline(this, new ServiceDiscoveryEventArgs(serviceNameFromAddressToRegister, address, scope));
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception here, including one thrown by a ServiceOnline handler, is logged
                // and reported to the caller as false.
                _reporter.DebugReport("DirectDiscoveryService::RegisterAddressAndScope of address: {0} failed with exception type: {1} and message: {2}", 
                    address, e.GetType().Name, e.Message);
            }
            return false;
        }

        public bool UnregisterAddress(string address)
        {
            return UnregisterAddressAndScope(address, null);
        }

        public bool UnregisterAddressAndScope(string address, string scope)
        {
            try
            {
                var addressToUnregister = OperationContext.Current.Channel.LocalAddress.Uri;
                var serviceNameFromAddressToUnregister = GetServiceNameFromURI(addressToUnregister);
                _reporter.DebugReport("DirectDiscoveryService::ExecuteUnregister requested for address: {0} of service: {1} from full uri: {2}", 
                    address, serviceNameFromAddressToUnregister, addressToUnregister);
                // Mirrors the register path: the event needs both a handler and a listed endpoint,
                // and a missing one still returns true.
                if (ServiceOffline != null && _serviceAddresses.Contains(addressToUnregister.AbsoluteUri))
                {
                    ServiceOffline(this, new ServiceDiscoveryEventArgs(serviceNameFromAddressToUnregister, address, scope));
                }
                return true;
            }
            catch (Exception e)
            {
                _reporter.DebugReport("DirectDiscoveryService::ExecuteUnregister of address: {0} failed with exception type: {1} and message: {2}", 
                    address, e.GetType().Name, e.Message);
            }

            return false;
        }

        #endregion

        #region DiscoveryService

        /// <summary>
        /// Services make themselves known through RegisterAddress, not through Find or Resolve:
        /// those complete at once with no result.
        /// </summary>
        protected override IAsyncResult OnBeginFind(FindRequestContext findRequestContext, AsyncCallback callback, object state)
        {
            return CompletedResult(callback, state);
        }

        protected override void OnEndFind(IAsyncResult result)
        {
        }

        protected override IAsyncResult OnBeginResolve(ResolveCriteria resolveCriteria, AsyncCallback callback, object state)
        {
            return CompletedResult(callback, state);
        }

        protected override EndpointDiscoveryMetadata OnEndResolve(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Builds an already finished Task, which serves as the IAsyncResult; the state passed in
        /// becomes its AsyncState, and the callback runs synchronously before the method returns.
        /// </summary>
        private static IAsyncResult CompletedResult(AsyncCallback callback, object state)
        {
            var completion = new TaskCompletionSource<EndpointDiscoveryMetadata>(state);
            completion.SetResult(null);
            if (callback != null)
            {
                callback(completion.Task);
            }
            return completion.Task;
        }

        #endregion

        #region ServiceHost Event Handlers

        /// <summary>
        /// Faulted is hooked only once the host has opened, so a failure during Open surfaces as an
        /// exception in StartServiceHost rather than through OnServiceHostFaulted.
        /// </summary>
        private void OnServiceHostOpened(object sender, EventArgs e)
        {
            var serviceHost = sender as ServiceHost;
            if (serviceHost != null)
            {
                serviceHost.Faulted += OnServiceHostFaulted;
            }
        }

        /// <summary>
        /// Recovers one faulted host: it is aborted and unhooked, removed from both collections,
        /// and a new host is opened on the same address.
        /// </summary>
        private void OnServiceHostFaulted(object sender, EventArgs args)
        {
            var serviceHost = sender as ServiceHost;
            if (serviceHost != null)
            {
                ResetServiceHost(sender as ServiceHost);
                if (_serviceAddressByHost.ContainsKey(serviceHost))
                {
                    string serviceAddress = _serviceAddressByHost[serviceHost];
                    _serviceAddressByHost.Remove(serviceHost);
                    _serviceAddresses.Remove(serviceAddress);
                    _reporter.DebugReport("DirectDiscoveryService::OnServiceHostFaulted of address: {0}", serviceAddress);

                    try
                    {
                        // False here means another listener took the address in the meantime; the
                        // address then stays out of _serviceAddresses.
                        if (StartServiceHost(serviceAddress))
                        {
                            _reporter.DebugReport("DirectDiscoveryService::OnServiceHostFaulted reopened serviceHost on address: {0}", serviceAddress);
                        }
                        else
                        {
                            _reporter.DebugReport("DirectDiscoveryService::OnServiceHostFaulted could NOT reopen serviceHost on address: {0}", serviceAddress);
                        }
                    }
                    catch (Exception fe)
                    {
                        _reporter.DebugReport("DirectDiscoveryService::OnServiceHostFaulted could NOT reopen serviceHost on address: {0} due to exception type: {1} and message: {2}", 
                            serviceAddress, fe.GetType().Name, fe.Message);
                    }
                }
            }
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Tries base/0, base/1 and base/2 in order and keeps the first host that opens. For
        /// example, if another process already holds base/0, then base/1 is opened. An address
        /// already in use moves on to the next suffix, while any other exception stops the search
        /// for this base address.
        /// </summary>
        private void StartDirectDiscovery(string baseAddress)
        {
            int cnt = 0;
            while (cnt < MAX_INSTANCES)
            {
                string address = string.Format("{0}/{1}", baseAddress, cnt);

                try
                {
                    if (StartServiceHost(address))
                    {
                        _reporter.DebugReport("DirectDiscoveryService::StartDirectDiscovery created opened serviceHost with address={0}", address);
                        return;
                    }

                    ++cnt;
                }
                catch(Exception e)
                {
                    _reporter.DebugReport("DirectDiscoveryService::StartDirectDiscovery with address={0} encountered exception type: {1} and message: {2}", address, e.GetType().Name, e.Message);
                    return;
                }
            }

            _reporter.DebugReport("DirectDiscoveryService::StartDirectDiscovery could NOT resolve an available base address from address={0}", 
                baseAddress);
        }

        /// <summary>
        /// Returns true only after Open succeeds, false when the address is in use, and rethrows
        /// any other exception. In every failing case the partly built host is released first.
        /// </summary>
        private bool StartServiceHost(string address)
        {
            ServiceHost newServiceHost = null;

            try
            {
                newServiceHost = new ServiceHost(this);

                // Each host exposes only IDirectDiscoveryService, over WSHttpBinding with message
                // security.
                newServiceHost.AddServiceEndpoint(typeof(IDirectDiscoveryService),
                    new WSHttpBinding(SecurityMode.Message), address);

                // Subscribed before Open because Opened fires during the Open call; that handler
                // is what attaches the Faulted recovery.
                newServiceHost.Opened += OnServiceHostOpened;
                newServiceHost.Open();

                // Recorded only after Open returns, so hosts that failed to open are never
                // tracked.
                _serviceAddressByHost[newServiceHost] = address;
                _serviceAddresses.Add(address);

                return true;
            }
            catch (AddressAlreadyInUseException)
            {
                // newServiceHost is still null if the constructor itself threw; ResetServiceHost
                // ignores null.
                ResetServiceHost(newServiceHost);

                return false;
            }
            catch (Exception err)
            {
                ResetServiceHost(newServiceHost);

                throw err;
            }
        }

        /// <summary>
        /// Only closes the host and detaches handlers; callers remove it from the tracking
        /// collections themselves.
        /// </summary>
        private void ResetServiceHost(ServiceHost serviceHost)
        {
            if(serviceHost != null)
            {
                // Close is called only while the host is Opening or Opened; a Faulted host is
                // aborted. A host in any other state just has its handlers detached.
                if(serviceHost.State == CommunicationState.Opened || serviceHost.State == CommunicationState.Opening)
                {
                    serviceHost.Close();
                }
                else if(serviceHost.State == CommunicationState.Faulted)
                {
                    serviceHost.Abort();
                }
                serviceHost.Opened -= OnServiceHostOpened;
                serviceHost.Faulted -= OnServiceHostFaulted;
            }
        }

        /// <summary>
        /// Returns the second-to-last path segment with slashes trimmed. For a path ending
        /// ".../Discovery/Foo/1" the segments end "Foo/" and "1", giving "Foo". A URI with fewer
        /// than two segments yields an empty string.
        /// </summary>
        private string GetServiceNameFromURI(Uri uri)
        {
            if (uri.Segments.Length > 1)
                return uri.Segments[uri.Segments.Length - 2].Trim(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            return String.Empty;
        }
        #endregion
    }
}
