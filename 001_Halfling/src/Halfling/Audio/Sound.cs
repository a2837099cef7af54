/*
 * Base for playable sounds, holding the file path and streaming mode it was created from. It also
 * serves as its own ISoundEffect, with volume and speed ranges built from 1f and no filter, so a
 * bare Sound can be passed wherever an effect is taken. It draws an editor panel that shows its
 * duration and has a button that plays it through App.Audio.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.IO;
using Halfling.Math;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Audio
{
	/// <summary>
	///   Represents a sound that can be played.
	/// </summary>
	[TrackMultipleReferences]
	public abstract partial class Sound : IDisposable, ISoundEffect, IEditable
	{
		Sound ISoundEffect.Sound => this;

		Range<float> ISoundEffect.VolumeRange => (Range<float>)1f;

		Range<float> ISoundEffect.SpeedRange => (Range<float>)1f;

		FilterParams? ISoundEffect.Filter => null;

		/// <summary>
		///   Initializes the Sound.
		/// </summary>
		/// <exception cref="ArgumentNullException">createParams is null.</exception>
		protected Sound(CreationParameters createParams)
		{
			if(createParams == null) { throw new ArgumentNullException(nameof(createParams)); }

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
			using(gui.InlineLabelLayout("Duration"))
			{
				gui.Label($"{Duration:.00} seconds", QuickWidgetModifiers.TextAlignLeft);
			}

			if(gui.Button("PREVIEW"))
			{
				App.Audio.Play(this);
			}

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
				if(other is null) { return false; }
				if(ReferenceEquals(this, other)) { return true; }
				// Paths compare through object.Equals, so two null paths match.
				return object.Equals(FilePath, other.FilePath) && StreamingMode == other.StreamingMode;
			}

			public override bool Equals(object obj)
			{
				if(obj is null) { return false; }
				if(ReferenceEquals(this, obj)) { return true; }
				// The exact-type check keeps a derived parameter object from equaling a base one.
				if(obj.GetType() != GetType()) { return false; }
				return Equals((CreationParameters)obj);
			}

			public override int GetHashCode()
			{
				// A null path hashes as 0. The path hash is multiplied by 397 before the XOR with
				// the mode, since * binds tighter than ^.
				return (FilePath?.GetHashCode() ?? 0) * 397 ^ (int)StreamingMode;
			}

			public static bool operator ==(CreationParameters cp1, CreationParameters cp2)
			{
				// object.Equals handles nulls: two nulls are equal, and one null against a
				// non-null is not.
				return object.Equals(cp1, cp2);
			}

			public static bool operator !=(CreationParameters cp1, CreationParameters cp2)
			{
				return !object.Equals(cp1, cp2);
			}
		}
	}
}
