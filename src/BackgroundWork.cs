using System;
using System.Threading;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Work that runs on a thread of its own, for example to get a single-threaded apartment for
	/// Windows Forms. Run starts the thread and returns when the work is done.
	/// </summary>
	internal abstract class BackgroundWork
	{
		private bool _requireSta;

		/// <summary>
		/// Asks for the thread to be a single-threaded apartment.
		/// </summary>
		protected void RequireSta(bool value)
		{
			_requireSta = value;
		}

		/// <summary>
		/// Runs Work on a new thread and waits for it to end.
		/// </summary>
		public void Run()
		{
			Thread thread = new Thread(new ThreadStart(Work));
			if(_requireSta) thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
		}

		/// <summary>
		/// The work to do.
		/// </summary>
		protected abstract void Work();
	}
}
