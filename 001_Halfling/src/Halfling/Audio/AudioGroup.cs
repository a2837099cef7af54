using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

using System;
using System.Collections.Generic;

namespace Halfling.Audio
{
	/// <summary>
	/// A group of audio.
	/// This class can also be inherited to create a complete set of hierarchical audio controls.
	/// </summary>
	public abstract partial class AudioGroup : IDisposable
	{
		#region Public Members
		/// <summary>
		/// The name of this group.
		/// </summary>
		public string Name { get; set; }


		/// <summary>
		/// Gets the <see cref="AudioGroup"/> that owns this instance, or null if this is a root node.
		/// </summary>
		public AudioGroup ParentGroup { get; private set; }

		/// <summary>
		/// Gets all <see cref="AudioGroup"/> instances that are children of this instance.
		/// </summary>
		public IEnumerable<AudioGroup> SubGroups => IterateAndCullSubGroups();
		/// <summary>
		/// Gets all <see cref="SoundInstance">SoundInstances</see> directly contained in this group, but not any subgroups.
		/// </summary>
		public IReadOnlyCollection<SoundInstance> Instances { get; }
		/// <summary>
		/// An enumerator for all <see cref="SoundInstance">SoundInstances</see> in this group, and all subgroups
		/// (direct or indirect), recursively.
		/// </summary>
		public IEnumerable<SoundInstance> AllInstances
		{
			get
			{
				lock (_instancesThreaded)
				{
					foreach (SoundInstance instance in _instancesThreaded)
					{
						yield return instance;
					}
				}

				lock (_subGroupsThreaded)
				{
					foreach (AudioGroup subGroup in IterateAndCullSubGroups())
					{
						foreach (SoundInstance subGroupInstance in subGroup.AllInstances)
						{
							yield return subGroupInstance;
						}
					}
				}
			}
		}
		/// <summary>
		/// The total count of <see cref="SoundInstance">SoundInstances</see> in this group, and all subgroups
		/// (direct or indirect), recursively.
		/// </summary>
		public int AllInstancesCount
		{
			get
			{
				int count = _instancesThreaded.Count;
				lock (_subGroupsThreaded)
				{
					foreach (AudioGroup group in IterateAndCullSubGroups())
					{
						count += group.AllInstancesCount;
					}
				}
				return count;
			}
		}
		#endregion


		protected AudioGroup(string name, AudioGroup parent)
		{
			_subGroupsThreaded = new List<WeakReference<AudioGroup>>();
			_instancesThreaded = new List<SoundInstance>();
			if (name == null) throw new ArgumentNullException(nameof(name));

			Name = name;
			Instances = _instancesThreaded.AsReadOnly();
			if (parent != null)
			{
				ParentGroup = parent;
				_parentGroupReferenceToThis = new WeakReference<AudioGroup>(this);
				lock (ParentGroup._subGroupsThreaded)
				{
					ParentGroup._subGroupsThreaded.Add(_parentGroupReferenceToThis);
				}
			}
		}

		public void Dispose()
		{
			//Dispose of subgroups.
			foreach (AudioGroup subGroup in new List<AudioGroup>(IterateAndCullSubGroups()))
			{
				subGroup.Dispose();
			}

			//Stop all active sounds.
			lock (_instancesThreaded)
			{
				foreach (SoundInstance instance in new List<SoundInstance>(_instancesThreaded))
				{
					instance.Stop();
				}
			}

			//Remove this from the parent's list of groups.
			if (ParentGroup != null)
			{
				lock (ParentGroup._subGroupsThreaded)
				{
					ParentGroup._subGroupsThreaded.Remove(_parentGroupReferenceToThis);
				}
				_parentGroupReferenceToThis = null;
				ParentGroup = null;
			}

			Dispose(true);
		}

		/// <summary>
		/// Invoked after all <see cref="SoundInstance">SoundInstances</see> and subgroups are disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }


		public void PauseAll()
		{
			foreach (SoundInstance instance in AllInstances)
			{
				instance.Paused = true;
			}
		}
		public void ResumeAll()
		{
			foreach (SoundInstance instance in AllInstances)
			{
				instance.Paused = false;
			}
		}
		public void StopAll()
		{
			foreach (SoundInstance instance in new List<SoundInstance>(AllInstances))
			{
				instance.Stop();
			}
		}


		public override string ToString()
		{
			return $"{{{Name}}}";
		}


		#region Internal Interface
		protected void AddInstance(SoundInstance instance)
		{
			lock (_instancesThreaded)
			{
				_instancesThreaded.Add(instance);
			}
		}
		protected void RemoveInstance(SoundInstance instance)
		{
			lock (_instancesThreaded)
			{
				_instancesThreaded.Remove(instance);
			}
		}
		#endregion

		private IEnumerable<AudioGroup> IterateAndCullSubGroups()
		{
			lock (_subGroupsThreaded)
			{
				for (int i = 0; i < _subGroupsThreaded.Count; ++i)
				{
					var group = _subGroupsThreaded[i];
					if (group.TryGetTarget(out AudioGroup agroup))
					{
						yield return agroup;
						continue;
					}

					_subGroupsThreaded.RemoveAt(i--);
					continue;
				}
			}
		}
	}
}
