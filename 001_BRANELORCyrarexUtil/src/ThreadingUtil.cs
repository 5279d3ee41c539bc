/*
 * Wraps thread-pool queuing, asynchronous delegate calls and WPF dispatcher calls behind overloads
 * that differ only in argument count, target and priority. Exceptions thrown by thread-pool work
 * are wrapped and rethrown on the application's dispatcher. The Run overloads run the method
 * inline when the caller is already on the dispatcher's thread, and otherwise block on
 * Dispatcher.Invoke. The dispatcher-based DelayRun overloads post with BeginInvoke and return at
 * once. Posts that carry a non-empty Guid are coalesced through the shared delayRunningTask
 * dictionary, so at most one run per ID is queued and only the newest request made in the meantime
 * runs after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using Wintellect.Threading.ResourceLocks;

namespace BRANELOR.Cyrarex.Util
{
    public static class ThreadingUtil
    {
        /// <summary>
        /// Maps a task ID to its coalescing state. A key that is present means a run for that ID is
        /// queued or executing, and its value is the newest action requested since then, or null if
        /// there is none. Every read and write happens under a lock on this dictionary itself.
        /// </summary>
        static Dictionary<Guid, Action> delayRunningTask = new Dictionary<Guid, Action>();
        /// <summary>
        /// Used when no priority is given by the void Run overloads and by most DelayRun overloads.
        /// The Func-returning Run overloads, the Guid overloads and DelayRun(Dispatcher, Action)
        /// name Background directly, so changing this field does not affect them.
        /// </summary>
        static DispatcherPriority defaultDispatcherPriority = DispatcherPriority.Background;

        #region asynchronous program model

        /// <summary>
        /// Runs method on a thread-pool thread and returns immediately. UnsafeQueueUserWorkItem
        /// does not flow the caller's execution context. The state argument is null because the
        /// closure captures everything the work needs.
        /// </summary>
        public static void QueueWorkItem(Action method)
        {
            ThreadPool.UnsafeQueueUserWorkItem
                (   delegate(object state)
                    {
                        try
                        {
                            method.Invoke();
                        }
                        catch (Exception ex)
                        {
                            //throw exception from main thread
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)
                                delegate 
                                {
                                    // The wrapper keeps the original exception as InnerException.
                                    // Because it is thrown inside a dispatcher callback at Send
                                    // priority, it surfaces on the application's UI thread instead
                                    // of ending the pool thread's work item. This path needs
                                    // Application.Current to be non-null.
                                    throw new Exception("Exception happened in asynchronous call", ex);
                                }
                            );
                        }
                    }
                    , null
                );
        }

        /// <summary>
        /// support generic argument passing for multi-thread
        /// valuetype like int, bool or reference type argument is supported
        /// </summary>
        public static void QueueWorkItem<argT>(Action<argT> method, argT param)
        {
            // The argument is captured by the closure, so a value-type param is copied at call
            // time and a reference-type param stays shared with the caller. The work item sees
            // whatever that object holds when it actually runs.
            ThreadPool.UnsafeQueueUserWorkItem
                (   delegate(object state)
                    {
                        try
                        {
                            method.Invoke(param);
                        }
                        catch (Exception ex)
                        {
                            //throw exception from main thread
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)
                                delegate
                                {
                                    throw new Exception("Exception happened in asynchronous call", ex);
                                }
                            );
                        }
                    }
                    , null
                );
        }

        public static void QueueWorkItem<arg1T, arg2T>(Action<arg1T, arg2T> method, arg1T param1, arg2T param2)
        {
            // Same pattern with two captured arguments; a failure surfaces on the UI thread in the
            // same way.
            ThreadPool.UnsafeQueueUserWorkItem
                (   delegate(object state)
                    {
                        try
                        {
                            method.Invoke(param1, param2);
                        }
                        catch (Exception ex)
                        {
                            //throw exception from main thread
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)
                             delegate
                             {
                                 throw new Exception("Exception happened in asynchronous call", ex);
                             }
                            );
                        }
                    }
                    , null
                );
        }

        /// <summary>
        /// Queue work and return a object which can be waited on
        /// </summary>
        public static AutoResetEvent QueueWorkItemWithSignal(Action method)
        {
            // Created unsignaled, so a caller's WaitOne blocks until the work item has finished.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            ThreadPool.UnsafeQueueUserWorkItem
                (   delegate(object state)
                    {
                        try
                        {
                            method.Invoke();
                        }
                        catch (Exception ex)
                        {
                            //throw exception from main thread
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)
                              delegate
                              {
                                  throw new Exception("Exception happened in asynchronous call", ex);
                              }
                            );
                        }
                        finally
                        {
                            // Set in finally, so a waiter is released whether method completes or
                            // throws. The exception is only queued to the dispatcher, so the
                            // waiter may resume before it is rethrown there. As an AutoResetEvent
                            // it releases one waiter and then resets.
                            autoEvent.Set();
                        }
                    }
                    , null
                );

            return autoEvent;
        }

        public static void DelayRun(Action method, AsyncCallback callback)
        {
            // The delegate itself is passed as the async state, so callback can cast
            // IAsyncResult.AsyncState back to this delegate type and call EndInvoke to observe
            // completion or exceptions.
            method.BeginInvoke(callback, method);
        }

        public static void DelayRun<argT>(Action<argT> method, argT arg, AsyncCallback callback)
        {
            method.BeginInvoke(arg, callback, method);
        }

        public static void DelayRun<resultT, argT>(Func<argT, resultT> method, argT arg, AsyncCallback callback)
        {
            // For example, with a Func<int, string>, the callback casts AsyncState to Func<int,
            // string>, and EndInvoke returns the string that method produced for arg.
            method.BeginInvoke(arg, callback, method);
        }

        public static void DelayRun<resultT, arg0T, arg1T>(Func<arg0T, arg1T, resultT> method, arg0T arg0, arg1T arg1, AsyncCallback callback)
        {
            method.BeginInvoke(arg0, arg1, callback, method);
        }
        #endregion

        #region dispatcher invoke
        /// <summary>
        /// Posts method to the object's dispatcher with BeginInvoke and returns without waiting. A
        /// null obj is rejected before its Dispatcher property is read.
        /// </summary>
        public static void DelayRun(DispatcherObject obj, Action method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            DelayRun(New(defaultDispatcherPriority), obj.Dispatcher, defaultDispatcherPriority, method);
        }

        public static void DelayRun(DispatcherObject obj, DispatcherPriority priority, Action method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");
            DelayRun(New(priority), obj.Dispatcher, priority, method);
        }

        public static void DelayRun(Dispatcher dispatcher, Action method)
        {
            DelayRun(New(DispatcherPriority.Background), dispatcher, DispatcherPriority.Background, method);
        }

        public static void DelayRun(Dispatcher dispatcher, DispatcherPriority priority, Action method)
        {
            DelayRun(New(priority), dispatcher, priority, method);
        }

        /// <summary>
        /// The Guid overloads take the coalescing path, and Guid.Empty falls back to a plain post.
        /// Example: calls A, B and C with the same ID, made before A runs, post A, store B, then
        /// replace B with C. After A finishes, C is posted and B never runs. After C finishes, the
        /// ID is removed.
        /// </summary>
        public static void DelayRun(Guid taskID, DispatcherObject obj, Action method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            DelayRun(New(DispatcherPriority.Background), taskID, obj.Dispatcher, DispatcherPriority.Background, method);
        }

        public static void DelayRun(Guid taskID, DispatcherObject obj, DispatcherPriority priority, Action method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            DelayRun(New(priority), taskID, obj.Dispatcher, priority, method);
        }

        public static void DelayRun(Guid taskID, Dispatcher dispatcher, Action method)
        {
            DelayRun(New(DispatcherPriority.Background), taskID, dispatcher, DispatcherPriority.Background, method);
        }

        public static void DelayRun(Guid taskID, Dispatcher dispatcher, DispatcherPriority priority, Action method)
        {
            DelayRun(New(priority), taskID, dispatcher, priority, method);
        }

        public static void DelayRun<argT>(DispatcherObject obj, Action<argT> method, argT arg)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            DelayRun(New(defaultDispatcherPriority), obj.Dispatcher, defaultDispatcherPriority, method, arg);
        }

        public static void DelayRun<argT>(DispatcherObject obj, DispatcherPriority priority, Action<argT> method, argT arg)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");
            DelayRun(New(priority), obj.Dispatcher, priority, method, arg);
        }

        public static void DelayRun<argT>(Dispatcher dispatcher, Action<argT> method, argT arg)
        {
            DelayRun(New(defaultDispatcherPriority), dispatcher, defaultDispatcherPriority, method, arg);
        }

        public static void DelayRun<argT>(Dispatcher dispatcher, DispatcherPriority priority, Action<argT> method, argT arg)
        {
            DelayRun(New(priority), dispatcher, priority, method, arg);
        }

        /// <summary>
        /// On the dispatcher's own thread, method runs inline and ignores priority. From any other
        /// thread, Dispatcher.Invoke blocks the caller until the dispatcher thread has run method
        /// at the given priority.
        /// </summary>
        public static void Run(DispatcherObject obj, Action method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                method.Invoke();
            else
                obj.Dispatcher.Invoke(defaultDispatcherPriority, method);
        }

        public static void Run(DispatcherObject obj, DispatcherPriority priority, Action method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                method.Invoke();
            else
                obj.Dispatcher.Invoke(priority, method);
        }

        public static void Run(Dispatcher dispatcher, Action method)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                method.Invoke();
            else
                dispatcher.Invoke(defaultDispatcherPriority, method);
        }

        public static void Run(Dispatcher dispatcher, DispatcherPriority priority, Action method)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                method.Invoke();
            else
                dispatcher.Invoke(priority, method);
        }

        public static void Run<argT>(DispatcherObject obj, Action<argT> method, argT arg)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                method.Invoke(arg);
            else
                obj.Dispatcher.Invoke(defaultDispatcherPriority, method, arg);
        }

        public static void Run<argT>(DispatcherObject obj, DispatcherPriority priority, Action<argT> method, argT arg)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                method.Invoke(arg);
            else
                obj.Dispatcher.Invoke(priority, method, arg);
        }

        public static void Run<argT>(Dispatcher dispatcher, Action<argT> method, argT arg)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                method.Invoke(arg);
            else
                dispatcher.Invoke(defaultDispatcherPriority, method, arg);
        }

        public static void Run<argT>(Dispatcher dispatcher, DispatcherPriority priority, Action<argT> method, argT arg)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                method.Invoke(arg);
            else
                dispatcher.Invoke(priority, method, arg);
        }

        /// <summary>
        /// Uses Background rather than defaultDispatcherPriority when marshalling.
        /// Dispatcher.Invoke with a Delegate returns object, so the result is cast back to resultT,
        /// which unboxes value types.
        /// </summary>
        public static resultT Run<resultT>(DispatcherObject obj, Func<resultT> method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke();
            else
                return (resultT)obj.Dispatcher.Invoke(DispatcherPriority.Background, method);
        }

        public static resultT Run<resultT>(DispatcherObject obj, DispatcherPriority priority, Func<resultT> method)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke();
            else
                return (resultT)obj.Dispatcher.Invoke(priority, method);
        }

        public static resultT Run<resultT>(Dispatcher dispatcher, Func<resultT> method)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke();
            else
                return (resultT)dispatcher.Invoke(DispatcherPriority.Background, method);
        }

        public static resultT Run<resultT>(Dispatcher dispatcher, DispatcherPriority priority, Func<resultT> method)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke();
            else
                return (resultT)dispatcher.Invoke(priority, method);
        }

        /// <summary>
        /// Same as the parameterless Func overload, with arg forwarded through Invoke's
        /// argument-taking overload instead of a closure.
        /// </summary>
        public static resultT Run<resultT, argT>(DispatcherObject obj, Func<argT, resultT> method, argT arg)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke(arg);
            else
                return (resultT)obj.Dispatcher.Invoke(DispatcherPriority.Background, method, arg);
        }

        public static resultT Run<resultT, argT>(DispatcherObject obj, DispatcherPriority priority, Func<argT, resultT> method, argT arg)
        {
            if (obj == null)
                throw new ArgumentNullException("DispatcherObject");

            if (obj.Dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke(arg);
            else
                return (resultT)obj.Dispatcher.Invoke(priority, method, arg);
        }

        public static resultT Run<resultT, argT>(Dispatcher dispatcher, Func<argT, resultT> method, argT arg)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke(arg);
            else
                return (resultT)dispatcher.Invoke(DispatcherPriority.Background, method, arg);
        }

        public static resultT Run<resultT, argT>(Dispatcher dispatcher, DispatcherPriority priority, Func<argT, resultT> method, argT arg)
        {
            if (dispatcher.Thread == Thread.CurrentThread)
                return method.Invoke(arg) ;
            else
                return (resultT)dispatcher.Invoke(priority, method, arg);
        }
        #endregion

        /// <summary>
        /// Carries an ID, a priority and a last execution time. The private DelayRun overloads
        /// accept one as their first argument.
        /// </summary>
        class DelayTask
        {
            string taskID;
            DispatcherPriority priority;
            DateTime lastExecuteTime;

            public string ID
            {
                get { return taskID; }
                set { taskID = value; }
            }

            public DispatcherPriority Priority
            {
                get { return priority; }
                set { priority = value; }
            }

            public DateTime LastExecuteTime
            {
                get { return lastExecuteTime; }
                set { lastExecuteTime = value; }
            }

            /// <summary>
            /// Equal when both are the same object, or when their ID strings and priorities match.
            /// A null or non-DelayTask argument gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (base.Equals(obj))
                    return true;
                else
                {
                    DelayTask other = obj as DelayTask;

                    if (other == null)
                        return false;
                    else
                    {
                        if (other.ID.Equals(this.ID) && other.Priority == this.Priority)
                            return true;
                        else
                            return false;
                    }
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Plain post: BeginInvoke queues the action at the given priority and returns, so the
        /// action runs only after this call has returned.
        /// </summary>
        private static void DelayRun(DelayTask task, Dispatcher _dispatcher, DispatcherPriority _priority, Action _method)
        {
            _dispatcher.BeginInvoke(_priority, _method);
        }

        private static void DelayRunTask(DelayTask task, Guid taskID, Dispatcher _dispatcher, DispatcherPriority _priority, Action _method)
        {
            // Posts a wrapper that runs the action and then, under the lock, hands off to the next
            // stored request for the same ID. This is how the chain for one ID continues.
            _dispatcher.BeginInvoke
            (
                _priority,
                (Action)
                delegate()
                {
                    try
                    {
                        _method.Invoke();
                    }
                    finally
                    {
                        // Taking the lock on the dispatcher thread is brief; holders only read or
                        // write the dictionary. It runs even when the method throws, so the key is
                        // never left behind.
                        lock (delayRunningTask)
                        {
                            if (delayRunningTask.ContainsKey(taskID))
                            {
                                // A non-null value is the newest request stored while this run was
                                // pending. It is posted now and the slot is reset to null. The key
                                // stays in place, so calls that arrive meanwhile are still
                                // coalesced behind that posted run. With no stored request, the
                                // key is removed, so the next call for this ID posts immediately.
                                if (delayRunningTask[taskID] != null)
                                {
                                    // The wrapper is only queued here, not run on this stack, so
                                    // the stored action starts after the lock has been released.
                                    ThreadingUtil.DelayRunTask(task, taskID, _dispatcher, _priority, delayRunningTask[taskID]);
                                    delayRunningTask[taskID] = null;
                                }
                                else
                                    delayRunningTask.Remove(taskID);
                            }
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Entry to the coalescing path. Checking and updating the dictionary in one locked block
        /// keeps two threads with the same ID from both posting. The post itself happens after the
        /// lock is released.
        /// </summary>
        private static void DelayRun(DelayTask task, Guid taskID, Dispatcher _dispatcher, DispatcherPriority _priority, Action _method)
        {
            if (taskID == Guid.Empty)
                DelayRun(_dispatcher, _priority, _method);
            else
            {
                lock (delayRunningTask)
                {
                    if (delayRunningTask.ContainsKey(taskID))
                    {
                        // A run for this ID is already queued or executing, so the request is only
                        // recorded, overwriting any earlier stored one, and is not posted.
                        delayRunningTask[taskID] = _method;
                        return;
                    }
                    else
                        delayRunningTask[taskID] = null;
                }

                DelayRunTask(task, taskID, _dispatcher, _priority, _method);
            }
        }

        private static void DelayRun<argT>(DelayTask task, Dispatcher _dispatcher, DispatcherPriority _priority, Action<argT> _method, argT obj)
        {
            // Passes arg through BeginInvoke's argument-taking overload rather than a closure. The
            // action receives the value it had at the time of this call.
            _dispatcher.BeginInvoke(_priority, _method, obj);
        }

        private static DelayTask New(DispatcherPriority d)
        {
            return null;
        }
    }
}
