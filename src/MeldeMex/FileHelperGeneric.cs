/*
 * Implements the file contract synchronously on the local disk, placing every folder under a
 * directory inside the user's personal folder that is named after the product name. Each call does
 * its work and invokes the callback before returning, so isReady is always true and update does
 * nothing. Writes are allowed only into folders given to the constructor, and each save is written
 * to a temporary file that is then moved over the target.
 */
using System;
using System.IO;

namespace MeldeMex
{
	public class FileHelperGeneric : FileHelper
	{
		private static readonly char Slash = Path.DirectorySeparatorChar;
		private readonly string mBasePath;
		private readonly string[] mRegisteredFolders;

		public FileHelperGeneric(string[] fileHelperFolders)
		{
			// Spaces in the product name become underscores before the name goes through
			// Util.lowerCaseToCamelCase; the result names the base directory.
			string appName = Util.lowerCaseToCamelCase(UnityEngine.Application.productName.Replace(" ", "_"));
			mBasePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Slash + appName;
			// Creating the base directory here lets later calls build paths under it without
			// checking first; CreateDirectory does nothing if the directory already exists.
			Directory.CreateDirectory(mBasePath);

			mRegisteredFolders = fileHelperFolders;
		}

		public override bool isReady()
		{
			return true;
		}

		public override void update()
		{
		}

		public override void listFiles(string folder, ListFilesCallback callback)
		{
			// files stays null when the folder does not exist, so callers get null rather than an
			// empty array for a missing folder, while an existing empty folder gives an empty
			// array.
			string[] files = null;

			folder = mBasePath + Slash + folder;
			if (Directory.Exists(folder))
			{
				DirectoryInfo dirInfo = new DirectoryInfo(folder);
				FileInfo[] fileInfos = dirInfo.GetFiles();
				Array.Sort(fileInfos, compareByDate);

				files = new string[fileInfos.Length];
				for (int i = 0; i < fileInfos.Length; ++i)
				{
					files[i] = fileInfos[i].Name;
				}
			}

			callback(files);
		}

		private int compareByDate(FileInfo a, FileInfo b)
		{
			// Negating the comparison reverses it, so the file written most recently sorts first.
			return -a.LastWriteTime.CompareTo(b.LastWriteTime);
		}

		public override void load(string folder, string filename, LoadCallback callback)
		{
			// Unlike write, load and listFiles do not check that the folder is registered.
			string fullPath = mBasePath + Slash + folder + Slash + filename;

			FileOpResult result = FileOpResult.Error;
			byte[] data = null;
			// A missing file gives Error with null data. A read failure on an existing file is not
			// caught, so it propagates out of load and the callback is not called.
			if (File.Exists(fullPath))
			{
				data = File.ReadAllBytes(fullPath);
				result = FileOpResult.Success;
			}

			callback(result, data);
		}

		public override void write(string folder, FileOp[] ops, WriteCallback callback)
		{
			// Throws before any change to the disk if the folder was not passed to the
			// constructor.
			checkFolderIsRegistered(folder);

			folder = mBasePath + Slash + folder;
			Directory.CreateDirectory(folder);

			// success stays true only if every op succeeds. errorMessage keeps only the most
			// recent caught message, so when several saves fail the earlier messages are
			// overwritten.
			bool success = true;
			string errorMessage = null;
			foreach (FileOp op in ops)
			{
				bool opSuccess = false;

				string fullPath = folder + Slash + op.Filename;

				if (op is FileOpSave)
				{
					try
					{
						FileOpSave opSave = (FileOpSave)op;

						string tempPath = fullPath + ".tmp";

						// We cannot write or move files to non existing folders
						Directory.CreateDirectory(Path.GetDirectoryName(fullPath));

						// Create a temp file so that a failure to write or close the stream doesn't corrupt saved games
						File.WriteAllBytes(tempPath, opSave.Data);
						// The old file is deleted first because File.Move fails when the
						// destination already exists; File.Delete does nothing when the file is
						// missing.
						File.Delete(fullPath);
						File.Move(tempPath, fullPath);

						opSuccess = true;
					}
					catch(IOException ex)
					{
						errorMessage = ex.Message;
					}
					catch (UnauthorizedAccessException ex)
					{
						errorMessage = ex.Message;
					}
				}
				else if (op is FileOpDelete)
				{
					// Deleting a missing file counts as success. Exceptions from this delete are
					// not caught.
					File.Delete(fullPath);
					opSuccess = true;
				}
				else
				{
					throw new Exception("Unhandled FileOp type");
				}

				success = success && opSuccess;
			}

			FileOpResult result = success ? FileOpResult.Success : FileOpResult.Error;
			// A null callback is accepted here, unlike in listFiles and load.
			if (callback != null)
			{
				callback(result, errorMessage);
			}
		}

		private void checkFolderIsRegistered(string folder)
		{
			foreach (string registeredFolder in mRegisteredFolders)
			{
				// The comparison is exact and case-sensitive, against names that are relative to
				// the base path.
				if (registeredFolder.Equals(folder))
				{
					return;
				}
			}

			throw new Exception("Folder '" + folder + "' has not been registered");
		}
	}
}
