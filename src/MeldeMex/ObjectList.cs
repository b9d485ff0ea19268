/*
 * Gathers Unity objects so that one destroy call removes them all, and lets callers read them back
 * by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	public class ObjectList<T> where T : Object
	{
		private List<T> mList = new List<T>();
		// --------------------------------------------------
		
		public ObjectList()
		{
		}
		
		public void add(T obj)
		{
			mList.Add(obj);
		}
		
		public void add(T[] objs)
		{
			for(int i = 0, cnt = objs.Length; i < cnt; i++)
				mList.Add(objs[i]);
		}
		
		public void destroy()
		{
			// Unity defers Object.Destroy until after the current frame's update.
			for(int i = 0, cnt = mList.Count; i < cnt; i++)
				Object.Destroy(mList[i]);
		}

		public int getObjectCount()
		{
			return mList.Count;
		}

		public T getObject(int i)
		{
			return mList[i];
		}
	}
}
