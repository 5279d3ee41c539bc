/*
 * Counts nested entries into a shared resource and runs one completion callback when the count
 * falls back to zero. Each StartAccess overload raises _nestingLevel under the write lock of
 * _syncRoot and returns the monitor itself, so a using block around the call makes Dispose call
 * FinishAccess on exit. FinishAccess lowers the count, and when it reaches zero it invokes
 * whichever callback was registered and clears it. ForceFinishAccess drops the count to zero at
 * once. A monitor holds either a plain callback or one with a parameter, never both at a time.
 */
namespace BRANELOR.Cyrarex.Util
{
    using System;
    using System.Windows;
    using System.Xml.Serialization;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using Wintellect.Threading.ResourceLocks;

    /// <summary>
    /// AccessMonitor
    /// 類似Semaphore
    /// 但是
    ///     AccessMonitor可由同一個對象重複Enter
    ///     對象Enter後，離開應該使用using(obj.StartAccess())
    /// </summary>
    public class AccessMonitor : IDisposable
    {
        #region member field

        /// <summary>
        /// Fixed at construction. When false, a second StartAccess before the first is finished
        /// throws InvalidOperationException.
        /// </summary>
        private bool _isReentranceAllowed;
        /// <summary>
        /// Number of StartAccess calls not yet matched by FinishAccess. FinishAccess clamps it so
        /// it never stays below zero.
        /// </summary>
        private int _nestingLevel;
        /// <summary>
        /// Registered by StartAccess(Action) and cleared after it runs. While it is set,
        /// StartAccess(Action&lt;Object&gt;, Object) throws.
        /// </summary>
        private Action _finishedCallback;
        /// <summary>
        /// Callback and the argument passed to it. It is never set together with _finishedCallback.
        /// </summary>
        private Tuple<Action<Object>, Object> _finishedCallbackWithParam;
        private ResourceLock _syncRoot;

        #endregion member field

        #region constructor

        /// <summary>
        /// 初始化AccessMonitor，可以設置允許重複訪問。
        /// </summary>
        /// <param name="allowReentrance">允許重複訪問</param>
        public AccessMonitor(bool allowReentrance = true)
        {
            this._syncRoot = new ReaderWriterResourceLock();
            this._isReentranceAllowed = allowReentrance;
            this._nestingLevel = 0;
        }

        #endregion constructor

        #region public properties

        /// <summary>
        /// Takes the read lock so the count is not read while a writer is changing it.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                using (this._syncRoot.WaitToRead())
                {
                    return this.IsBusyInternal();
                }
            }
        }

        private bool IsBusyInternal()
        {
            return this._nestingLevel > 0;
        }

        public bool IsReentranceAllowed
        {
            get
            {
                return this._isReentranceAllowed;
            }
        }

        public int NestingLevel
        {
            get
            {
                return this._nestingLevel;
            }
        }

        #endregion public members

        #region public methods

        public IDisposable StartAccess()
        {
            using (this._syncRoot.WaitToWrite())
            {
                // Example with reentrance disallowed: the first StartAccess moves the level from 0
                // to 1, and a second call sees IsBusyInternal true and throws before incrementing.
                if (!this.IsReentranceAllowed && this.IsBusyInternal())
                {
                    throw new InvalidOperationException(l.dn(-975074918));
                }

                this._nestingLevel++;
            }

            return this;
        }

        /// <summary>
        /// 開始訪問，並設置訪問完成後回調
        /// </summary>
        /// <param name="accessFinishedCallback">訪問完成回調</param>
        /// <returns></returns>
        public IDisposable StartAccess(Action accessFinishedCallback)
        {
            using (this._syncRoot.WaitToWrite())
            {
                if (!this.IsReentranceAllowed && this.IsBusyInternal())
                {
                    throw new InvalidOperationException(l.dn(-975074918));
                }

                // Only the first registered callback is kept. If _finishedCallback is already set,
                // the new one is ignored but the level still rises.
                if (this._finishedCallbackWithParam != null)
                {
                    throw new InvalidOperationException(l.dn(-975074980));
                }
                else if (this._finishedCallback == null)
                {
                    this._finishedCallback = accessFinishedCallback;
                }

                this._finishedCallbackWithParam = null;
                // Delegates the busy check and the increment to the parameterless overload, which
                // returns this monitor.
                return this.StartAccess();
            }
        }

        /// <summary>
        /// 開始訪問，並設置訪問完成後回調，以及回調參數。
        /// </summary>
        /// <param name="accessFinishedCallback">訪問完成回調</param>
        /// <param name="param">訪問完成回調參數。</param>
        /// <returns></returns>
        public IDisposable StartAccess(Action<Object> accessFinishedCallback, Object param)
        {
            using (this._syncRoot.WaitToWrite())
            {
                if (!this.IsReentranceAllowed && this.IsBusyInternal())
                {
                    throw new InvalidOperationException(l.dn(-975074918));
                }

                if (this._finishedCallback != null)
                {
                    throw new InvalidOperationException(l.dn(-975074980));
                }
                else if (this._finishedCallbackWithParam == null)
                {
                    this._finishedCallbackWithParam = new Tuple<Action<object>, object>(accessFinishedCallback, param);
                }

                this._finishedCallback = null;
                return this.StartAccess();
            }
        }

        public void FinishAccess()
        {
            using (this._syncRoot.WaitToWrite())
            {
                this._nestingLevel--;
                // A FinishAccess with no open access takes the level from 0 to -1. It is reset to
                // 0 and no callback runs.
                if (this._nestingLevel < 0)
                {
                    this._nestingLevel = 0;
                    return;
                }

                // Example: two StartAccess calls give level 2. The first FinishAccess leaves 1 and
                // runs nothing. The second reaches 0, runs the callback once and clears it, so a
                // later access starts without one.
                if (!this.IsBusyInternal())
                {
                    //callback
                    if (this._finishedCallback != null)
                    {
                        // The callback runs while the write lock is still held.
                        this._finishedCallback();
                        this._finishedCallback = null;
                    }
                    else if (this._finishedCallbackWithParam != null && this._finishedCallbackWithParam.Item1 != null)
                    {
                        this._finishedCallbackWithParam.Item1(this._finishedCallbackWithParam.Item2);
                        this._finishedCallbackWithParam = null;
                    }
                }
            }
        }

        public void ForceFinishAccess()
        {
            using (this._syncRoot.WaitToWrite())
            {
                // Unlike FinishAccess, runs the stored callback whatever the previous level was,
                // even when the monitor was not busy.
                this._nestingLevel = 0;
                if (this._finishedCallback != null)
                {
                    this._finishedCallback();
                    this._finishedCallback = null;
                }
                else if (this._finishedCallbackWithParam != null && this._finishedCallbackWithParam.Item1 != null)
                {
                    this._finishedCallbackWithParam.Item1(this._finishedCallbackWithParam.Item2);
                    this._finishedCallbackWithParam = null;
                }
            }
        }

        #endregion public member function

        #region IDisposable Members

        /// <summary>
        /// IDisposable的實現
        /// </summary>
        public void Dispose()
        {
            // Each using block around StartAccess ends here, so one Dispose undoes one entry.
            this.FinishAccess();
        }

        #endregion
    }
}
