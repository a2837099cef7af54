/*
 * Particle data updaters that convert per-particle location, rotation, scale and velocity from a
 * scene node's local space into world space, each reading one particle channel and writing
 * another, both named by serializable ParticleDataID properties. Each reads its node from
 * DataStack, so it only works while a caller has pushed a SceneNode frame, as
 * SceneParticleSystem.Update and SceneParticleEmitter do around their updates. Location and
 * velocity go through the node's world matrix, while rotation and scale combine with a single node
 * value. All of them work on the slice of count particles starting at startIndex, through raw
 * pointers into the state's buffers.
 */
using Halfling.Serialization;
using Halfling.Geometry;
using Halfling.Particles;
using Halfling.Particles.Updaters;

namespace Halfling.Scene.Dim2.Particles
{
	#region Spatial converters
	
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "LocationToWorldSpace")]
	public class ParticleLocationToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)] public ParticleDataID LocationIn { get; set; }
		[Serialize(Optional = true)] public ParticleDataID LocationOut { get; set; }
		
		protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			
			// The node's world matrix is transposed before System.Numerics uses it.
			// Vector2.Transform applies the translation too, so locations also pick up the node's
			// offset.
			System.Numerics.Matrix4x4 xforms = System.Numerics.Matrix4x4.Transpose((System.Numerics.Matrix4x4)node.WorldTransform);
			// Both pointers are offset by startIndex, so index i addresses particle startIndex + i
			// in each channel's Vector2 buffer.
			System.Numerics.Vector2* srcLocs = (System.Numerics.Vector2*)state.GetParticleData(LocationIn, ParticleDataType.Vector2D) + startIndex;
			System.Numerics.Vector2* dstLocs = (System.Numerics.Vector2*)state.GetParticleData(LocationOut, ParticleDataType.Vector2D) + startIndex;
			
			for(int i = 0; i < count; ++i) dstLocs[i] = System.Numerics.Vector2.Transform(srcLocs[i], xforms);
		}
	}
	
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "RotationToWorldSpace")]
	public class ParticleRotationToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)] public ParticleDataID RotationIn { get; set; }
		[Serialize(Optional = true)] public ParticleDataID RotationOut { get; set; }
		
		protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			
			// The node's world rotation is added to each particle's rotation. It is repeated into
			// a Vector4 so one add handles four particles.
			float nodeRot = node.WorldRotation;
			System.Numerics.Vector4 nodeRotVec = new System.Numerics.Vector4(nodeRot, nodeRot, nodeRot, nodeRot);
			
			// The float buffers are reinterpreted as Vector4, so srcRots[j] covers particles 4j to
			// 4j+3 of the slice.
			System.Numerics.Vector4* srcRots = (System.Numerics.Vector4*)((float*)state.GetParticleData(RotationIn, ParticleDataType.Float) + startIndex);
			System.Numerics.Vector4* dstRots = (System.Numerics.Vector4*)((float*)state.GetParticleData(RotationOut, ParticleDataType.Float) + startIndex);
			
			int remaining = count;
			int j = 0;
			// Example: with count 10 this loop runs for j 0 and 1, covering particles 0 to 7, and
			// leaves 2 for the scalar tail.
			while(remaining >= 4)
			{
				dstRots[j] = srcRots[j] + nodeRotVec;			
				remaining -= 4;
				++j;
			}
			
			// The tail indexes by float rather than by Vector4, starting at j*4 so it finishes
			// exactly the particles the loop left.
			for(int i = j*4; i < count; ++i)
			{
				*((float*)dstRots + i) = *((float*)srcRots + i) + nodeRot;
			}
		}
	}
	
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "ScaleToWorldSpace")]
	public class ParticleScaleToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)] public ParticleDataID ScaleIn { get; set; }
		[Serialize(Optional = true)] public ParticleDataID ScaleOut { get; set; }
		
		protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			
			// Each scale is multiplied by the node's world uniform scale, using the same
			// four-at-a-time loop and scalar tail as rotation.
			float nodeScale = node.WorldUniformScale;
			System.Numerics.Vector4 nodeScaleVec = new System.Numerics.Vector4(nodeScale, nodeScale, nodeScale, nodeScale);
			
			System.Numerics.Vector4* srcScales = (System.Numerics.Vector4*)((float*)state.GetParticleData(ScaleIn, ParticleDataType.Float) + startIndex);
			System.Numerics.Vector4* dstScales = (System.Numerics.Vector4*)((float*)state.GetParticleData(ScaleOut, ParticleDataType.Float) + startIndex);
			
			int remaining = count;
			int j = 0;
			while(remaining >= 4)
			{
				dstScales[j] = srcScales[j] * nodeScaleVec;			
				remaining -= 4;
				++j;
			}
			
			for(int i = j*4; i < count; ++i)
			{
				*((float*)dstScales + i) = *((float*)srcScales + i) * nodeScale;
			}
		}
	}
	
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "VelocityToWorldSpace")]
	public class ParticleVelocityToWorldSpace : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)] public ParticleDataID VelocityIn { get; set; }
		[Serialize(Optional = true)] public ParticleDataID VelocityOut { get; set; }
		
		protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			SceneNode node = DataStack.Get<SceneNode>();
			
			// This uses the same transposed matrix as location, but TransformNormal ignores
			// translation, so velocities are rotated and scaled without being shifted by the
			// node's position.
			System.Numerics.Matrix4x4 xforms = System.Numerics.Matrix4x4.Transpose((System.Numerics.Matrix4x4)node.WorldTransform);
			Vector2D* srcVels = (Vector2D*)state.GetParticleData(VelocityIn, ParticleDataType.Vector2D) + startIndex;
			Vector2D* dstVels = (Vector2D*)state.GetParticleData(VelocityOut, ParticleDataType.Vector2D) + startIndex;
			
			for(int i = 0; i < count; ++i) dstVels[i] = (Vector2D)System.Numerics.Vector2.TransformNormal((System.Numerics.Vector2)srcVels[i], xforms);
		}
	}
	
	#endregion
}
