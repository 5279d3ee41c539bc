/*
 * Tests concurrency helpers: an access monitor that marks a busy span and runs a callback when it
 * ends, a timer whose ticks cease after Stop, a keyed delayed run on the WPF dispatcher, and debug
 * logging gated by a flag. Dispatcher work is run by pushing a frame that ends once earlier queued
 * items have drained.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using BRANELOR.Cyrarex.Util;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Util
{
    public class MonitorAndTimerTests
    {
        [Fact]
        public void AccessMonitorCountsNestingAndCallsBackWhenDone()
        {
            var monitor = new AccessMonitor(false);
            int calls = 0;
            // Disposing the object that StartAccess returns ends the access and runs the callback
            // once; a second StartAccess while busy throws.
            using (monitor.StartAccess(() => calls++))
            {
                Assert.True(monitor.IsBusy);
                Assert.Throws<InvalidOperationException>(() => monitor.StartAccess());
            }
            Assert.False(monitor.IsBusy);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void ForceFinishAccessRunsAndClearsTheCallbackWithParameter()
        {
            var monitor = new AccessMonitor();
            object seen = null;
            // ForceFinishAccess ends an access started outside a using block and passes the stored
            // parameter to the callback.
            monitor.StartAccess(p => seen = p, "param");
            monitor.ForceFinishAccess();
            Assert.Equal("param", seen);
            // The callback was left set, so this threw.
            using (monitor.StartAccess(() => { })) { }
        }

        [Fact]
        public void SafeTimerFiresUntilStopped()
        {
            int ticks = 0;
            using (var timer = new SafeTimer(s => Interlocked.Increment(ref ticks), null, 20))
            {
                timer.Start(true);
                // The ticks come from pool threads, which other tests running at the same time may hold for a while.
                Assert.True(SpinWait.SpinUntil(() => ticks >= 2, 5000));
                timer.Stop();
                int stopped = ticks;
                // A pause after Stop gives any late tick time to show up; the count must not
                // change.
                Thread.Sleep(100);
                Assert.Equal(stopped, ticks);
            }
        }

        [Fact]
        public void KeyedDelayRunRunsAgainAfterAThrowingRun()
        {
            var id = Guid.NewGuid();
            // Both runs share one key: the first throws out of Drain, and the second must still be
            // scheduled and run.
            ThreadingUtil.DelayRun(id, Dispatcher.CurrentDispatcher, () => { throw new InvalidOperationException(); });
            Assert.ThrowsAny<Exception>(() => Drain());
            bool ran = false;
            ThreadingUtil.DelayRun(id, Dispatcher.CurrentDispatcher, () => ran = true);
            Drain();
            Assert.True(ran);
        }

        [Fact]
        public void DebugReportingWritesItsLogOnlyWhenEnabled()
        {
            // A Mono registry path is set only when none is given, pointing at a fresh temp name.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            var mutex = new Mutex();

            DebugReporting.IsEnabled = true;
            DebugReporting.LogDirectory = folder;
            string log = DebugReporting.GenerateLogName("test", null, "x");
            Assert.Equal(Path.Combine(folder, "test-x.log"), log);
            DebugReporting.AppendToReport(mutex, log, "value {0}", 42);
            DebugReporting.IsEnabled = false;
            DebugReporting.AppendToReport(mutex, log, "hidden");

            string text = File.ReadAllText(log);
            Assert.Contains("value 42", text);
            Assert.DoesNotContain("hidden", text);
        }

        /// <summary>
        /// Queues a background-priority item that ends the frame, then pushes the frame, so items
        /// queued ahead of it at that priority or higher run first.
        /// </summary>
        static void Drain()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
