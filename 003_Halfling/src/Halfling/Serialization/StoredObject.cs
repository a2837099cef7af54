/*
 * Keeps, for each type, a list of weakly held pairs that map a source object to a produced object.
 * A later lookup with an equal source can reuse the result without keeping either object alive.
 * SaveStoredObject appends under a lock on the caller's dictionary. TryGetStoredObject scans under
 * the same lock and prunes entries whose source, or whose matched result, has been collected.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
	public class StoredObject
	{
		/// <summary>
		/// Per-thread scratch list. A ThreadStatic field initializer would run on one thread only,
		/// hence the lazy creation in GetDeadList.
		/// </summary>
		[ThreadStatic]
		private static List<StoredObject> _threadDeadList;

		private readonly WeakReference _source;
		private readonly WeakReference _obj;

		private StoredObject(object source, object obj)
		{
			_source = new WeakReference(source);
			// A null obj is stored with no weak reference, and a lookup then reports found with
			// obj null.
			if (obj != null)
			{
				_obj = new WeakReference(obj);
			}
		}

		public static void SaveStoredObject(object obj, Type type, object source, Dictionary<Type, List<StoredObject>> storedObjects)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}
			if (storedObjects == null)
			{
				throw new ArgumentNullException("storedObjects");
			}

			lock (storedObjects)
			{
				List<StoredObject> list;
				if (!storedObjects.TryGetValue(type, out list))
				{
					list = new List<StoredObject>();
					storedObjects.Add(type, list);
				}
				// Duplicate sources are appended, and lookups return the first live match.
				list.Add(new StoredObject(source, obj));
			}
		}

		public static bool TryGetStoredObject(Type type, object source, Dictionary<Type, List<StoredObject>> storedObjects, out object obj)
		{
			if(type == null)
			{
				throw new ArgumentNullException("type");
			}
			if(source == null)
			{
				throw new ArgumentNullException("source");
			}
			if(storedObjects == null)
			{
				throw new ArgumentNullException("storedObjects");
			}

			lock(storedObjects)
			{
				List<StoredObject> list;
				obj = null;
				bool found;
				if(storedObjects.TryGetValue(type, out list))
				{
					List<StoredObject> deadList = GetDeadList();
					found = false;
					// Removal waits until after the loop because a List cannot change during
					// foreach. Entries after the first match are not examined.
					foreach(StoredObject sobj in list)
					{
						object entrySource = sobj._source.Target;
						if(entrySource == null)
						{
							deadList.Add(sobj);
						}
						else if(entrySource.Equals(source))
						{
							if(sobj._obj != null)
							{
								obj = sobj._obj.Target;
								// A collected result counts as not found, and its entry is pruned.
								if(obj == null)
								{
									deadList.Add(sobj);
									break;
								}
								found = true;
								break;
							}
							found = true;
							break;
						}
					}

					foreach(StoredObject sobj in deadList)
					{
						list.Remove(sobj);
					}
					// Cleared so the per-thread list starts empty on the next lookup.
					deadList.Clear();
					return found;
				}
				return false;
			}
		}

		private static List<StoredObject> GetDeadList()
		{
			if(_threadDeadList == null)
			{
				_threadDeadList = new List<StoredObject>();
			}
			return _threadDeadList;
		}
	}
}
