using System;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.IO;
using Halfling.Serialization;

namespace Halfling.Audio
{
	/// <summary>
	/// An object representing a Sound.
	/// </summary>
	[DeserializeOnceAndSave]
	public abstract partial class Sound : IDisposable, IEditable, ISoundEffect
	{
		#region Properties
		/// <summary>
		/// The Sound (being itself).
		/// </summary>
		Sound ISoundEffect.Sound { get { return this; } }

		/// <summary>
		/// Volume ranges from 0.0 to 2.0.
		/// </summary>
		Range<float> ISoundEffect.VolumeRange { get { return new Range<float>(1.0f); } }

		/// <summary>
		/// Speed ranges from 0.0 to ∞.
		/// </summary>
		Range<float> ISoundEffect.SpeedRange { get { return new Range<float>(1.0f); } }
		#endregion

		protected Sound(CreationParameters createParams)
		{
			if (createParams == null)
				throw new ArgumentNullException("createParams");

			CreateParams = createParams;
		}
		/// <summary>
		/// Disposes of the sound.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes of the sound. Releases all unmanaged resources, and all managed resources if disposing is true.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed of as well as unmanaged resources. False if only unmanaged resources should be disposed of.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		#region IEditable
		/// <summary>
		/// Returns the preferred form factor of the editor for this type.
		/// </summary>
		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			return EditorFormFactor.ExpandableBelowOrPopout;
		}

		/// <summary>
		/// Returns the value of this object after the End of Gui call occurs.
		/// <p/>Also allows the object to display its own widgets.
		/// </summary>
		/// <param name="gui">The QuickGui instance to create widgets with.</param>
		/// <param name="ef">The EditorFactory object that calls the OnEditorGui method.</param>
		/// <returns>The value of this object after the End of Gui call occurs.</returns>
		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			using (gui.InlineLabelLayout("Duration"))
			{
				gui.Label(string.Format("{0:.00} seconds", Duration), QuickWidgetModifiers.TextAlignLeft);
			}

			if (gui.Button("PREVIEW"))
			{
				App.Audio.Play(this);
			}

			return this;
		}
		#endregion

		#region CreationParameters
		/// <summary>
		/// Parameters used in the creation of the sound.
		/// </summary>
		public partial class CreationParameters
		{
			public CreationParameters(AbsolutePath filePath, StreamingMode streamingMode)
			{
				FilePath = filePath;
				StreamingMode = streamingMode;
			}

			public bool Equals(CreationParameters other)
			{
				if (ReferenceEquals(other, null))
					return false;
				if (ReferenceEquals(this, other))
					return true;
				return Equals(FilePath, other.FilePath) && StreamingMode == other.StreamingMode;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				if (obj.GetType() != this.GetType())
					return false;
				return Equals((CreationParameters)obj);
			}

			public override int GetHashCode()
			{
				return ((FilePath != null ? FilePath.GetHashCode() : 0) * 397) ^ (int)StreamingMode;
			}

			public static bool operator == (CreationParameters cp1, CreationParameters cp2)
			{
				return Object.Equals(cp1, cp2);
			}
			public static bool operator != (CreationParameters cp1, CreationParameters cp2)
			{
				return !Object.Equals(cp1, cp2);
			}
		}
		#endregion
	}
}
