/*
 * Four particle updaters rewrite a per-particle channel from the owning scene node's local space
 * into world space. Locations go through the full world transform, velocities through its linear
 * part only, rotations get the node's world rotation added, and scales are multiplied by its
 * uniform world scale. Each updater reads the node from DataStack, so it has to run inside a stack
 * frame that pushed a SceneNode. Each works on count particles starting at startIndex, reading the
 * In channel and writing the Out channel.
 */
using Halfling.Geometry;
using Halfling.Particles;
using Halfling.Particles.Updaters;
using Halfling.Serialization;
using System.Numerics;

namespace Halfling.Scene.Dim2.Particles
{
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "LocationToWorldSpace")]
	public class ParticleLocationToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID LocationIn { get; set; }
		[Serialize(Optional = true)]
		public ParticleDataID LocationOut { get; set; }
		protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			// System.Numerics applies a matrix to a row vector on its left, so the world transform
			// is transposed before it is handed to Vector2.Transform.
			Matrix4x4 transposed = Matrix4x4.Transpose(node.WorldTransform);
			Vector2* iptr = (Vector2*)state.GetParticleData(LocationIn, ParticleDataType.Vector2D) + startIndex;
			Vector2* optr = (Vector2*)state.GetParticleData(LocationOut, ParticleDataType.Vector2D) + startIndex;
			for (int i = 0; i < count; i++)
				optr[i] = Vector2.Transform(iptr[i], transposed);
		}
	}
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "RotationToWorldSpace")]
	public class ParticleRotationToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID RotationIn { get; set; }
		[Serialize(Optional = true)]
		public ParticleDataID RotationOut { get; set; }
		protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			float wr = (float)node.WorldRotation;
			Vector4 raccel = new Vector4(wr, wr, wr, wr);
			// The float pointer is offset by startIndex before the cast, so the first Vector4
			// covers particles startIndex through startIndex+3 whatever the alignment.
			Vector4* iptr = (Vector4*)((float*)state.GetParticleData(RotationIn, ParticleDataType.Float) + startIndex);
			Vector4* optr = (Vector4*)((float*)state.GetParticleData(RotationOut, ParticleDataType.Float) + startIndex);
			// Whole groups of four are added as Vector4s and the remainder one float at a time;
			// for count 10, vcount is 2, covering indices 0-7, and the tail loop handles 8 and 9.
			int vcount = count / 4;
			for (int i = 0; i < vcount; i++)
				optr[i] = iptr[i] + raccel;
			for (int i = vcount * 4; i < count; i++)
				((float*)optr)[i] = ((float*)iptr)[i] + wr;
		}
	}
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "ScaleToWorldSpace")]
	public class ParticleScaleToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID ScaleIn { get; set; }
		[Serialize(Optional = true)]
		public ParticleDataID ScaleOut { get; set; }
		protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			float s = node.WorldUniformScale;
			Vector4 vs = new Vector4(s, s, s, s);
			Vector4* iptr = (Vector4*)((float*)state.GetParticleData(ScaleIn, ParticleDataType.Float) + startIndex);
			Vector4* optr = (Vector4*)((float*)state.GetParticleData(ScaleOut, ParticleDataType.Float) + startIndex);
			// This uses the same four-wide split as the rotation updater; with count 3, vcount is
			// 0 and all three floats go through the scalar loop.
			int vcount = count / 4;
			for (int i = 0; i < vcount; i++)
				optr[i] = iptr[i] * vs;
			for (int i = vcount * 4; i < count; i++)
				((float*)optr)[i] = ((float*)iptr)[i] * s;
		}
	}
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "VelocityToWorldSpace")]
	public class ParticleVelocityToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID VelocityIn { get; set; }
		[Serialize(Optional = true)]
		public ParticleDataID VelocityOut { get; set; }
		protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			Matrix4x4 transposed = Matrix4x4.Transpose(node.WorldTransform);
			Vector2D* iptr = (Vector2D*)state.GetParticleData(VelocityIn, ParticleDataType.Vector2D) + startIndex;
			Vector2D* optr = (Vector2D*)state.GetParticleData(VelocityOut, ParticleDataType.Vector2D) + startIndex;
			// TransformNormal ignores translation, so velocities are rotated and scaled by the
			// node but never shifted by its position.
			for (int i = 0; i < count; i++)
				optr[i] = (Vector2D)Vector2.TransformNormal(iptr[i], transposed);
		}
	}
}
