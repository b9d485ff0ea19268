/*
 * Refers to a task by numeric id, caching the task and resolving it through the current
 * TaskManager on the first Value read. Id 0 means no task. A failed lookup, or a cached task that
 * has been destroyed, clears the reference.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	public struct TaskRef : StringSerializable 
	{
		private Task mTask;
		private int mId;

		public TaskRef(Task task)
		{
			if (task != null) {
				mTask = task;
				mId = task.getId();
			} else {
				mTask = null;
				mId = 0;
			}
		}

		public Task Value
		{
			get
			{
				if (mTask == null) {
					if (mId > 0) {
						mTask = TransientSingleton<TaskManager>.CurrentInstance.findById(mId);
						if (mTask == null) {
							mId = 0;
						}
					}
				} else {
					checkValid();
				}

				return mTask;
			}
			
			set
			{
				mTask = value;
				if (value != null) {
					mId = mTask.getId();
				} else {
					mId = 0;
				}
			}
		}
		
		
		#region StringSerializable
		
		public string toString()
		{
			// Writes the stored id without checking for a destroyed task, so a task destroyed
			// since the last Value read is still saved by id.
			return "" + mId;
		}
		
		public void fromString(string str)
		{
			if (!Int32.TryParse(str, out mId)) {
				throw new Exception("String '" + str + "' is not a valid int, trying to deserialize task");
			}
			mTask = null;
		}
		
		#endregion StringSerializable

		private void checkValid()
		{
			if (mTask.isDestroyed()) {
				mTask = null;
				mId = 0;
			}
		}
	}
}
