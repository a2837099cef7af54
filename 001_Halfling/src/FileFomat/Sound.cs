/*
 * Base for every loaded sound, holding the CreationParameters it was built from. A Sound also
 * serves as its own ISoundEffect, with volume and speed built from 1.0 and no filter, so it can be
 * handed to any Play overload that takes an effect. In the editor it shows its duration and a
 * preview button that plays it through App.Audio. CreationParameters compares by file path and
 * streaming mode, so two parameter sets naming the same file and mode are equal.
 */
using System;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.IO;
using Halfling.Serialization;
using System.Reflection;

namespace Halfling.Audio
{
	[TrackMultipleReferences]
	public abstract partial class Sound : ISoundEffect, IDisposable, IEditable
	{
		Sound ISoundEffect.Sound { get { return this; } }

		/// <summary>
		/// Volume and speed ranges both come from the single value 1.0, the normal loudness and
		/// speed that Play describes.
		/// </summary>
		Range<float> ISoundEffect.VolumeRange { get { return (Range<float>)(1.0f); } }

		Range<float> ISoundEffect.SpeedRange { get { return (Range<float>)(1.0f); } }

		FilterParams? ISoundEffect.Filter { get { return null; } }

		protected Sound(CreationParameters createParams)
		{
			// Rejecting null here means CreateParams is set on every constructed sound.
			if (createParams == null) throw new ArgumentNullException("createParams");
			CreateParams = createParams;	
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		
		}

		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			return EditorFormFactor.ExpandableBelowOrPopout;
		}
		
		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			using (gui.InlineLabelLayout("Duration"))
				gui.Label(string.Format("{0:.00} seconds", Duration), QuickWidgetModifiers.TextAlignLeft);

			// Preview goes through the shared App.Audio manager, so it plays in that manager's
			// default group like any Play(ISoundEffect) call.
			if (gui.Button("PREVIEW"))
				App.Audio.Play(this);

			return this;
		}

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
				if (ReferenceEquals(obj, null))
					return false;

				if (ReferenceEquals(this, obj))
					return true;

				// The exact type match means an instance of a derived parameters class never
				// equals a base one, even with the same path and mode.
				if (obj.GetType() != this.GetType())
					return false;

				return Equals((CreationParameters)obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Multiplying the path hash by 397 before the XOR keeps it from cancelling
					// against the mode; a null path contributes 0, leaving only the mode value.
					return ((FilePath != null ? FilePath.GetHashCode() : 0) * 397) ^ (int)StreamingMode;
				}
			}

			public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
			{
				return Equals(cp1, cp2);
			}

			public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
			{
				return !Equals(cp1, cp2);
			}
		}
	}
}
