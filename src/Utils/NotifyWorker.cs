using System.ComponentModel;
using System.Threading;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Delegates;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.Utils
{
	/// <summary>
	/// Work run on a pool thread by Execute; DoExecute ends by posting its result, which raises
	/// WorkComplete on the caller's synchronization context (a pool thread when it has none).
	/// </summary>
	public abstract class NotifyWorker : INotifyWorker
	{
		private AsyncOperation operation;

		public event NotifyWorkCompleteHandler WorkComplete;

		public string Caption
		{
			get { return GetCaption(); }
		}

		/// <summary>
		/// The [ClassDescriptionRes] text of the worker.
		/// </summary>
		protected virtual string GetCaption()
		{
			return Element.ClassDescription(GetType());
		}

		protected abstract void DoExecute();

		public void Execute()
		{
			operation = AsyncOperationManager.CreateOperation(null);
			ThreadPool.QueueUserWorkItem(delegate { DoExecute(); });
		}

		protected void Post(NotifyWorkCompleteArgs args)
		{
			operation.PostOperationCompleted(delegate
				{
					var handler = WorkComplete;
					if (handler != null)
						handler(this, args);
				}, null);
		}
	}
}
