/*
 * Writes one constant into a particle data channel for every particle in the slice. The constant
 * is held in a value that also names its data type. UpdateParticles switches on that type, views
 * the DataOut channel through a matching pointer and fills the slice. Through IEditable the editor
 * shows the value first, then the other members.
 */
using System;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	[SerialDerivedType(TypeName = "SetValue")]
	public partial class ParticleSetValue : BaseParticleDataUpdater, IEditable
	{
		[Serialize(Optional = true)]
		public ParticleDataID DataOut { get; set; }
		
		unsafe protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			// The type comes from Value, not from the channel, so Value's type decides which
			// element type DataOut is requested as and written with.
			switch(Value.Type)
			{
			// Angle is stored as a float, so it reads FloatValue and writes through the float
			// view.
			case ParticleDataType.Angle:
			case ParticleDataType.Float:
				// Each branch reads the value once before its loop, so every particle in the slice
				// gets the same copy.
				var f = Value.FloatValue;
				var fPtr = ((float*) state.GetParticleData(DataOut, ParticleDataType.Float)) + startIndex;
				for(int i = 0; i < count; ++i)
					fPtr[i] = f;
				break;
			case ParticleDataType.Vector2D:
				var v2d = Value.Vector2DValue;
				var v2dPtr = ((Vector2D*) state.GetParticleData(DataOut, ParticleDataType.Vector2D)) + startIndex;
				for(int i = 0; i < count; ++i)
					v2dPtr[i] = v2d;
				break;
			case ParticleDataType.Vector3D:
				var v3d = Value.Vector3DValue;
				var v3dPtr = ((Vector3D*) state.GetParticleData(DataOut, ParticleDataType.Vector3D)) + startIndex;
				for(int i = 0; i < count; ++i)
					v3dPtr[i] = v3d;
				break;
			// Color uses the Vector4D layout and reads Vector4DValue.
			case ParticleDataType.Color:
			case ParticleDataType.Vector4D:
				var v4d = Value.Vector4DValue;
				var v4dPtr = ((Vector4D*) state.GetParticleData(DataOut, ParticleDataType.Vector4D)) + startIndex;
				for(int i = 0; i < count; ++i)
					v4dPtr[i] = v4d;
				break;
			case ParticleDataType.Int:
				var iVal = Value.IntValue;
				var iPtr = ((int*) state.GetParticleData(DataOut, ParticleDataType.Int)) + startIndex;
				for(int i = 0; i < count; ++i)
					iPtr[i] = iVal;
				break;
			case ParticleDataType.IntVector2D:
				var v2iVal = Value.IntVector2DValue;
				var v2iPtr = ((IntVector2D*) state.GetParticleData(DataOut, ParticleDataType.IntVector2D)) + startIndex;
				for(int i = 0; i < count; ++i)
					v2iPtr[i] = v2iVal;
				break;
			case ParticleDataType.IntVector3D:
				var v3iVal = Value.IntVector3DValue;
				var v3iPtr = ((IntVector3D*) state.GetParticleData(DataOut, ParticleDataType.IntVector3D)) + startIndex;
				for(int i = 0; i < count; ++i)
					v3iPtr[i] = v3iVal;
				break;
			case ParticleDataType.IntVector4D:
				var v4iVal = Value.IntVector4DValue;
				var v4iPtr = ((IntVector4D*) state.GetParticleData(DataOut, ParticleDataType.IntVector4D)) + startIndex;
				for(int i = 0; i < count; ++i)
					v4iPtr[i] = v4iVal;
				break;
			// Unknown types throw before any pointer is taken, leaving the channel untouched.
			default:
				throw new ArgumentOutOfRangeException();
			}
		}


		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
		{
			return ef.GetEditorFormFactor(GetType(), member, this, curPath, flags);
		}

		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
		{
			// The edited value replaces Value, under a child path ending in /Value. The remaining
			// members are then drawn in place, and this same instance is returned.
			Value = (FlexValue) ef.OnEditorGui(gui, typeof(FlexValue), null, Value, curPath + "/Value", flags);
			ef.OnEditorGui(gui, GetType(), member, this, curPath, flags, contentsOnly: true);
			return this;
		}
	}
}
