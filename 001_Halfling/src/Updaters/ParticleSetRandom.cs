/*
 * Fills one particle data channel with random values drawn from a range that also carries the data
 * type. UpdateParticles picks the random source, then switches on the range's type to one typed
 * writer. That writer views the channel through a matching pointer and writes one fresh sample for
 * each particle in the given slice. Through IEditable the editor shows the range itself first,
 * then the rest of the updater's members.
 */
using System;

using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	[SerialDerivedType(TypeName = "SetRandom")]
	public partial class ParticleSetRandom : BaseParticleDataUpdater, IEditable
	{
		[Serialize(Optional = true)]
		public ParticleDataID DataOut { get; set; }

		unsafe protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			// Falls back to App.Rand when no source is set on the updater.
			var r = Rand ?? App.Rand;

			switch(Range.Type)
			{
			// Angle values share float storage, so they go through the float writer and read
			// Range.FloatRange.
			case ParticleDataType.Angle:
			case ParticleDataType.Float:
				DoFloat(state, r, startIndex, count);
				break;
			case ParticleDataType.Vector2D:
				DoVector2D(state, r, startIndex, count);
				break;
			case ParticleDataType.Vector3D:
				DoVector3D(state, r, startIndex, count);
				break;
			// Color shares the four-float layout of Vector4D and is sampled from Vector4DRange.
			case ParticleDataType.Color:
			case ParticleDataType.Vector4D:
				DoVector4DColor(state, r, startIndex, count);
				break;
			case ParticleDataType.Int:
				DoInt(state, r, startIndex, count);
				break;
			case ParticleDataType.IntVector2D:
				DoIntVector2D(state, r, startIndex, count);
				break;
			case ParticleDataType.IntVector3D:
				DoIntVector3D(state, r, startIndex, count);
				break;
			case ParticleDataType.IntVector4D:
				DoIntVector4D(state, r, startIndex, count);
				break;
			// Any other type has no writer and throws before any particle is changed.
			default:
				throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Each writer asks the state for the DataOut channel as its own type and offsets the
		/// pointer by startIndex, so index i is particle startIndex + i. Nothing here checks that
		/// the slice lies inside the channel.
		/// </summary>
		unsafe void DoFloat(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (float*) state.GetParticleData(DataOut, ParticleDataType.Float) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.Single(Range.FloatRange);
		}
		unsafe void DoVector2D(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (Vector2D*) state.GetParticleData(DataOut, ParticleDataType.Vector2D) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.Vector2D(Range.Vector2DRange);
		}
		unsafe void DoVector3D(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (Vector3D*) state.GetParticleData(DataOut, ParticleDataType.Vector3D) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.Vector3D(Range.Vector3DRange);
		}
		unsafe void DoVector4DColor(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (Vector4D*) state.GetParticleData(DataOut, ParticleDataType.Vector4D) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.Vector4D(Range.Vector4DRange);
		}
		unsafe void DoInt(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (int*) state.GetParticleData(DataOut, ParticleDataType.Int) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.Int32(Range.IntRange);
		}
		unsafe void DoIntVector2D(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (IntVector2D*) state.GetParticleData(DataOut, ParticleDataType.IntVector2D) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.IntVector2D(Range.IntVector2DRange);
		}
		unsafe void DoIntVector3D(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (IntVector3D*) state.GetParticleData(DataOut, ParticleDataType.IntVector3D) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.IntVector3D(Range.IntVector3DRange);
		}
		unsafe void DoIntVector4D(ParticleSystemState state, Rand r, int startIndex, int count)
		{
			var ptr = (IntVector4D*) state.GetParticleData(DataOut, ParticleDataType.IntVector4D) + startIndex;
			for(int i = 0; i < count; ++i)
				ptr[i] = r.IntVector4D(Range.IntVector4DRange);
		}


		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
		{
			return ef.GetEditorFormFactor(GetType(), member, this, curPath, flags);
		}

		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
		{
			// The editor's result replaces Range, under a child path ending in /Range, so a change
			// to the range or its type takes effect on the next update. The remaining members are
			// then drawn in place with contentsOnly set.
			Range = (FlexRange) ef.OnEditorGui(gui, typeof(FlexRange), null, Range, curPath + "/Range", flags);
			ef.OnEditorGui(gui, GetType(), member, this, curPath, flags, contentsOnly: true);
			// Returns this same instance, changed in place, as the edited value.
			return this;
		}
	}
}
