/*
 * Defines an abstract, callback-based file storage contract: implementations list files, load a
 * file and apply a batch of write operations within a folder, reporting results through delegates
 * rather than return values. A write is described by FileOp objects: a save carries bytes and a
 * delete carries only a name. save and delete are thin wrappers that each send a one-element batch
 * through write.
 */
namespace MeldeMex
{
	public abstract class FileHelper
	{
		public delegate void ListFilesCallback(string[] files);
		public delegate void LoadCallback(FileOpResult result, byte[] data);
		public delegate void WriteCallback(FileOpResult result, string errorMessage);

		public abstract bool isReady();
		public abstract void update(); // Used not by the user of the class, but by the GameApiImplementation itself
		public abstract void listFiles(string folder, ListFilesCallback callback);
		public abstract void load(string folder, string filename, LoadCallback callback);
		/// <summary>
		/// The callback has room for one result and one message, so a whole batch reports a single
		/// outcome; save and delete each pass a batch of one.
		/// </summary>
		public abstract void write(string folder, FileOp[] ops, WriteCallback callback);

		public void save(string folder, string filename, byte[] data, WriteCallback callback)
		{
			write(folder, new FileOp[] { new FileOpSave(filename, data) }, callback);
		}

		public void delete(string folder, string filename, WriteCallback callback)
		{
			write(folder, new FileOp[] { new FileOpDelete(filename) }, callback);
		}
	}

	public abstract class FileOp
	{
		public readonly string Filename;

		protected FileOp(string filename)
		{
			Filename = filename;
		}
	}

	public class FileOpSave : FileOp
	{
		public readonly byte[] Data;

		public FileOpSave(string filename, byte[] data)
			: base(filename)
		{
			Data = data;
		}
	}

	public class FileOpDelete : FileOp
	{
		public FileOpDelete(string filename)
			: base(filename)
		{
		}
	}
}
