/*
 * Puts an artificial delay in front of the disk implementation. Each call schedules a one-shot
 * timer, and when the delay elapses the timer runs the synchronous base operation on a thread-pool
 * thread, so callbacks arrive off the calling thread. The constructor also starts a timer, and
 * isReady stays false until that first delay has passed.
 */
using System.Collections.Generic;
using System.Threading;

namespace MeldeMex
{
	public class FileHelperGenericEmulateAsync : FileHelperGeneric
	{
		private int mDelay;
		private bool mIsInitialised;
		/// <summary>
		/// Keeps every pending timer referenced until it fires. The set is locked because release
		/// runs on timer threads.
		/// </summary>
		private readonly HashSet<Timer> mTimers = new HashSet<Timer>();

		private void hold(Timer timer)
		{
			lock (mTimers) { mTimers.Add(timer); }
			// Timers are created stopped and are started only after being added to the set; an
			// Infinite period makes each one fire once.
			timer.Change(mDelay, Timeout.Infinite);
		}

		private void release(Timer timer)
		{
			lock (mTimers) { mTimers.Remove(timer); }
			timer.Dispose();
		}

		public FileHelperGenericEmulateAsync(string[] registeredFolders, int asyncDelayMs = 1000)
			: base(registeredFolders)
		{
			mDelay = asyncDelayMs;
			Timer timer = null;
			timer = new Timer(obj =>
				{
					// The captured timer variable is assigned before hold starts the timer, so it
					// is set when the callback runs; the timer is disposed before the work is
					// done.
					release(timer);
					mIsInitialised = true;
				}, null, Timeout.Infinite, Timeout.Infinite);
			hold(timer);
		}

		public override bool isReady()
		{
			return mIsInitialised;
		}

		public override void listFiles(string folder, ListFilesCallback callback)
		{
			Timer timer = null;
			timer = new Timer(obj =>
				{
					release(timer);
					base.listFiles(folder, callback);
				}, null, Timeout.Infinite, Timeout.Infinite);
			hold(timer);
		}

		public override void load(string folder, string filename, LoadCallback callback)
		{
			Timer timer = null;
			timer = new Timer(obj =>
			{
				release(timer);
				base.load(folder, filename, callback);
			}, null, Timeout.Infinite, Timeout.Infinite);
			hold(timer);
		}

		public override void write(string folder, FileOp[] ops, WriteCallback callback)
		{
			Timer timer = null;
			timer = new Timer(obj =>
			{
				release(timer);
				base.write(folder, ops, callback);
			}, null, Timeout.Infinite, Timeout.Infinite);
			hold(timer);
		}
	}
}
