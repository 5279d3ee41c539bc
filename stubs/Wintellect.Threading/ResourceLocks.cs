// Stand-in for the Power Threading library's resource locks, which no package registry serves.
// Only what the Cyrarex code calls is here: WaitToRead() and WaitToWrite() return an IDisposable
// that releases the lock. The work is handed on to the framework's ReaderWriterLockSlim, with
// recursion on, so one thread may take a write lock inside a write lock, a read lock inside a
// write lock and a read lock inside a read lock.
using System;
using System.Threading;

namespace Wintellect.Threading.ResourceLocks
{
	public abstract class ResourceLock : IDisposable
	{
		private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public IDisposable WaitToRead()
		{
			_lock.EnterReadLock();
			return new Releaser(_lock.ExitReadLock);
		}

		public IDisposable WaitToWrite()
		{
			_lock.EnterWriteLock();
			return new Releaser(_lock.ExitWriteLock);
		}

		public void Dispose()
		{
			_lock.Dispose();
		}

		private sealed class Releaser : IDisposable
		{
			private Action _release;

			public Releaser(Action release)
			{
				_release = release;
			}

			public void Dispose()
			{
				Action release = Interlocked.Exchange(ref _release, null);
				if (release != null)
					release();
			}
		}
	}

	public sealed class ReaderWriterResourceLock : ResourceLock
	{
	}

	public sealed class OneManyResourceLock : ResourceLock
	{
	}
}
