using System;
using System.Windows;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Typed base of the weak event managers: one manager of each TManager type exists per
    /// dispatcher, and a subclass only hooks and unhooks DeliverEvent on one event of TSource.
    /// </summary>
    public abstract class WeakEventManagerBase<TManager, TSource> : WeakEventManager
        where TManager : WeakEventManagerBase<TManager, TSource>, new()
        where TSource : class
    {
        public static void AddListener(TSource source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(TSource source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected abstract void StartListening(TSource source);

        protected abstract void StopListening(TSource source);

        protected sealed override void StartListening(object source)
        {
            StartListening((TSource)source);
        }

        protected sealed override void StopListening(object source)
        {
            StopListening((TSource)source);
        }

        private static TManager CurrentManager
        {
            get
            {
                Type managerType = typeof(TManager);
                TManager manager = GetCurrentManager(managerType) as TManager;
                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
    }
}
