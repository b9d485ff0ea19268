using System.Threading;

namespace MeldeMex
{
	/// <summary>
	/// Delays every file operation on a timer thread to mimic platforms with asynchronous storage.
	/// Callbacks run off the main thread.
	/// </summary>
	public class FileHelperGenericEmulateAsync : FileHelperGeneric
	{
		private int mDelay;
		private bool mIsInitialised;

		/// <summary>
		/// Not ready until the delay has passed, by default one second.
		/// </summary>
		public FileHelperGenericEmulateAsync(string[] registeredFolders, int asyncDelayMs = 1000)
			: base(registeredFolders)
		{
			mDelay = asyncDelayMs;
			new Timer(obj =>
				{
					mIsInitialised = true;
				}, null, mDelay, Timeout.Infinite);
		}

		public override bool isReady()
		{
			return mIsInitialised;
		}

		public override void listFiles(string folder, ListFilesCallback callback)
		{
			new Timer(obj =>
				{
					base.listFiles(folder, callback);
				}, null, mDelay, Timeout.Infinite);
		}

		public override void load(string folder, string filename, LoadCallback callback)
		{
			new Timer(obj =>
			{
				base.load(folder, filename, callback);
			}, null, mDelay, Timeout.Infinite);
		}

		public override void write(string folder, FileOp[] ops, WriteCallback callback)
		{
			new Timer(obj =>
			{
				base.write(folder, ops, callback);
			}, null, mDelay, Timeout.Infinite);
		}
	}
}
