using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Serialization
{
	/// <summary>
	/// State shared by the nested calls of one serialization operation on a thread: objects met more than once
	/// (TrackMultipleReferences) and custom values that serializers pass down. It lives from the outermost
	/// BeginOperation to the matching EndOperation.
	/// </summary>
	public sealed class SerialState : IDisposable
	{
		[ThreadStatic]
		private static SerialState t_current;

		private int _depth;
		private readonly Dictionary<object, object> _trackedSources = new Dictionary<object, object>(new ReferenceComparer());
		private readonly Dictionary<object, object> _trackedObjects = new Dictionary<object, object>();
		private readonly Dictionary<string, object> _customObjects = new Dictionary<string, object>();

		private SerialState()
		{ }

		/// <summary>The state of the operation running on this thread, or null.</summary>
		public static SerialState Current => t_current;

		/// <summary>Starts an operation (or a nested part of the running one) and returns its state.</summary>
		public static SerialState BeginOperation()
		{
			if (t_current == null)
				t_current = new SerialState();
			t_current._depth++;
			return t_current;
		}

		/// <summary>Ends the innermost operation; the state is dropped when the outermost one ends.</summary>
		public static void EndOperation()
		{
			SerialState state = t_current;
			if (state == null)
				throw new InvalidOperationException("EndOperation() without BeginOperation().");
			if (--state._depth == 0)
				t_current = null;
		}

		public void Dispose()
		{
			EndOperation();
		}

		#region Writing

		public bool TryGetTrackedSource(object obj, out object trackingKey)
		{
			if (obj == null)
			{
				trackingKey = null;
				return false;
			}
			return _trackedSources.TryGetValue(obj, out trackingKey);
		}

		public void TrackSource(object obj, object trackingKey)
		{
			if (obj != null)
				_trackedSources[obj] = trackingKey;
		}

		#endregion

		#region Reading

		public bool TryGetTrackedObject(object trackingKey, Type type, out object obj)
		{
			if (trackingKey != null && _trackedObjects.TryGetValue(trackingKey, out obj) && (obj == null || type.IsInstanceOfType(obj)))
				return true;
			obj = null;
			return false;
		}

		public void TrackObject(object trackingKey, object obj)
		{
			if (trackingKey != null)
				_trackedObjects[trackingKey] = obj;
		}

		#endregion

		#region Custom objects

		public void SetCustomObject(string name, object value)
		{
			_customObjects[name] = value;
		}

		public bool TryGetCustomObject(string name, out object value)
		{
			return _customObjects.TryGetValue(name, out value);
		}

		public object GetCustomObject(string name)
		{
			return _customObjects.TryGetValue(name, out object value) ? value : null;
		}

		#endregion

		private class ReferenceComparer : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}
	}
}
