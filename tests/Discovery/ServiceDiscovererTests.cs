/*
 * Tests the discovery classes through reflection on their hidden members, for cases that public
 * calls alone would not show. A DirectDiscoveryService host must hold its HttpListener prefix
 * while running and give it back on Stop. ServiceDiscoverer.Stop must leave its problem-check
 * mutex free for other threads. RegisterService must report a numbered failure line for each
 * binding it tries. The WCF calls run through OnOwnThread, and Reporter collects the formatted
 * debug lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Threading;
using BRANELOR.Cyrarex.Util;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Discovery
{
    public interface IProbeService
    {
    }

    public class ServiceDiscovererTests
    {
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// One descriptor for the empty probe contract; its factory returns null because the tests
        /// only need the contract's name in addresses.
        /// </summary>
        static readonly ServiceDescriptor[] Probe = { new ServiceDescriptor(typeof(IProbeService), a => null) };

        [Fact]
        public void DirectDiscoveryHostHoldsItsFirstSlotUntilStopped()
        {
            var type = typeof(ServiceDiscoverer).Assembly.GetType("BRANELOR.Cyrarex.Util.DirectDiscoveryService");
            // The constructor is not public, so it is reached with Hidden flags; its arguments are
            // the reporter, the version and the descriptors.
            var service = Activator.CreateInstance(type, Hidden, null, new object[] { new Reporter(), "9.9.1", Probe }, null);
            // The prefix is made from the version 9.9.1, the contract name IProbeService and slot
            // 0.
            var address = "http://localhost:8000/BRANELOR/Cyrarex/9.9.1/Discovery/IProbeService/0/";
            OnOwnThread(() =>
            {
                type.GetMethod("Start", Hidden).Invoke(service, null);
                try
                {
                    // While the host holds the prefix, HttpListener.Start fails; ThrowsAny accepts
                    // the derived HttpListenerException as a Win32Exception.
                    Assert.ThrowsAny<Win32Exception>(() => Listen(address));
                }
                finally
                {
                    type.GetMethod("Stop", Hidden).Invoke(service, null);
                }
                // Once Stop has run, the same prefix can be registered again, so this call must
                // not throw.
                Listen(address);
            });
        }

        // Mono's WCF leaves an ambient transaction on the thread that opens and closes the host or
        // makes a client, and SQLite's Open on that thread then throws; a thread of its own ends with it.
        static void OnOwnThread(Action action)
        {
            Exception error = null;
            // An exception is caught on the worker thread and rethrown after Join; otherwise a
            // failed assertion there would not fail the test.
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.Start();
            thread.Join();
            if (error != null)
                throw error;
        }

        [Fact]
        public void StopLeavesTheProblemCheckFreeForOtherThreads()
        {
            var discoverer = new ServiceDiscoverer("9.9.2", true, false, Probe);
            discoverer.Stop();
            var checker = (Mutex)typeof(ServiceDiscoverer).GetField("_problemServicesChecker", Hidden).GetValue(discoverer);
            bool acquired = false;
            // A Mutex belongs to the thread that holds it, so WaitOne(0) succeeds on another
            // thread only if no thread still owns it. Releasing it at once leaves nothing held or
            // abandoned.
            var other = new Thread(() => { acquired = checker.WaitOne(0); if (acquired) checker.ReleaseMutex(); });
            other.Start();
            other.Join();
            Assert.True(acquired);
        }

        [Fact]
        public void RegisterServiceTriesEveryBindingAndReportsEachFailure()
        {
            var reporter = new Reporter();
            // Port 9123 and version 9.9.7 are used only by this test, so no other test's listener
            // collides with them.
            OnOwnThread(() => ServiceDiscoverer.RegisterService("IProbeService", "9.9.7", "http://localhost:9123/svc/9.9.7/x", reporter));
            // Failure lines carry the binding index between " : " marks; the loop expects indices
            // 0, 1 and 2.
            for (int index = 0; index < 3; index++)
                Assert.Contains(reporter.Lines, line => line.Contains(" : " + index + " : "));
        }

        /// <summary>
        /// Start throws if another listener holds the prefix; Close gives it up at once.
        /// </summary>
        static void Listen(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.Close();
        }

        class Reporter : IDebugReporter
        {
            public readonly List<string> Lines = new List<string>();

            public void DebugReport(string message, params object[] values)
            {
                // The lock guards the list, which is not thread-safe, because reports can arrive
                // from the worker thread.
                lock (Lines)
                    Lines.Add(string.Format(message, values));
            }
        }
    }
}
