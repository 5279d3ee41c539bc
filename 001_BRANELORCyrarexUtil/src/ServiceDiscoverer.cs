/*
 * Tracks which WCF services matching a set of descriptors can be reached, and raises
 * ServiceDiscovered or ServiceOffline on queued work items. Endpoints are found three ways: UDP
 * announcements received by a hosted AnnouncementService, one-off UDP multicast Find probes, and a
 * DirectDiscoveryService. Every source funnels into ReportOnlineService or ReportOfflineService,
 * which filter by host, version and contract name and keep a dictionary of endpoints keyed by
 * absolute URI under a reader/writer lock. A three-minute timer opens a channel to each recorded
 * endpoint and, after repeated failures, drops it and reports it withdrawn. The static
 * RegisterService and UnregisterService announce or withdraw an address on every binding index
 * without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Xml;
using Wintellect.Threading.ResourceLocks;

using IO = System.IO;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Passes itself to DirectDiscoveryService as this, so that object can call back into the same
    /// DebugReport used here.
    /// </summary>
    public class ServiceDiscoverer : IDebugReporter
    {
        /// <summary>
        /// Optional extra sink; DebugReport writes to it before the shared log file. It is null
        /// during chained construction, so anything reported while the object is being built goes
        /// only to the file.
        /// </summary>
        private IDebugReporter _customReporter;
        /// <summary>
        /// Keyed by ServiceTypeName with the default ordinal, case-sensitive comparer. AmInterested
        /// and the problem watcher both match contract local names against these keys.
        /// </summary>
        private Dictionary<string, ServiceDescriptor> _serviceDescriptors;
        private DirectDiscoveryService _directDiscoveryService;
        private AnnouncementService _announcementService;
        private ServiceHost _announcementHost;
        /// <summary>
        /// Counts announcement host faults since the last successful open. State_Opened resets it
        /// and State_Faulted stops restarting once it reaches 10.
        /// </summary>
        private int _restartCount;
        private bool _localOnly;
        private bool _allowOtherVersions;
        /// <summary>
        /// Guards both _downServices and _problemServices; every read or write of either dictionary
        /// in this class happens inside it.
        /// </summary>
        private ReaderWriterResourceLock _downServicesLocker;
        /// <summary>
        /// Endpoints currently reported online, keyed by absolute URI ignoring case. The first
        /// metadata seen for a URI is kept, and the problem watcher probes every entry.
        /// </summary>
        private Dictionary<string, EndpointDiscoveryMetadata> _downServices;
        /// <summary>
        /// Number of consecutive failed direct-connect checks per URI, same key and comparer as
        /// _downServices. An entry exists only while a probe keeps failing.
        /// </summary>
        private Dictionary<string, int> _problemServices;
        /// <summary>
        /// Keeps two timer callbacks from probing at once; the callback only tries it with a zero
        /// timeout.
        /// </summary>
        private Mutex _problemServicesChecker;
        private SafeTimer _problemServicesWatcher;
        private string _sessionId;

        /// <summary>
        /// Log file name and cross-process named mutex are shared by every instance in the process.
        /// If the static constructor throws, both stay null.
        /// </summary>
        private static string _reportLogFile;
        private static Mutex _logAccessMutex;
        static ServiceDiscoverer()
        {
            try
            {
                _reportLogFile = DebugReporting.GenerateLogName("ServiceDiscoverer",null,null);
                // A named mutex lets separate processes opening the same name serialise their
                // appends to the log.
                _logAccessMutex = new Mutex(false, "8C1FD428-853C-4dec-8C73-E2F51E28DC67");
            }
            catch {}            
        }
        
        private string _versionOverride;

        /// <summary>
        /// Chains to the version-taking constructor with a null version, which then falls back to
        /// ServiceDiscovery.DefaultVersion. The reporter is assigned only after that constructor
        /// has finished.
        /// </summary>
        public ServiceDiscoverer(bool localOnly, bool allowOtherVersions, IDebugReporter reporter, params ServiceDescriptor[] serviceDescriptors)
            : this(null, localOnly, allowOtherVersions, serviceDescriptors)
        {
            _customReporter =  reporter;
        }
        public ServiceDiscoverer(bool localOnly, bool allowOtherVersions, params ServiceDescriptor[] serviceDescriptors)
            : this(null, localOnly, allowOtherVersions, serviceDescriptors)
        {
        }
        public ServiceDiscoverer(string versionOverride, bool localOnly, bool allowOtherVersions, params ServiceDescriptor[] serviceDescriptors)
        {
            _customReporter = null;

            try
            {
                // Builds the session id from the declaring type of the calling frame and the
                // current tick count; if the stack walk fails, the id is left null.
                _sessionId = string.Format("{0}@{1}", new StackFrame(1).GetMethod().DeclaringType.Name, DateTime.Now.Ticks);
            }
            catch { }
           
            // The segment that IsValid compares URI path segments against when other versions are
            // not allowed.
            _versionOverride = versionOverride ?? ServiceDiscovery.DefaultVersion;

            PrepareLogFile();

            _restartCount = 0;
            _localOnly = localOnly;
            _allowOtherVersions = allowOtherVersions;
            
            _downServices = new Dictionary<string, EndpointDiscoveryMetadata>(StringComparer.OrdinalIgnoreCase);
            _problemServices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // The callback probes each recorded endpoint directly, so a service that is up but was
            // missed by multicast discovery is confirmed. A service that keeps failing is
            // withdrawn. The timer is built and started before the mutex and lock it uses are
            // assigned further down.
            _problemServicesWatcher = new SafeTimer((d) =>
                {
                    try
                    {
                        //lok performing checks will attempt direct connects to down services in the hope they have gone up
                        //lok and have not been detected by multicast discovery protocol.  if a service is detected as being 
                        //lok up then we log it and remove it from the watch list maintained by this class.

                        if (!_problemServicesChecker.WaitOne(0)) return; //lok don't bother ... we are already checking oureselves

                        try
                        {
                            Dictionary<string, EndpointDiscoveryMetadata> working;
                            using (_downServicesLocker.WaitToRead())
                            {
                                // Returning here still runs the outer finally, so the mutex taken
                                // above is released.
                                if (_downServices.Count == 0) return;
                                // Copies the dictionary under the read lock so the slow channel
                                // opens below run without holding it. Online and offline reports
                                // can therefore change _downServices meanwhile.
                                working = _downServices.ToDictionary(d2 => d2.Key, d2 => d2.Value);
                            }

                            foreach (var badMetadata in working)
                            {
                                // Only the first contract name is used for the lookup. An endpoint
                                // whose first contract is not one of the descriptors is skipped,
                                // even if a later contract matches.
                                if (_serviceDescriptors.ContainsKey(badMetadata.Value.ContractTypeNames[0].Name))
                                {
                                    //lok this is an interesting service we are maintaining ...  perform direct connect check to see if it is up
                                    //lok if service is up sucessfully then clear it from the problem service watchlist
                                    var sd = _serviceDescriptors[badMetadata.Value.ContractTypeNames[0].Name];

                                    ICommunicationObject channel = null;
                                    try
                                    {
                                        channel = sd.CreateClient(badMetadata.Value.Address);
                                        // A successful Open counts as proof the service is up. The
                                        // endpoint stays in _downServices; only its failure count
                                        // is cleared.
                                        channel.Open();

                                        using (_downServicesLocker.WaitToWrite())
                                        {
                                            if (_problemServices.Remove(badMetadata.Key))
                                            {
                                                DebugReport("#ProblemServices - reported service {0} is operational - removing it from problem watchlist",
                                                            badMetadata.Key);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        using(_downServicesLocker.WaitToWrite())
                                        {
                                            if (_problemServices.ContainsKey(badMetadata.Key))
                                            {
                                                // The count is 1 after the first failure, 2 after
                                                // the second and 3 after the third. The fourth
                                                // failure in a row finds 3 and withdraws the
                                                // endpoint, about twelve minutes at one check per
                                                // three minutes.
                                                if (_problemServices[badMetadata.Key] == 3)
                                                {
                                                    DebugReport("#ProblemServices - report service {0} is not operatoinal - removing it now.",
                                                                badMetadata.Key);

                                                    _downServices.Remove(badMetadata.Key);
                                                    _problemServices.Remove(badMetadata.Key);
                                                    // Removing the endpoint here raises ServiceOffline
                                                    // the same way an offline announcement would, but
                                                    // skips the IsValid and AmInterested filters.
                                                    ReportWithdrawnService(badMetadata.Value);
                                                }
                                                else
                                                {
                                                    _problemServices[badMetadata.Key]++;
                                                }
                                            }
                                            else
                                            {
                                                DebugReport("#ProblemServices - reported service {0} is not operatoinal - monitoring service", badMetadata.Key);
                                                _problemServices[badMetadata.Key] = 1;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Close is tried first for a graceful shutdown. Abort is
                                        // the fallback when Close throws, for example on a channel
                                        // that never opened.
                                        if (channel != null && CommunicationState.Closed != channel.State)
                                        {
                                            try
                                            {
                                                channel.Close();
                                            }
                                            catch
                                            {
                                                channel.Abort();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugReport("ProblemServices - problem channels - error encountered - {0} -> {1}",
                                        ex.GetType().Name, ex.Message);
                        }
                        finally
                        {
                            // ReleaseMutex throws when the calling thread does not own the mutex,
                            // and that is ignored here.
                            try { _problemServicesChecker.ReleaseMutex(); } catch { /*lok if we released without owning then who cares*/}
                        }
                    }
                    catch { }
                }, null, 3*60*1000); //lok wake up every 3 minutes to see if misbehaving services are ok yet
            // This starts the watcher even on a client machine; Start stops it again and restarts
            // it only when ShouldStartProblemWatcher allows.
            _problemServicesWatcher.Start(false);

            _problemServicesChecker = new Mutex();
            _downServicesLocker = new ReaderWriterResourceLock();

            // ToDictionary throws on duplicate ServiceTypeName values. An empty descriptor list
            // gives an empty map, so AmInterested rejects every endpoint.
            _serviceDescriptors = serviceDescriptors.ToDictionary(d => d.ServiceTypeName);

            _directDiscoveryService = new DirectDiscoveryService(this, _versionOverride, serviceDescriptors);
        }

        /// <summary>
        /// True while the announcement host is open or opening; Start uses this to treat a second
        /// call as a no-op.
        /// </summary>
        private bool ShouldStop()
        {
            return null != _announcementHost &&
                    (_announcementHost.State == CommunicationState.Opened ||
                    _announcementHost.State == CommunicationState.Opening);
        }
        /// <summary>
        /// On a client machine nothing is hosted to hear announcements, and there is no multicast
        /// probe or problem watcher. Only direct discovery, gated by ShouldMonitorOffline, always
        /// runs.
        /// </summary>
        private bool ShouldBroadcast()
        {
            return !IsClientMachine();
        }
        private bool ShouldMonitorOnline()
        {
            return !IsClientMachine();
        }
        private bool ShouldMonitorOffline()
        {
            return true;
        }
        private bool ShouldStartProblemWatcher()
        {
            return !IsClientMachine();
        }

        public event EventHandler<ServiceDiscoveryEventArgs> ServiceDiscovered;
        public event EventHandler<ServiceDiscoveryEventArgs> ServiceOffline;

        private void DirectDiscovery_ServiceOnline(object sender, ServiceDiscoveryEventArgs e)
        {
            ReportOnlineService(e.EndpointMetadata);
        }
        private void DirectDiscovery_ServiceOffline(object sender, ServiceDiscoveryEventArgs e)
        {
            ReportOfflineService(e.EndpointMetadata);
        }

        /// <summary>
        /// A successful open resets the fault counter, so only consecutive faults count toward the
        /// restart limit.
        /// </summary>
        private void State_Opened(object sender, EventArgs e)
        {
            DebugReport("Announcements - announcement service is online");
            _restartCount = 0;
        }
        private void State_Faulted(object sender, EventArgs e)
        {
            // Restarts happen for counts 1 through 9. The tenth consecutive fault without a
            // successful open leaves the host down until Start is called again.
            _restartCount++;

            DebugReport("Announcements - announcement service is faulted - restart count = {0}", _restartCount);
        
            // FaultAnnouncementHost nulls both _announcementHost and _announcementService.
            // StartAnnouncementHost returns early while either is set, so this call has to come
            // first.
            FaultAnnouncementHost();

            if (_restartCount < 10)
            {
                StartAnnouncementHost();
            }
        }
        private void State_Closed(object sender, EventArgs e)
        {
            DebugReport("Announcements - announcements service signaled that its service host is shutting down");
            // Only unhooks handlers; _announcementHost is left set, so ShouldStop sees its Closed
            // state and a later Start can rebuild it.
            RemoveAnnouncementHostEvents();
        }

        private void DiscoveryClient_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            // Raised once per endpoint found by a multicast probe while its Find is still running.
            ReportOnlineService(e.EndpointDiscoveryMetadata);
        }
        private void DiscoveryClient_FindCompleted(object sender, FindCompletedEventArgs e)
        {
            // Each probe's client is closed here once its Find finishes, after its handlers are
            // removed so no late progress callback reaches ReportOnlineService.
            var client = sender as DiscoveryClient;
            if (null != client)
            {
                try
                {
                    client.FindProgressChanged -= DiscoveryClient_FindProgressChanged;
                    client.FindCompleted -= DiscoveryClient_FindCompleted;
                    client.Close();
                }
                catch (Exception ex)
                {
                    DebugReport("Discovery - error encountered on discovery post processing - {0} -> {1}",
                                ex.GetType().Name, ex.Message);
                }
            }
        }

        private void AnnouncementService_OnlineAnnouncementReceived(object sender, AnnouncementEventArgs e)
        {
            ReportOnlineService(e.EndpointDiscoveryMetadata);
        }
        private void AnnouncementService_OfflineAnnouncementReceived(object sender, AnnouncementEventArgs e)
        {
            ReportOfflineService(e.EndpointDiscoveryMetadata);
        }

        public void Start()
        {            
            // The whole restart runs on a queued work item, so Start returns at once and startup
            // errors only reach DebugReport. Everything is stopped before being started, so
            // handlers on DirectDiscoveryService are never attached twice.
            ThreadingUtil.QueueWorkItem(() =>
            {
                if (ShouldStop()) { return; }

                StopAnnouncementHost();
                StopProblemWatcher();
                StopDirectDiscovery();
                
                StartAnnouncementHost();

                StartDirectDiscovery();

                StartDiscoveryClient();

                StartProblemWatcher();

                return;
            });
        }
        public void Stop()
        {
            try
            {
                // Stops the timer first so no new check starts while the rest is torn down. A
                // check already running can still finish.
                _problemServicesWatcher.Stop();
            }
            catch(Exception problemEx)
            {
                DebugReport("StopProblemWatcher - error encountered on problem watcher shutdown - {0} -> {1}",
                            problemEx.GetType().Name, problemEx.Message);
            }
            StopAnnouncementHost();
            StopDirectDiscovery();
            try
            {
                // Waits up to 500 ms for a running check to finish, then releases the mutex either
                // way. Any exception, including releasing a mutex this thread does not own, is
                // swallowed.
                if (!_problemServicesChecker.WaitOne(500))
                {
                    DebugReport("problem services checker stuck waiting to acquire problem services checker ... doing nothing");
                    _problemServicesChecker.ReleaseMutex(); //lok in case problem services checker thinks it owns the mutex when it is not
                }
                else
                {
                    _problemServicesChecker.ReleaseMutex();
                }
            }
            catch { }
            try
            {
                // Clears both dictionaries under the write lock. After a later Start, endpoints
                // have to be rediscovered before they are probed again.
                using (_downServicesLocker.WaitToWrite())
                {
                    _downServices.Clear();
                    _problemServices.Clear();
                }
            }
            catch(Exception ex)
            {
                DebugReport("StopDownServices - error encountered cleaning down services - {0} -> {1}",
                            ex.GetType().Name, ex.Message);
            }
        }

        public static void RegisterService(string service, string version, string address, IDebugReporter reporter = null)
        {
            RegisterService(service, version, address, null, reporter);
        }
        /// <summary>
        /// Announces the address on each binding index from 0 to MAX_INSTANCES minus 1 with a fresh
        /// client. A failure on one index does not stop the loop. Busy-server and
        /// endpoint-not-found errors are silent; other errors go to reporter if one is given. A
        /// null scope selects Announce, otherwise Announce2.
        /// </summary>
        public static void RegisterService(string service, string version, string address, string scope, IDebugReporter reporter = null)
        {
            var bindingIndex = 0;
            while(bindingIndex < DirectDiscoveryService.MAX_INSTANCES)
            {
                AnnouncementServiceClient rs = null;
                try
                {
                    rs = new AnnouncementServiceClient(version, service, bindingIndex);
                    if (null == scope)
                    {
                        rs.Announce(address);
                    }
                    else
                    {
                        rs.Announce2(address, scope);
                    }
                    // If Announce throws, Close is not reached; the finally aborts the client.
                    rs.Close();
                }
                catch(ServerTooBusyException)
                {
                    //lok service will be reported offline within 20 seconds
                }
                catch (EndpointNotFoundException)
                {
                    //lok service could not be registered
                }
                catch(Exception ex)
                {
                    if (null != reporter) reporter.DebugReport("Service registration - error encountered registering service - {0} : {1} : {2} : {3} : {4} -> {5}",
                                service, version, address, bindingIndex, ex.GetType().Name, ex.Message);
                }
                finally
                {
                    // Abort also runs after a successful Close.
                    try { if (null != rs) rs.Abort(); } catch { /* a client that could not make its channel throws here too */ }
                    ++bindingIndex;
                }
            }
        }
        public static void UnregisterService(string service, string version, string address, IDebugReporter reporter = null)
        {
            UnregisterService(service, version, address, null, reporter);
        }
        /// <summary>
        /// Mirrors RegisterService with Withdraw and Withdraw2, and has the same per-index loop and
        /// error handling.
        /// </summary>
        public static void UnregisterService(string service, string version, string address, string scope, IDebugReporter reporter = null)
        {
            var bindingIndex = 0;
            while (bindingIndex < DirectDiscoveryService.MAX_INSTANCES)
            {
                AnnouncementServiceClient rs = null;
                try
                {
                    rs = new AnnouncementServiceClient(version, service, bindingIndex);
                    if (null == scope)
                    {
                        rs.Withdraw(address);
                    }
                    else
                    {
                        rs.Withdraw2(address, scope);
                    }
                    rs.Close();
                }
                catch (ServerTooBusyException)
                {
                    //lok service will be reported offline within 20 seconds
                }
                catch (EndpointNotFoundException)
                {
                    //lok service could not be unregistered
                }
                catch (Exception ex)
                {
                    if(null != reporter) reporter.DebugReport("Service unregister - error encountered registering service - {0} : {1} : {2} : {3} : {4} -> {5}",
                                service, version, address, bindingIndex, ex.GetType().Name, ex.Message);
                }
                finally
                {
                    try { if (null != rs) rs.Abort(); } catch { /* a client that could not make its channel throws here too */ }
                    ++bindingIndex;
                }
            }
        }

        private void StartAnnouncementHost()
        {
            if (!ShouldBroadcast()) { return; }

            // Guards against a second host while one is still set. FaultAnnouncementHost and
            // StopAnnouncementHost clear these fields to allow a restart.
            if (null != _announcementService || null != _announcementHost) { return; }

            DebugReport("Announcement - starting announcement service");
            try
            {
                _announcementService = new AnnouncementService();
                // The handlers are attached before Open so announcements that arrive as soon as
                // the host opens are not missed.
                _announcementService.OnlineAnnouncementReceived += AnnouncementService_OnlineAnnouncementReceived;
                _announcementService.OfflineAnnouncementReceived += AnnouncementService_OfflineAnnouncementReceived;

                _announcementHost = new ServiceHost(_announcementService);
                _announcementHost.AddServiceEndpoint(new UdpAnnouncementEndpoint());
                _announcementHost.Opened += State_Opened;
                _announcementHost.Faulted += State_Faulted;
                _announcementHost.Closed += State_Closed;
                // If Open throws, the catch only logs and the fields stay set.
                // StartAnnouncementHost then returns early until StopAnnouncementHost or
                // FaultAnnouncementHost clears them.
                _announcementHost.Open();
            }
            catch (Exception ex)
            {
                DebugReport("Announcements - error encountered starting announcement host - {0} -> {1}",
                            ex.GetType().Name, ex.Message);
            }
        }
        private void StopAnnouncementHost()
        {
            // Handlers are removed first, so a Faulted or Closed event raised by this shutdown
            // does not run State_Faulted and restart the host.
            RemoveAnnouncementHostEvents();

            if (null != _announcementHost)
            {
                DebugReport("Announcements - stopping announcement host");

                try
                {
                    // Close is skipped for a host that is already closed or faulted; such a host
                    // is only nulled here.
                    if (_announcementHost.State != CommunicationState.Closed &&
                        _announcementHost.State != CommunicationState.Faulted)
                    {
                        _announcementHost.Close();
                    }
                }
                catch (Exception ex)
                {
                    DebugReport("Announcements - error encountered stopping announcement host - {0} -> {1}",
                                ex.GetType().Name, ex.Message);
                    // A failed Close falls back to Abort through FaultAnnouncementHost.
                    FaultAnnouncementHost();
                }
                finally
                {
                    _announcementHost = null;
                }
            }
        }
        private void FaultAnnouncementHost()
        {
            RemoveAnnouncementHostEvents();

            if (null != _announcementHost)
            {
                DebugReport("Announcements - faulting host");

                try
                {
                    // Abort is skipped only when the host is already closed; failures are ignored
                    // and the field is nulled regardless.
                    if(_announcementHost.State != CommunicationState.Closed)
                    {
                        _announcementHost.Abort();
                    }
                }
                catch{}
                finally
                {
                    _announcementHost = null;
                }
                
            }
        }
        private void RemoveAnnouncementHostEvents()
        {
            if (null != _announcementHost)
            {
                _announcementHost.Opened -= State_Opened;
                _announcementHost.Faulted -= State_Faulted;
                _announcementHost.Closed -= State_Closed;
            }
            if (null != _announcementService)
            {
                _announcementService.OnlineAnnouncementReceived -= AnnouncementService_OnlineAnnouncementReceived;
                _announcementService.OfflineAnnouncementReceived -= AnnouncementService_OfflineAnnouncementReceived;
                // Nulling the service here, together with the host being nulled by the callers, is
                // what lets StartAnnouncementHost build a new pair.
                _announcementService = null;
            }
        }

        private void StartDiscoveryClient()
        {
            if (!ShouldMonitorOnline()) { return; }

            // Starts one probe per descriptor, each with its own client. A probe whose client
            // could not be created is skipped.
            foreach(var sd in _serviceDescriptors.Values)
            {
                var discoveryClient = CreateDiscoveryClient();
                if (null != discoveryClient)
                {
                    try
                {
                        var findCriteria = new FindCriteria(sd.ServiceType);
                        // 60 * 1000 ms gives each multicast Find one minute to collect replies.
                        // Results arrive through FindProgressChanged, and FindCompleted disposes
                        // the client.
                        findCriteria.Duration = TimeSpan.FromMilliseconds(60 * 1000);
                        discoveryClient.FindAsync(findCriteria);
                    }
                    catch (Exception ex)
                    {
                        DebugReport("Discovery - error starting discovery - {0} - {1} -> {2}",
                                    sd.ServiceTypeName, ex.GetType().Name, ex.Message);
                    }
                }
            }
        }
        private DiscoveryClient CreateDiscoveryClient()
        {
            DiscoveryClient client = null;
            try
            {
                client = new DiscoveryClient(new UdpDiscoveryEndpoint());
                client.FindProgressChanged += DiscoveryClient_FindProgressChanged;
                client.FindCompleted += DiscoveryClient_FindCompleted;
            }
            catch (Exception ex)
            {
                DebugReport("Discovery - error creating discovery client - {0} -> {1}",
                            ex.GetType().Name, ex.Message);
            }
            return client;
        }

        private void StartDirectDiscovery()
        {
            if (!ShouldMonitorOffline()) { return; }

            // Handlers are attached before Start so the first events are not lost;
            // StopDirectDiscovery removes them to keep Start from adding duplicates.
            _directDiscoveryService.ServiceOnline += DirectDiscovery_ServiceOnline;
            _directDiscoveryService.ServiceOffline += DirectDiscovery_ServiceOffline;
            _directDiscoveryService.Start();
        }
        private void StopDirectDiscovery()
        {
            _directDiscoveryService.Stop();
            _directDiscoveryService.ServiceOnline -= DirectDiscovery_ServiceOnline;
            _directDiscoveryService.ServiceOffline -= DirectDiscovery_ServiceOffline;
        }

        private void StartProblemWatcher()
        {
            if (!ShouldStartProblemWatcher()) { return;}
            _problemServicesWatcher.Start(false);
        }

        private void StopProblemWatcher()
        {
            _problemServicesWatcher.Stop();
        }

        private bool IsValid(EndpointDiscoveryMetadata endpointMetadata)
        {
            // Compares the local host name with the endpoint's host ignoring case.
            var isLocalHost = StringComparer.OrdinalIgnoreCase.Equals(SystemInfo.GetLocalHostName(), endpointMetadata.Address.Uri.DnsSafeHost);

            var containsVersion = null != endpointMetadata.Address.Uri.Segments.FirstOrDefault(s => s.Trim(new[] { IO::Path.AltDirectorySeparatorChar, IO::Path.DirectorySeparatorChar}) == _versionOverride);

            // Rejects any non-local host when _localOnly is set. Otherwise the endpoint is
            // accepted if other versions are allowed, or else only when its path carries the
            // version.
            if (!_localOnly || isLocalHost)
            {
                if (!_allowOtherVersions)
                {
                    return containsVersion;
                }
                return true;
            }
            return false;
        }
        private bool AmInterested(EndpointDiscoveryMetadata endpointMetadata)
        {
            var servicesIveCalled = _serviceDescriptors.Keys;
            var servicesTheyOffer = endpointMetadata.ContractTypeNames;

            // Matches when any contract local name equals a descriptor key exactly. The null check
            // works because the intersection holds strings, so FirstOrDefault returns null when it
            // is empty.
            var matchesSomething = null != servicesIveCalled.Intersect(servicesTheyOffer.Select(d => d.Name)).FirstOrDefault();
            
            return matchesSomething;
        }
        /// <summary>
        /// Called for multicast replies, announcements and direct-discovery events, and may run on
        /// different threads at once; the lock serialises the dictionary update.
        /// </summary>
        private void ReportOnlineService(EndpointDiscoveryMetadata endpointMetadata)
        {
            if (!IsValid(endpointMetadata)) { return; }
            if (!AmInterested(endpointMetadata)) { return; }

            var offering = endpointMetadata.ContractTypeNames.FirstOrDefault();
            DebugReport("Announced - {0} - {1} - Raise Event {2}", (null == offering ? "default" : offering.Name),
                                            endpointMetadata.Address.Uri.AbsoluteUri,
                                            null == ServiceDiscovered ? "FALSE" : "TRUE");
            
            using (_downServicesLocker.WaitToWrite())
            {
                // An existing entry for the URI is kept as it is, so repeated online reports
                // neither replace its metadata nor reset it.
                if (!_downServices.ContainsKey(endpointMetadata.Address.Uri.AbsoluteUri))
                {
                    _downServices[endpointMetadata.Address.Uri.AbsoluteUri] = endpointMetadata;
                }
            }

            // ServiceDiscovered is raised on every accepted report, even for a URI that was
            // already recorded.
            ReportDiscoveredService(endpointMetadata);
        }
        private void ReportOfflineService(EndpointDiscoveryMetadata endpointMetadata)
        {
            if (!IsValid(endpointMetadata)) { return; }
            if (!AmInterested(endpointMetadata)) { return; }

            var offering = endpointMetadata.ContractTypeNames.FirstOrDefault();
            var address = endpointMetadata.Address;
            DebugReport("WithDrawn - {0} - Raise event {1} - {2}", (null == offering ? "default" : offering.Name),
                        null == ServiceOffline ? "FALSE" : "TRUE",
                        address.Uri.AbsoluteUri);
            using (_downServicesLocker.WaitToWrite())
            {
                // Only _downServices loses the URI here; any failure count for it in
                // _problemServices is left in place.
                _downServices.Remove(endpointMetadata.Address.Uri.AbsoluteUri);
            }
            ReportWithdrawnService(endpointMetadata);
        }
        private void ReportWithdrawnService(EndpointDiscoveryMetadata endpointMetadata)
        {
            // With no subscribers nothing is queued. The check is repeated inside the work item
            // because subscribers can change before it runs.
            if (null == ServiceOffline) { return; }

            ThreadingUtil.QueueWorkItem(() =>
            {
                try
                {
                    if (null != ServiceOffline)
                    {
                        // Handlers get a null sender, and their exceptions are caught and logged
                        // so they do not escape the work item.
                        ServiceOffline(null, new ServiceDiscoveryEventArgs(endpointMetadata));
                    }
                }
                catch (Exception ex)
                {
                    DebugReport("Announcement - error throwing service offline event - {0} -> {1}",
                                ex.GetType().Name, ex.Message);
                }
            });
        }
        /// <summary>
        /// Same pattern as ReportWithdrawnService, raising ServiceDiscovered instead.
        /// </summary>
        private void ReportDiscoveredService(EndpointDiscoveryMetadata endpointMetadata)
        {
            if (null == ServiceDiscovered) { return; }

            ThreadingUtil.QueueWorkItem(() =>
                {
                    try
                    {
                        if (null != ServiceDiscovered)
                        {
                            ServiceDiscovered(null, new ServiceDiscoveryEventArgs(endpointMetadata));
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugReport("Announcement - error throwing service discovered event - {0} -> {1}",
                                    ex.GetType().Name, ex.Message);
                    }
                });
        }

        /// <summary>
        /// Uses registry to determine if this is a client or host machine.
        /// </summary>
        private bool IsClientMachine()
        {
            string machineKey = string.Format(@"{0}MachinePreferences", Constants.BaseKey);
            RegistryKey hklmKey = null;
            RegistryKey machinePrefsKey = null;
            bool bClient = false;

            try
            {
                // Reads through the 32-bit registry view under HKLM, read-only with query rights
                // only.
                hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (null != hklmKey)
                {
                    machinePrefsKey = hklmKey.OpenSubKey(machineKey, RegistryKeyPermissionCheck.ReadSubTree,
                                                                          RegistryRights.QueryValues);
                    if (null != machinePrefsKey)
                    {
                        try
                        {
                            var oClient = machinePrefsKey.GetValue(Constants.ClientIndicator);
                            if(null != oClient)
                            {
                                // The value must unbox as an int equal to 1. A missing key or
                                // value, another type that makes the cast throw, or any other
                                // error leaves the result false, which means a host machine.
                                bClient = (int)oClient == 1;
                            }
                        }
                        catch {}
                    }
                }
            }
            catch{}
            finally
            {
                // Closes both keys whether the lookup succeeded or not.
                if (null != machinePrefsKey) machinePrefsKey.Close();
                if (null != hklmKey) hklmKey.Close();
            }
            return bClient;
        }

        private void PrepareLogFile()
        {
            DebugReporting.PrepareLogFile(_logAccessMutex, _reportLogFile, null);
        }

        public void DebugReport(string message, params object[] values)
        {
            // The custom reporter, when set, gets the message first; the message is always
            // appended to the shared log file under the named mutex.
            if (null != _customReporter) _customReporter.DebugReport(message, values);
            DebugReporting.AppendToReport(_logAccessMutex, _reportLogFile, message, values);
        }
    }
    /// <summary>
    /// Carries one endpoint's metadata to ServiceDiscovered and ServiceOffline handlers, along with
    /// its contract local names.
    /// </summary>
    public class ServiceDiscoveryEventArgs : EventArgs
    {
        private EndpointDiscoveryMetadata _metadata;
        private IEnumerable<string> _serviceNames;

        public ServiceDiscoveryEventArgs(string serviceName, string serviceAddress, string serviceScope = null)
        {
            var endpointMetadata = new EndpointDiscoveryMetadata();
            endpointMetadata.Address = new EndpointAddress(serviceAddress);
            endpointMetadata.ContractTypeNames.Add(new XmlQualifiedName(serviceName));
            if (null != serviceScope)
            {
                endpointMetadata.Scopes.Add(new Uri(serviceScope));
            }
                        
            SetEndpointMetadata(endpointMetadata);
            SetServiceNames(endpointMetadata.ContractTypeNames.Select(qName => qName.Name).ToList());
        }
        public ServiceDiscoveryEventArgs(EndpointDiscoveryMetadata endpointMetadata)
        {
            SetEndpointMetadata(endpointMetadata);
            // ToList copies the names when the object is constructed, so later changes to the
            // metadata's contract list do not show in ServiceTypeNames.
            SetServiceNames(endpointMetadata.ContractTypeNames.Select(qName => qName.Name).ToList());
        }
        /// <summary>
        /// Returns the same metadata object that was passed in or built; it is not copied.
        /// </summary>
        public EndpointDiscoveryMetadata EndpointMetadata 
        {
            get 
            {
                return _metadata;
            }
        }
        private void SetEndpointMetadata(EndpointDiscoveryMetadata endpointMetadata)
        {
            _metadata = endpointMetadata;
        }
        public IEnumerable<string> ServiceTypeNames
        {
            get 
            {
                return _serviceNames;
            }
        }
        private void SetServiceNames(IEnumerable<string> serviceNames)
        {
            _serviceNames = serviceNames;
        }
    }
}
