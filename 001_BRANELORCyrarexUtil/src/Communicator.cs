using System;
using System.ServiceModel;
using System.Collections.Generic;
using Threading = System.Threading; // MUST have explicit namespace name because BRANELOR.Cyrarex.Server has a conflicting "Threading" type
using Wintellect.Threading.ResourceLocks;


namespace BRANELOR.Cyrarex.Util
{


	/// <summary>
	/// A robust, reusable, WCF (Windows Communication Foundation) client wrapper that:
	///  1) Manages its WCF connection in a thread-safe way.
	///  2) Retries communication in the case of temporary communication failures.
	///  3) Imposes a reasonable delay before closing the underlying WCF ICommunicationObject; useful for stateful
	///     sessions or duplex (bi-directional) services. This avoids showing errors to the user when:
	///      - Closing sessions on stateful communication, or
	///      - Ongoing messages are still being processed on the server after those messages were sent.
	///  4) Prioritizes waiting for any completed or ongoing asynchronous communication thread (if one exists) before
	///     doing actual communcation work, and disposing of resources.
	/// </summary>
	/// 
	/// <typeparam name="TClient">The WCF client type of immediate interest for this communicator.</typeparam>
	public class Communicator<TClient>
		: IDisposable
		where TClient : class, IDisposable, ICommunicationObject
	{
		/// <summary>
		/// The default maximum number of times to retry communication when faults occur.
		/// </summary>
		public const int MAX_CONNECTION_FAULTS = 5;

		// Must ensure
		//  1) that locks do not block the UI thread;
		//  2) for reader-writer locks, that more UI reads than writes are possible (i.e. multi-reader locks)
		private ResourceLock _lock;
		/// <summary>
		/// Tasks stay at the head of the queue until they succeed, so a retry runs the same task
		/// again after a failure.
		/// </summary>
		private Queue<Action<TClient>> _tasks;
		/// <summary>
		/// Counts consecutive failures only. It is reset by each successful task and by every fresh
		/// start from AddCommunicationTask.
		/// </summary>
		private int _faultCount;
		private Func<EndpointAddress, TClient> _createClient;
		private IDebugReporter _debugReporter;
		/// <summary>
		/// Auto-reset event: one waiter is released per Set, after which the event resets itself.
		/// </summary>
		private Threading.EventWaitHandle _finishedEvent;
		private string _serverAddress;
		private bool _isCommunicating;
		private EventHandler _finished;
		private EventHandler _error;


		/// <summary>
		/// Constructor.
		/// </summary>
		public Communicator(string serverAddress, Func<EndpointAddress, TClient> createClientCallback, IDebugReporter debugReporter = null)
		{
			_debugReporter = debugReporter;
			_createClient = createClientCallback;
			_serverAddress = serverAddress;
			_tasks = new Queue<Action<TClient>> ();
			_lock = new ReaderWriterResourceLock ();
			_isCommunicating = false;
			_faultCount = 0;
			_finishedEvent = new Threading.EventWaitHandle (false, Threading.EventResetMode.AutoReset);
			Report ("Communicator<TClient>(): Server address is '{0}'.", new object[]{ serverAddress });
		}


		/// <summary>
		/// Gets or sets the communication address. This is where the service is running.
		/// </summary>
		public string ServerAddress {
			get {
				string services_address;
				using (_lock.WaitToRead ()) {
					services_address = _serverAddress;
				}
				return services_address;
			}
			set {
				using (_lock.WaitToWrite()) {
					if (_serverAddress != value) {
						_serverAddress = value;
					}
				}
			}
		}


		/// <summary>
		/// Gets if this communicator is running or not.
		/// </summary>
		public bool IsCommunicating {
			get {
				bool is_running;
				using (_lock.WaitToRead ()) {
					is_running = _isCommunicating;
				}
				return is_running;
			}
		}


		/// <summary>
		/// Triggered when this communicator has finished sending all requests.
		/// </summary>
		public event EventHandler Finished{
			add{
				using (_lock.WaitToWrite ()) {
					_finished += value;
				}
			}
			remove {
				using (_lock.WaitToWrite ()) {
					_finished -= value;
				}
			}
		}


		/// <summary>
		/// Triggered when this communicator has encountered errors.
		/// </summary>
		public event EventHandler Error {
			add{
				using (_lock.WaitToWrite ()) {
					_error += value;
				}
			}
			remove {
				using (_lock.WaitToWrite ()) {
					_error -= value;
				}
			}
		}


		/// <summary>
		/// Adds the specified communication task to the queue.
		/// If no communication task is currently running, this call will also start the communication task.
		/// </summary>
		/// 
		/// <param name="task">
		/// The communication task to enqueue. This action could be executed on any thread.
		/// </param>
		public void AddCommunicationTask(Action<TClient> task)
		{
			if (task == null) {
				return;
			}

			using (_lock.WaitToWrite ()) {
				// Always enqueue the new communication task
				_tasks.Enqueue (task);

				// If an async thread is running already, it will eventually process the new task; otherwise, start an async thread.
				if (!_isCommunicating) {
					// A new run starts with a clean fault count, so an earlier aborted run does
					// not use up this run's retries.
					_faultCount = 0;
					_isCommunicating = true;
					// Reset before queuing the worker so that a waiter cannot pass on a Set left
					// over from an earlier run.
					_finishedEvent.Reset ();
					ThreadingUtil.QueueWorkItem (ProcessTasks);
				}
			}
		}


		/// <summary>
		/// Explicitly blocks the thread on which this method is called until there is no ongoing
		/// communication thread (if one exists).
		/// </summary>
		/// 
		/// <param name="timeout">
		/// Number of milliseconds to wait until timeout, or -1 (default) to wait indefinitely.
		/// </param>
		/// 
		/// <returns>
		/// True if the the wait completed normally; false if the wait failed or timed out.
		/// </returns>
		public bool WaitForAllCommunicationsToFinish(int timeout = -1)
		{
			try {
				return _finishedEvent.WaitOne (timeout);
			} catch (Exception ex) {
				Report ("Communicator<TClient>.WaitForAllCommunicationsToFinish(): Caught an exception of type {0} with message '{1}'.", new object[]{ ex.GetType ().Name, ex.Message });
			}

			return false;
		}


		/// <summary>
		/// A pass-through implementation that allows other code to explicitly request an IDisposable reader-writer lock.
		/// Use with 'using' syntax.
		/// </summary>
		public IDisposable WaitToWrite()
		{
			return _lock.WaitToWrite ();
		}


		/// <summary>
		/// Should call this when the communicator is no longer needed.
		/// </summary>
		public void Dispose()
		{
			Report ("Communicator<TClient>.Dispose(): Disposing this connection with end point '{0}'.", new object[]{ _serverAddress });

			using (_lock.WaitToWrite ()) {
				_tasks.Clear ();
				ServerAddress = null;
			}
		}


		/// <summary>
		/// Runs on a pool thread. One client is opened per run and reused for each queued task
		/// until the queue stays empty for 500 ms.
		/// </summary>
		private void ProcessTasks()
		{
			// Truly the first action...
			Action<TClient> task = PeekNextTask (0);
			if (task == null) {
				// Looks like this communicator was stopped before we got started...
				using (_lock.WaitToWrite ()) {
					_isCommunicating = false;
				}
			} else {
				TClient client = default(TClient);
				try {
					// A null client ends the loop without an exception, so no retry is queued; the
					// run then ends as a failed one below.
					client = CreateClient ();
					while ((client != null) && (task != null)) {
						// --> This is the time-consuming step
						task (client);

						// Only remove the action specifically after it has been successfully processed;
						// thus the consumer can keep calling this method if an exception is thrown
						using (_lock.WaitToWrite ()) {
							// Success resets the fault count, so the limit of
							// MAX_CONNECTION_FAULTS applies to consecutive failures, not to the
							// total.
							_faultCount = 0;
							_tasks.Dequeue ();
						}

						// Milliseconds to wait for the next request in the queue
						task = PeekNextTask (500);
					}

					// Finally tell the asynchronous loop that this communicator has stopped
					using (_lock.WaitToWrite ()) {
						_isCommunicating = false;
						if (client == null) {
							_finishedEvent.Set ();
							RaiseEvent (_error);
						}
					}
				} catch (Exception ex) {
					// The failed task is still queued. A retry is queued only while tasks remain;
					// after five consecutive faults the run stops and Error is raised.
					using (_lock.WaitToWrite ()) {
						Report ("Communicator<TClient>.Dequeued action(): Error when sending command to endpoint '{0}'. Exception is of type {1} with message '{2}'.", new object[]{ ServerAddress, ex.GetType ().Name, ex.Message });
						_faultCount++;
						if (_tasks.Count > 0 && _faultCount < MAX_CONNECTION_FAULTS) {
							Report ("Communicator<TClient>.Dequeued action(): Failed to communicate with end point at '{0}'; retrying...", new object[]{ ServerAddress });
							// _isCommunicating stays true here, so AddCommunicationTask does not
							// start a second worker while the retry is pending.
							ThreadingUtil.QueueWorkItem (ProcessTasks);
						} else {
							Report ("Communicator<TClient>.Dequeued action(): Failed to communicate with end point at '{0}', retry limit reached. Aborting.", new object[]{ ServerAddress });
							_isCommunicating = false;
							_finishedEvent.Set ();
							RaiseEvent (_error);
						}
					}
				} finally {
					using (_lock.WaitToRead ()) {
						// The faultCount == 0 check keeps Finished from firing on a failed run.
						// Error and Finished are meant to be mutually exclusive for one run.
						if (_tasks.Count == 0 && _faultCount == 0) {
							_finishedEvent.Set ();
							RaiseEvent (_finished);
						}

						if (client != null) {
							// --> This is also sometimes a time-consuming step, especially with poor network connections to stateful endpoints.
							Report ("Communicator<TClient>.ProcessCommand(): Now closing connection.", new object[0]);
							// The client is closed only after the events are queued, so a slow
							// close does not delay the Finished or Error notification.
							CloseClient (client);
						}
					}
				}
			}
		}


		private TClient CreateClient()
		{
			TClient client;
			using (_lock.WaitToRead ()) {
				Report ("CreateChannel(): Attempting to connect to end point at '{0}'.", new object[]{ ServerAddress });
				// Runs under the read lock, so ServerAddress can be read here; the setter has to
				// wait until the client is opened.
				client = _createClient (new EndpointAddress (ServerAddress));

				if (client != null) {
					client.Open ();
				} else {
					Report ("CreateChannel(): Failed to create a WCF client for end point '{0}'.", new object[]{ ServerAddress });
				}
			}

			return client;
		}


		/// <summary>
		/// Faulted clients are aborted because Close would throw on them. Clients in Closed or
		/// Closing are only disposed, and every exception is swallowed.
		/// </summary>
		private void CloseClient(TClient client)
		{
			if (client == null) {
				return;
			}

			try {

				// Clean up the proxy
				if (client.State == CommunicationState.Faulted) {
					Report ("CloseClientConnection(): Aborting due to CommunicationState.Faulted state.", new object[0]);
					client.Abort ();
				} else if (client.State == CommunicationState.Created || client.State == CommunicationState.Opening || client.State == CommunicationState.Opened) {
					// Only close the open ICommunicationObject
					Report ("CloseClientConnection(): Closing client.", new object[0]);
					try {
						client.Close ();
					} catch {
						Report ("CloseClientConnection(): Aborting due to exception when closing the proxy.", new object[0]);
						client.Abort ();
					}
				}
			} catch (Exception ex) {
				Report ("CloseClientConnection(): Ignoring exception of type {0} with message '{1}'.", new object[]{ ex.GetType ().Name, ex.Message });
			} finally {
				// Cleanup the handle
				try {
					client.Dispose ();
					Report ("CloseClientConnection(): Finished disposing client.", new object[0]);
				} catch {
				}
			}
		}


		private void RaiseEvent(EventHandler eventHandler)
		{
			EventHandler handler = eventHandler;
			// Handlers run on a pool thread, outside the caller's lock. The delegate is captured
			// at the time of the call, so later subscriptions are not included.
			ThreadingUtil.QueueWorkItem (() => {
				if (handler != null) {
					handler (this, EventArgs.Empty);
				}
			});
		}


		private void Report(string message, object[] values)
		{
			if (_debugReporter != null) {
				_debugReporter.DebugReport (string.Format ("Communicator<TClient>.{0}", message), values);
			}
		}


		/// <summary>
		/// Waits at most once. With 500 it sleeps and looks again without waiting, so a task added
		/// more than 500 ms later needs a new worker from AddCommunicationTask.
		/// </summary>
		private Action<TClient> PeekNextTask(int waitMilliseconds)
		{
			using (_lock.WaitToRead ()) {
				// Get the first action if the queue is not empty
				if (_tasks.Count > 0) {
					return _tasks.Peek ();
				}
			}
			if (waitMilliseconds == 0) {
				return null;
			}
			Threading.Thread.Sleep (waitMilliseconds);
			return PeekNextTask (0);
		}
	}

}
