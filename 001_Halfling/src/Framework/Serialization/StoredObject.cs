/*
 * Keeps a per-type registry that pairs a source object with the object built from it, in a
 * dictionary the caller owns. Both objects are held only through weak references, so the registry
 * never keeps either alive. SaveStoredObject appends a pair under a type. TryGetStoredObject scans
 * that type's list for the first entry whose live source equals the given one, returns the paired
 * object, and prunes entries whose targets have been collected. Both methods lock the dictionary
 * itself, so all access through them is serialized per dictionary.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
    /// <summary>
    /// An object instance associated with a loader object (e.g. Resources.Loader),
    /// for recovery by object savers.
    /// </summary>
    public class StoredObject
    {
        /// <summary>
        /// This is a scratch list for dead entries, because removing from the list inside its own
        /// foreach would throw. It is thread-static because threads locking different dictionaries
        /// can scan at the same time.
        /// </summary>
        [ThreadStatic]
        private static List<StoredObject> _threadDeadList;

        /// <summary>
        /// The .NET object that was loaded by the loaded object. This is purposefully
        /// a WeakReference because the saver may already have the object anyway.
        /// </summary>
        private readonly WeakReference _source;

        /// <summary>
        /// The object that owns the loaded object instance. 
        /// </summary>
        private readonly WeakReference _obj;

        private StoredObject(object source, object obj)
        {
            _source = new WeakReference(source);
            // With a null obj, the entry records only the source, and a later lookup reports found
            // with obj left null.
            if (obj != null) _obj = new WeakReference(obj);
        }

        /// <summary>
        /// Duplicates are not checked: saving the same source twice adds a second entry, and
        /// lookups return whichever comes first.
        /// </summary>
        public static void SaveStoredObject(object obj, Type type, object source,
            Dictionary<Type, List<StoredObject>> storedObjects)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (storedObjects == null)
            {
                throw new ArgumentNullException(nameof(storedObjects));
            }

            lock (storedObjects)
            {
                List<StoredObject> storedObjectArray;
                if (!storedObjects.TryGetValue(type, out storedObjectArray))
                {
                    storedObjectArray = new List<StoredObject>();
                    storedObjects.Add(type, storedObjectArray);
                }

                storedObjectArray.Add(new StoredObject(source, obj));
            }
        }

        public static bool TryGetStoredObject(Type type, object source,
            Dictionary<Type, List<StoredObject>> storedObjects, out object obj)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (storedObjects == null)
            {
                throw new ArgumentNullException(nameof(storedObjects));
            }

            lock (storedObjects)
            {
                obj = null;

                List<StoredObject> storedObjectsArray;
                if (storedObjects.TryGetValue(type, out storedObjectsArray))
                {
                    var deadList = GetDeadList();
                    bool found = false;
                    foreach (var storedObject in storedObjectsArray)
                    {
                        // A null Target means the source was garbage-collected.
                        object storedSource = storedObject._source.Target;
                        if (storedSource == null)
                        {
                            // Garbage, pending removal.
                            deadList.Add(storedObject);
                        }
                        else if (storedSource.Equals(source))
                        {
                            if (storedObject._obj != null)
                            {
                                obj = storedObject._obj.Target;
                                if (obj == null)
                                {
                                    // Garbage, pending removal.
                                    deadList.Add(storedObject);
                                    // The matching entry's object was collected, so the method
                                    // returns false with obj null. Later entries for the same
                                    // source are not scanned.
                                    break;
                                }
                                found = true;
                                break;
                            }
                            found = true;
                            break;
                        }
                    }

                    // Dead entries are removed only after the scan has finished, and only those
                    // met before any break.
                    foreach (var deadObject in deadList)
                    {
                        storedObjectsArray.Remove(deadObject);
                    }
                    // The list is cleared so the next call on this thread starts empty.
                    deadList.Clear();

                    return found;
                }
                return false;
            }
        }

        private static List<StoredObject> GetDeadList()
        {
            // A ThreadStatic field starts null on every thread, so it is created on first use per
            // thread rather than by an initializer.
            if (_threadDeadList == null)
            {
                _threadDeadList = new List<StoredObject>();
            }
            return _threadDeadList;
        }
    }
}
