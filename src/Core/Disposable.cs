/*
 * Implements IDisposable so that subclasses release their resources by overriding Free. Dispose
 * runs Free only if the object is not yet disposed, and checks this again under a lock on
 * SyncRoot. The finalizer does not call Free.
 */
using System;
using System.ComponentModel;
using Quest.MaintenancePlan.Interfaces.Loggining;

namespace Quest.MaintenancePlan.PL.Core
{
	[Serializable]
	public abstract class Disposable : MarshalByRefObject, IDisposable
	{
		public const string Empty = "";

		protected bool Disposed { get; private set; }

		/// <summary>
		/// Subclasses can override this to share a lock object with other instances.
		/// </summary>
		protected virtual object GetSyncRoot()
		{
			return _syncRoot;
		}

		[Browsable(false)]
		public object SyncRoot
		{
			get { return GetSyncRoot(); }
		}

		private readonly object _syncRoot = new object();

		protected virtual void Free()
		{
			LogManager.Log.DebugFormat("{0}.Free()", GetType());
		}

		/// <summary>
		/// Dispose(false) does nothing, so Free never runs during finalization.
		/// </summary>
		~Disposable()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			LogManager.Log.DebugFormat("{0}.IDisposable.Dispose()", GetType());

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The Disposed flag is set only after Free returns. If Free throws, a later Dispose
			// call tries again.
			if (disposing && !Disposed)
				lock (SyncRoot)
				{
					if (!Disposed)
					{
						Free();
						Disposed = true;
					}
				}
		}
	}
}
