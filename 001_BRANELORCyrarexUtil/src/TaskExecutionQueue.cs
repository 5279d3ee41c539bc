/*
 * Runs queued actions one at a time on a thread-pool thread, in the order they were added. AddTask
 * enqueues an action and, when no worker is running, starts WakeUp on the thread pool, which
 * drains the queue until it is empty. When it empties, WakeUp clears the busy flag, signals the
 * wait handle and raises Finished; an action that throws is reported, raises Error, and the loop
 * moves on to the next one. One lock guards the queue, the busy flag and both event delegates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Wintellect.Threading.ResourceLocks;

namespace BRANELOR.Cyrarex.Util
{ 
	public class TaskExecutionQueue : IDisposable
	{ 
		private ResourceLock resourceLock = null;
		/// <summary>
		/// Each entry pairs the action with an optional description, which is used only in debug
		/// reports.
		/// </summary>
		private Queue<Tuple<Action, string>> tasks = null;
		private IDebugReporter debugReporter = null;
		private EventWaitHandle allTasksFinished = null;
		/// <summary>
		/// True from the moment AddTask starts a worker until WakeUp finds the queue empty; it
		/// decides whether a new task needs a new worker.
		/// </summary>
		private bool isBusy = false;
		private EventHandler finished = null;
		private EventHandler error = null;  

		public TaskExecutionQueue(IDebugReporter debugReporter=null)
		{
			this.debugReporter = debugReporter;
			this.tasks = new Queue<Tuple<Action, string>>();
			this.allTasksFinished = new EventWaitHandle(true, EventResetMode.ManualReset);
			this.resourceLock = new ReaderWriterResourceLock(); 
			this.isBusy = false;
			this.Report("TaskExecutionQueue::ctor", new object[] { });
        }  

		public bool IsBusy
		{
			get
			{ 
				using (resourceLock.WaitToRead())
				{
					return isBusy;
				}
			}
		}

		public event EventHandler Finished
		{
			add
			{
				using (resourceLock.WaitToWrite())
				{
					finished += value;
				}
			}
			remove
			{
				using (resourceLock.WaitToWrite())
				{
					finished -= value;
				}
			}
		}
		public event EventHandler Error
		{
			add
			{
				using (resourceLock.WaitToWrite())
				{
					error += value;
				}
			}
			remove
			{
				using (resourceLock.WaitToWrite())
				{
					error -= value;
				}
			}
		}

		public void AddTask(Action task, string description=null)
		{
			if(task==null)
			{
				// A null task is only reported: nothing is queued and no worker is started.
				this.Report("AddTask(...)::Error", new object[] { description==null ? string.Empty : string.Format(" for task [{0}]", description) }); 
				return;
			}
			
			using (resourceLock.WaitToWrite())
			{ 
				tasks.Enqueue(new Tuple<Action, string>(task, description));
				 
				// A running worker checks the queue under this same lock before it exits, so it
				// will pick up this entry and a second worker is not needed.
				if (isBusy)
				{ 
					return;
				}
				isBusy = true;
				// Reset happens before the worker is queued, so a caller that waits right after
				// AddTask returns blocks until the queue drains.
				allTasksFinished.Reset();
				ThreadPool.QueueUserWorkItem(WakeUp);
			}  
		}

		/// <summary>
		/// The handle stays set while no worker runs and is reset when one starts, so a wait
		/// returns at once when nothing is queued; a timeout of -1 waits forever and a timeout
		/// returns false.
		/// </summary>
		public bool WaitForAllTasksToFinish(int timeout = -1)
		{ 
			try
			{
				return allTasksFinished.WaitOne(timeout);
			}
			catch(Exception ex)
			{
				// Any exception from the wait is reported and then treated like a timeout by
				// returning false.
				this.Report("WaitForAllTasksToFinish(int)::Error", new object[] { ex.GetType().Name, ex.Message });
			}
			return false;
		}
		public void Dispose()
		{ 
			this.Report("Dispose()", new object[] { });
			using (resourceLock.WaitToWrite())
			{
				// Only pending entries are dropped; an action already running completes, and the
				// worker then exits because the queue is empty.
				tasks.Clear();
			}
		}
		private void WakeUp(object state)
		{
			this.Report("WakeUp(...)", new object[] { });
			Tuple<Action, string> task = null;
			while (true)
			{
				using (resourceLock.WaitToRead())
				{
					// The empty check and the clearing of isBusy happen in one locked block, so a
					// concurrent AddTask either sees the worker still busy or starts a new one.
					if (tasks.Count > 0)
					{
						task = tasks.Dequeue();
					}
					else
					{
						isBusy = false;
						break;
					} 
				}
				// For example, description "load" gives " for task [load]", and a null description
				// gives an empty string.
				string taskDescription =task.Item2 != null ? string.Format(" for task [{0}]", task.Item2) : string.Empty;
				try
				{ 
					this.Report("WakeUp(...)::Invoking", new object[] { taskDescription }); 
					task.Item1();
				}
				catch (Exception ex)
				{
					this.Report("WakeUp(...)::Error invoking task{0}: [{1}] {2}", new object[] { taskDescription, ex.GetType().Name, ex.Message });
					// Error is raised once per failing action, and the loop continues with the
					// next queued action.
					InvokeEvent(error);
				}
			}
			this.Report("WakeUp(...)::Signaling", new object[] { });
			// Waiters are released before Finished is raised.
			allTasksFinished.Set(); // send signal to anyone waiting for me to finish 
			InvokeEvent(finished);  
		}
		private void InvokeEvent(EventHandler eventHandler)
		{
			// The delegate value is captured at the time of the call, and invoking it is handed to
			// ThreadingUtil.QueueWorkItem instead of running on the calling thread.
			ThreadingUtil.QueueWorkItem(() =>
			{
				if (eventHandler != null)
				{
					eventHandler(this, EventArgs.Empty);
				} 
			});
		}
		private void Report(string message, object[] args)
		{ 
			if (debugReporter != null)
			{ 
				// The message is wrapped as "[Helper] g(message)" and the args are passed through
				// unformatted.
				debugReporter.DebugReport(string.Format("[Helper] g({0})", message), args);
			} 
		}
	} 
}
