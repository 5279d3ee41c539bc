using System;
using System.Threading;
using System.Timers;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Thread safe version of Timer support early termination of timer interval and restarting with early ablilty.
    /// </summary>
    public class SafeTimer : IDisposable
    {
        private object m_state;
        private Action<object> m_timerCallback;
        private System.Timers.Timer m_timer;

        /// <summary>
        /// Constructs thread-safe timer that can be restarted, stoped, and otherwise dynamically managed
        /// 
        /// </summary>
        /// <param name="timerCallback">Callback to be called after timerInterval has elapsed</param>
        /// <param name="state">Object to be passed back into callback function</param>
        /// <param name="timerInterval">Interval after which timerCallback will fire</param>
        public SafeTimer(Action<object> timerCallback, object state, long timerInterval)
        {
            if (timerCallback == null)
            {
                throw new ArgumentNullException("timerCallback");
            }

            m_state = state;
            m_timerCallback = timerCallback;
            // The interval is in milliseconds. System.Timers.Timer throws if it is zero or
            // negative.
            m_timer = new System.Timers.Timer(timerInterval);
            // AutoReset makes the callback repeat every interval until Stop or Dispose. Elapsed
            // runs on a thread-pool thread, so callbacks can overlap if one runs longer than the
            // interval.
            m_timer.AutoReset = true;
            m_timer.Elapsed += new ElapsedEventHandler(TimerElapsed);
        }
        /// <summary>
        /// Allows you to set the interval through this interface wrapper 
        /// </summary>
        /// <param name="interval">The interval to set</param>
        public void SetInterval(double interval)
        {
            // After Dispose, m_timer is null and every control method does nothing.
            if (m_timer != null)
            {
                m_timer.Interval = interval;
            }
        }
        /// <summary>
        /// Starts the timer control or resumes a previously paused timer.
        /// </summary>
        /// <param name="fireNow">if true it will fire the callback immediately after starting it</param>
        public void Start(bool fireNow = false)
        {
            if (m_timer != null)
            {
                m_timer.Start();
                // When fireNow is set, the callback runs synchronously on the caller's thread. A
                // timer tick can run it at the same time on another thread.
                if (fireNow)
                    OnExecute();
            }
        }
         /// <summary>
        /// Stops the timer control 
        /// </summary>
        public void Stop()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
            }
        }
        /// <summary>
        /// Resets the timer
        /// </summary>
        /// <param name="fireNow">if true it will fire the callback immediately</param>
        public void Restart(bool fireNow = false)
        {
            if (m_timer != null)
            {
                // Stop then Start restarts the countdown, so the next tick comes a full interval
                // from now.
                m_timer.Stop();
                m_timer.Start();
                if (fireNow)
                    OnExecute();
            }
        }
        /// <summary>
        /// Callback for m_timer.Elapsed
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            OnExecute();
        }
        /// <summary>
        /// Executes the callback
        /// </summary>
        private void OnExecute()
        {
            try
            {
                // A tick already queued when Dispose ran finds no callback and does nothing.
                Action<object> callback = m_timerCallback;
                if (callback != null)
                    callback(m_state);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Implements the dispose pattern to free resources associated with the timer
        /// </summary>
        public void Dispose()
        {
            if (m_timer != null)
            {
                // The handler is detached before disposal so no further callback uses the cleared
                // fields.
                m_timer.Stop();
                m_timer.Elapsed -= TimerElapsed;
                m_timer.Dispose();
                m_timer = null;
            }
            m_state = null;
            m_timerCallback = null;
        }
    }
}
