/*
 * Maps a per-particle float input onto a typed output buffer as min + t × (max − min), with the
 * endpoints taken from Range and swapped when Invert is set. UpdateParticles fetches the input
 * stream once, then dispatches on Range.Type to one of eight helpers. Each helper fetches its own
 * output pointer, works out the start and span once, and fills count elements from startIndex.
 * Float and Angle share the float path, and Vector4D and Color share the four-component path. The
 * editor draws Range first, then the object as a whole.
 */
using System;
using System.Numerics;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true), SerialDerivedType(TypeName = "Lerp")]
	public class ParticleLerp : BaseParticleDataUpdater, IEditable
	{
		[Serialize(Optional = true)]
		public ParticleDataID LerpIn { get; set; }
		[Serialize(Optional = true)]
		public ParticleDataID DataOut { get; set; }

		[Serialize(Optional = true)]
		public FlexRange Range { get; set; }

		[Serialize(Optional = true)]
		public bool Invert { get; set; }

		protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			// Input and output pointers are both offset by startIndex and indexed from 0 to count
			// − 1 with no bounds checks, so startIndex + count must stay within both buffers.
			var lerpIn = (float*) state.GetParticleData(LerpIn, ParticleDataType.Float) + startIndex;
			// The output buffer is requested with the type each helper names, not with Range.Type:
			// an Angle range writes into a Float buffer and a Color range into a Vector4D buffer.
			switch (Range.Type)
			{
				case ParticleDataType.Float:
				case ParticleDataType.Angle:
					DoFloat(state, lerpIn, startIndex, count);
					break;
				case ParticleDataType.Vector2D:
					DoVector2D(state, lerpIn, startIndex, count);
					break;
				case ParticleDataType.Vector3D:
					DoVector3D(state, lerpIn, startIndex, count);
					break;
				case ParticleDataType.Vector4D:
				case ParticleDataType.Color:
					DoVector4DColor(state, lerpIn, startIndex, count);
					break;
				case ParticleDataType.Int:
					DoInt(state, lerpIn, startIndex, count);
					break;
				case ParticleDataType.IntVector2D:
					DoIntVector2D(state, lerpIn, startIndex, count);
					break;
				case ParticleDataType.IntVector3D:
					DoIntVector3D(state, lerpIn, startIndex, count);
					break;
				case ParticleDataType.IntVector4D:
					DoIntVector4D(state, lerpIn, startIndex, count);
					break;
				default:
					// Any other range type throws before anything is written.
					throw new ArgumentOutOfRangeException();
			}
		}

		private unsafe void DoFloat(ParticleSystemState state, float* t, int startIndex, int count)
		{
			// int and float are both 4 bytes, so offsetting through int* lands on the same element
			// as offsetting a float*.
			var outData = (float*) ((int*) state.GetParticleData(DataOut, ParticleDataType.Float) + startIndex);
			float min, range;
			// Inverting starts at Max with a negative span: for Min 2, Max 10 and t 0.25, the
			// normal result is 2 + 0.25 × 8 = 4 and the inverted one is 10 + 0.25 × −8 = 8.
			// Nothing clamps t, so inputs outside 0..1 extrapolate past the endpoints.
			if (Invert)
			{
				min = Range.FloatRange.Max;
				range = Range.FloatRange.Min - Range.FloatRange.Max;
			}
			else
			{
				min = Range.FloatRange.Min;
				range = Range.FloatRange.Max - Range.FloatRange.Min;
			}
			
			for (var i = 0; i < count; i++)
			{
				outData[i] = min + t[i] * range;
			}
		}

		private unsafe void DoVector2D(ParticleSystemState state, float* t, int startIndex, int count)
		{
			var outData = (Vector2*) state.GetParticleData(DataOut, ParticleDataType.Vector2D) + startIndex;
			Vector2 min, range;
			if (Invert)
			{
				// The geometry vectors are converted to System.Numerics vectors so the loop's
				// scale-and-add runs on Vector2 arithmetic.
				min = (Vector2) Range.Vector2DRange.Max;
				range = (Vector2) (Range.Vector2DRange.Min - Range.Vector2DRange.Max);
			}
			else
			{
				min = (Vector2) Range.Vector2DRange.Min;
				range = (Vector2) (Range.Vector2DRange.Max - Range.Vector2DRange.Min);
			}
			for (var i = 0; i < count; i++)
			{
				outData[i] = min + range * t[i];
			}
		}

		private unsafe void DoVector3D(ParticleSystemState state, float* t, int startIndex, int count)
		{
			var outData = (Vector3*) state.GetParticleData(DataOut, ParticleDataType.Vector3D) + startIndex;
			Vector3 min, range;
			if (Invert)
			{
				min = (Vector3) Range.Vector3DRange.Max;
				range = (Vector3) (Range.Vector3DRange.Min - Range.Vector3DRange.Max);
			}
			else
			{
				min = (Vector3) Range.Vector3DRange.Min;
				range = (Vector3) (Range.Vector3DRange.Max - Range.Vector3DRange.Min);
			}
			
			for (var i = 0; i < count; i++)
			{
				outData[i] = min + range * t[i];
			}
		}

		private unsafe void DoVector4DColor(ParticleSystemState state, float* t, int startIndex, int count)
		{
			// Color ranges also take their endpoints from Vector4DRange and write into a Vector4D
			// buffer.
			var outData = (Vector4*) state.GetParticleData(DataOut, ParticleDataType.Vector4D) + startIndex;
			Vector4 min, range;
			if (Invert)
			{
				min = (Vector4) Range.Vector4DRange.Max;
				range = (Vector4) (Range.Vector4DRange.Min - Range.Vector4DRange.Max);
			}
			else
			{
				min = (Vector4) Range.Vector4DRange.Min;
				range = (Vector4) (Range.Vector4DRange.Max - Range.Vector4DRange.Min);
			}
			
			for (var i = 0; i < count; i++)
			{
				outData[i] = min + range * t[i];
			}
		}

		private unsafe void DoInt(ParticleSystemState state, float* t, int startIndex, int count)
		{
			var outData = (int*) state.GetParticleData(DataOut, ParticleDataType.Int) + startIndex;
			int min, range;
			if (Invert)
			{
				min = Range.IntRange.Max;
				range = Range.IntRange.Min - Range.IntRange.Max;
			}
			else
			{
				min = Range.IntRange.Min;
				range = Range.IntRange.Max - Range.IntRange.Min;
			}
			for (var i = 0; i < count; i++)
			{
				// The cast truncates toward zero: Min 0, Max 10 and t 0.99 give 9.9 and so 9,
				// which reaches 10 only at t = 1. Inverted, the same t gives 10 + (int)(−9.9) = 10
				// − 9 = 1.
				outData[i] = min + (int) (range * t[i]);
			}
		}

		private unsafe void DoIntVector2D(ParticleSystemState state, float* t, int startIndex, int count)
		{
			var outData = (IntVector2D*) state.GetParticleData(DataOut, ParticleDataType.IntVector2D) + startIndex;
			IntVector2D min, range;
			if (Invert)
			{
				min = Range.IntVector2DRange.Max;
				range = Range.IntVector2DRange.Min - Range.IntVector2DRange.Max;
			}
			else
			{
				min = Range.IntVector2DRange.Min;
				range = Range.IntVector2DRange.Max - Range.IntVector2DRange.Min;
			}
			for (var i = 0; i < count; i++)
			{
				// The integer span is scaled as a floating-point vector and converted back before
				// min is added, so rounding follows the IntVector2D conversion; the 3D and 4D
				// helpers work the same way.
				outData[i] = min + (IntVector2D) ((Vector2D) range * t[i]);
			}
		}

		private unsafe void DoIntVector3D(ParticleSystemState state, float* t, int startIndex, int count)
		{
			var outData = (IntVector3D*) state.GetParticleData(DataOut, ParticleDataType.IntVector3D) + startIndex;
			IntVector3D min, range;
			if (Invert)
			{
				min = Range.IntVector3DRange.Max;
				range = Range.IntVector3DRange.Min - Range.IntVector3DRange.Max;
			}
			else
			{
				min = Range.IntVector3DRange.Min;
				range = Range.IntVector3DRange.Max - Range.IntVector3DRange.Min;
			}
			for (var i = 0; i < count; i++)
			{
				outData[i] = min + (IntVector3D) ((Vector3D) range * t[i]);
			}
		}

		private unsafe void DoIntVector4D(ParticleSystemState state, float* t, int startIndex, int count)
		{
			var outData = (IntVector4D*) state.GetParticleData(DataOut, ParticleDataType.IntVector4D) + startIndex;
			IntVector4D min, range;
			if (Invert)
			{
				min = Range.IntVector4DRange.Max;
				range = Range.IntVector4DRange.Min - Range.IntVector4DRange.Max;
			}
			else
			{
				min = Range.IntVector4DRange.Min;
				range = Range.IntVector4DRange.Max - Range.IntVector4DRange.Min;
			}
			
			for (var i = 0; i < count; i++)
			{
				outData[i] = min + (IntVector4D) ((Vector4D) range * t[i]);
			}
		}

		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member,
			string curPath, EditorFlags flags) =>
			ef.GetEditorFormFactor(GetType(), member, this, curPath, flags);

		object IEditable.OnEditorGui(Gui.Quick.QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member,
			string curPath, EditorFlags flags)
		{
			// Range is edited through the FlexRange editor first and the result is stored back in
			// the property. The factory's general editor for this type then draws the object.
			Range = (FlexRange) ef.OnEditorGui(gui, typeof(FlexRange), null, Range, curPath + "/Range", flags);
			ef.OnEditorGui(gui, GetType(), member, this, curPath, flags, false, true);
			return this;
		}
	}
}
