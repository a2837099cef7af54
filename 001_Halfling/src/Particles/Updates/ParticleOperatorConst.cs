/*
 * Applies one arithmetic operator between a particle data stream and a single configured constant,
 * writing the result into another stream for a contiguous range of particles. UpdateParticles
 * picks a typed routine from the constant's data type. Each routine gets raw pointers to the input
 * and output streams from the state, offsets them by startIndex, then switches on Operator into a
 * tight loop. The float and Vector2D routines reinterpret memory as Vector4 to handle several
 * values per step and finish any remainder separately. Dt operators scale the constant by the
 * frame time, and the scalar integer case rounds that product stochastically using per-thread
 * random state.
 */
using System;
using Halfling.Serialization;
using System.Numerics;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;

namespace Halfling.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "OperatorConst")]
    public class ParticleOperatorConst : BaseParticleDataUpdater, IEditable
	{

		// Serialization stuff.
		[Serialize(Optional = true)]
		public ParticleDataID AIn { get; set; }

		/// <summary>
		/// Each loop step reads index q of the input before writing index q here. An output buffer
		/// that aliases the input at the same offset is therefore updated element by element
		/// without overwriting values not yet read.
		/// </summary>
		[Serialize(Optional = true)]
		public ParticleDataID ResultOut { get; set; }

		/// <summary>
		/// Inv variants put the constant on the left of the operation, and Dt variants scale the
		/// constant by dt before applying it. Any value outside the handled cases makes the typed
		/// routines throw.
		/// </summary>
		[Serialize(Optional = true)]
		public Operator Operator { get; set; }

		/// <summary>
		/// Value.Type alone decides which routine runs and what type both streams are fetched as.
		/// Only the typed field matching that Type is read.
		/// </summary>
		[Serialize(Optional = true)]
		public FlexValue Value { get; set; }


		/// <summary>
		/// Float and Angle share the float path, and Vector4D and Color share the Vector4 path. The
		/// streams are fetched as the type of Value, not as any type stored with AIn or ResultOut.
		/// </summary>
		protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			switch (Value.Type)
			{
				case ParticleDataType.Float:
				case ParticleDataType.Angle:
					DoFloat(state, dt, startIndex, count);
					break;
				case ParticleDataType.Vector2D:
					DoVector2D(state, dt, startIndex, count);
					break;
				case ParticleDataType.Vector3D:
					DoVector3D(state, dt, startIndex, count);
					break;
				case ParticleDataType.Vector4D:
				case ParticleDataType.Color:
					DoVector4DColor(state, dt, startIndex, count);
					break;
				case ParticleDataType.Int:
					DoInt(state, dt, startIndex, count);
					break;
				case ParticleDataType.IntVector2D:
					DoIntVector2D(state, dt, startIndex, count);
					break;
				case ParticleDataType.IntVector3D:
					DoIntVector3D(state, dt, startIndex, count);
					break;
				case ParticleDataType.IntVector4D:
					DoIntVector4D(state, dt, startIndex, count);
					break;
				default:
					// Any data type without a routine of its own throws here before either stream
					// is touched.
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Works on the float stream four lanes at a time. Both pointers are offset in floats first
		/// and only then cast, so a[q] covers floats 4q to 4q+3 of the range. For count = 10,
		/// iterations is 2: the vector loop covers floats 0-7 and the scalar tail covers 8 and 9.
		/// </summary>
		unsafe void DoFloat(ParticleSystemState state, float dt, int startIndex, int count)
		{
			Vector4* a = (Vector4*) ((float*) state.GetParticleData(AIn, ParticleDataType.Float) + startIndex);
			Vector4* b = (Vector4*) ((float*) state.GetParticleData(ResultOut, ParticleDataType.Float) + startIndex);

			// The scalar is repeated in all four lanes, so each lane of a Vector4 sees the same
			// operand as the scalar tail.
			Vector4 constant = new Vector4(Value.FloatValue, Value.FloatValue, Value.FloatValue, Value.FloatValue);

			// Integer division drops the remainder. The 0 to 3 leftover floats are handled one by
			// one after each vector loop.
			int iterations = count / 4;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] + constant;

					// Indexing restarts in float units at the first float the vector loop did not
					// reach.
					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = ((float*) a)[q] + Value.FloatValue;

					break;
				case Operator.AddDt:
				{
					// Scaling happens once per call rather than once per particle, so every
					// particle in this range gets the same increment.
					Vector4 usedConstant = constant * dt;

					for (int q = 0; q < iterations; q++)
						b[q] = a[q] + usedConstant;

					// Same scaled value as usedConstant, kept as a scalar for the tail loop.
					float k = Value.FloatValue * dt;
					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = ((float*) a)[q] + k;
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] - constant;

					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = ((float*) a)[q] - Value.FloatValue;

					break;
				case Operator.SubtractDt:
				{
					Vector4 usedConstant = constant * dt;

					for (int q = 0; q < iterations; q++)
						b[q] = a[q] - usedConstant;

					float k = Value.FloatValue * dt;
					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = ((float*) a)[q] - k;
					break;
				}
				// Computes constant minus particle. For example, a Value of 1 turns 0.25 into
				// 0.75.
				case Operator.InvSubtract:
					for (int q = 0; q < iterations; q++)
						b[q] = constant - a[q];

					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = Value.FloatValue - ((float*) a)[q];

					break;
				case Operator.Multiply:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] * constant;

					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = ((float*) a)[q] * Value.FloatValue;

					break;
				// Float division does not throw, so a zero Value yields infinities or NaN in the
				// output rather than an exception.
				case Operator.Divide:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] / constant;

					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = ((float*) a)[q] / Value.FloatValue;

					break;
				case Operator.InvDivide:
					for (int q = 0; q < iterations; q++)
						b[q] = constant / a[q];

					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = Value.FloatValue / ((float*) a)[q];

					break;
				// No Vector4 remainder operator is used, so every element goes through the scalar
				// loop from 0 to count.
				case Operator.Modulus:
					for (int q = 0; q < count; q++)
						((float*) b)[q] = ((float*) a)[q] % Value.FloatValue;

					break;
				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
						((float*) b)[q] = Value.FloatValue % ((float*) a)[q];

					break;
				// Vector4.Min compares lane by lane, which matches a per-float minimum because
				// every lane holds the same constant.
				case Operator.Min:
					for (int q = 0; q < iterations; q++)
						b[q] = Vector4.Min(a[q], constant);

					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = Mathx.Min(((float*) a)[q], Value.FloatValue);

					break;
				case Operator.Max:
					for (int q = 0; q < iterations; q++)
						b[q] = Vector4.Max(a[q], constant);

					for (int q = iterations * 4; q < count; q++)
						((float*) b)[q] = Mathx.Max(((float*) a)[q], Value.FloatValue);

					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Packs two consecutive Vector2D elements into each Vector4, which relies on Vector2D
		/// being laid out as two floats. For count = 5, iterations is 2: the vector loop covers
		/// elements 0-3 and element 4 is handled alone.
		/// </summary>
		unsafe void DoVector2D(ParticleSystemState state, float dt, int startIndex, int count)
		{
			Vector4* a = (Vector4*) ((Vector2D*) state.GetParticleData(AIn, ParticleDataType.Vector2D) + startIndex);
			Vector4* b = (Vector4*) ((Vector2D*) state.GetParticleData(ResultOut, ParticleDataType.Vector2D) + startIndex);

			// X,Y repeated twice so the first and second packed elements both meet the same
			// constant.
			Vector4 constant = new Vector4(Value.Vector2DValue.X, Value.Vector2DValue.Y, Value.Vector2DValue.X, Value.Vector2DValue.Y);
			// Used only for the single unpaired element after the vector loop and for the modulus
			// loops.
			Vector2 lastConstant = (Vector2) Value.Vector2DValue;
			int iterations = count / 2;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] + constant;
					// At most one element can remain, because count minus twice iterations is 0 or
					// 1. That element is always at index count - 1.
					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = ((Vector2*) a)[q] + lastConstant;
					}

					break;

				case Operator.AddDt:
				{
					Vector4 usedConstant = constant * dt;
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] + usedConstant;

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = ((Vector2*) a)[q] + lastConstant * dt;
					}
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] - constant;

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = ((Vector2*) a)[q] - lastConstant;
					}
					break;

				case Operator.SubtractDt:
				{
					Vector4 usedConstant = constant * dt;
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] - usedConstant;

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = ((Vector2*) a)[q] - lastConstant * dt;
					}
					break;
				}
				case Operator.InvSubtract:
					for (int q = 0; q < iterations; q++)
						b[q] = constant - a[q];

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = lastConstant - ((Vector2*) a)[q];
					}
					break;

				case Operator.Multiply:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] * constant;

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = ((Vector2*) a)[q] * lastConstant;
					}
					break;

				case Operator.Divide:
					for (int q = 0; q < iterations; q++)
						b[q] = a[q] / constant;

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = ((Vector2*) a)[q] / lastConstant;
					}
					break;

				case Operator.InvDivide:
					for (int q = 0; q < iterations; q++)
						b[q] = constant / a[q];

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = lastConstant / ((Vector2*) a)[q];
					}
					break;

				// Runs over all count elements component by component through the Vector2D fields,
				// with no packing.
				case Operator.Modulus:
					for (int q = 0; q < count; q++)
					{
						((Vector2D*) b)[q].X = ((Vector2D*) a)[q].X % lastConstant.X;
						((Vector2D*) b)[q].Y = ((Vector2D*) a)[q].Y % lastConstant.Y;
					}
					break;

				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
					{
						((Vector2D*) b)[q].X = lastConstant.X % ((Vector2D*) a)[q].X;
						((Vector2D*) b)[q].Y = lastConstant.Y % ((Vector2D*) a)[q].Y;
					}
					break;

				// Lane-wise minimum works for both packed halves because the constant repeats X
				// and Y in matching lanes.
				case Operator.Min:
					for (int q = 0; q < iterations; q++)
						b[q] = Vector4.Min(a[q], constant);

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = Vector2.Min(((Vector2*) a)[q], lastConstant);
					}
					break;

				case Operator.Max:
					for (int q = 0; q < iterations; q++)
						b[q] = Vector4.Max(a[q], constant);

					if (iterations * 2 < count)
					{
						int q = count - 1;
						((Vector2*) b)[q] = Vector2.Max(((Vector2*) a)[q], lastConstant);
					}
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Handles one Vector3 per particle with no packing or tail. The pointer is cast before
		/// offsetting, so startIndex counts whole vectors.
		/// </summary>
		unsafe void DoVector3D(ParticleSystemState state, float dt, int startIndex, int count)
		{
			Vector3* a = (Vector3*) state.GetParticleData(AIn, ParticleDataType.Vector3D) + startIndex;
			Vector3* b = (Vector3*) state.GetParticleData(ResultOut, ParticleDataType.Vector3D) + startIndex;

			// Converted once outside the loops. The modulus cases read Value.Vector3DValue
			// directly instead.
			Vector3 constant = (Vector3) Value.Vector3DValue;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < count; q++)
						b[q] = a[q] + constant;
					break;

				case Operator.AddDt:
				{
					Vector3 usedConstant = constant * dt;
					for (int q = 0; q < count; q++)
						b[q] = a[q] + usedConstant;
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < count; q++)
						b[q] = a[q] - constant;
					break;

				case Operator.SubtractDt:
				{
					Vector3 usedConstant = constant * dt;
					for (int q = 0; q < count; q++)
						b[q] = a[q] - usedConstant;
					break;
				}
				case Operator.InvSubtract:
					for (int q = 0; q < count; q++)
						b[q] = constant - a[q];
					break;

				case Operator.Multiply:
					for (int q = 0; q < count; q++)
						b[q] = a[q] * constant;
					break;

				case Operator.Divide:
					for (int q = 0; q < count; q++)
						b[q] = a[q] / constant;
					break;

				case Operator.InvDivide:
					for (int q = 0; q < count; q++)
						b[q] = constant / a[q];
					break;

				// Each component is reduced separately. A particle at (5, 7, 9) with Value (2, 4,
				// 4) becomes (1, 3, 1).
				case Operator.Modulus:
					for (int q = 0; q < count; q++)
					{
						Vector3 v = a[q];
						v.X %= Value.Vector3DValue.X;
						v.Y %= Value.Vector3DValue.Y;
						v.Z %= Value.Vector3DValue.Z;
						b[q] = v;
					}
					break;

				// Constant on the left of each remainder. A zero particle component gives NaN
				// rather than an exception.
				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
					{
						Vector3 v = a[q];
						v.X = Value.Vector3DValue.X % v.X;
						v.Y = Value.Vector3DValue.Y % v.Y;
						v.Z = Value.Vector3DValue.Z % v.Z;
						b[q] = v;
					}
					break;

				case Operator.Min:
					for (int q = 0; q < count; q++)
						b[q] = Vector3.Min(a[q], constant);
					break;

				case Operator.Max:
					for (int q = 0; q < count; q++)
						b[q] = Vector3.Max(a[q], constant);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Color data is fetched with the Vector4D type, so the same lane-wise operations apply to
		/// all four channels of a color.
		/// </summary>
		unsafe void DoVector4DColor(ParticleSystemState state, float dt, int startIndex, int count)
		{
			Vector4* a = (Vector4*) state.GetParticleData(AIn, ParticleDataType.Vector4D) + startIndex;
			Vector4* b = (Vector4*) state.GetParticleData(ResultOut, ParticleDataType.Vector4D) + startIndex;

			// A Color Value is still read through Vector4DValue. Its four components pair with X,
			// Y, Z and W of each particle.
			Vector4 constant = (Vector4) Value.Vector4DValue;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < count; q++)
						b[q] = a[q] + constant;
					break;

				case Operator.AddDt:
				{
					Vector4 usedConstant = constant * dt;
					for (int q = 0; q < count; q++)
						b[q] = a[q] + usedConstant;
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < count; q++)
						b[q] = a[q] - constant;
					break;

				case Operator.SubtractDt:
				{
					Vector4 usedConstant = constant * dt;
					for (int q = 0; q < count; q++)
						b[q] = a[q] - usedConstant;
					break;
				}
				case Operator.InvSubtract:
					for (int q = 0; q < count; q++)
						b[q] = constant - a[q];
					break;

				case Operator.Multiply:
					for (int q = 0; q < count; q++)
						b[q] = a[q] * constant;
					break;

				case Operator.Divide:
					for (int q = 0; q < count; q++)
						b[q] = a[q] / constant;
					break;

				case Operator.InvDivide:
					for (int q = 0; q < count; q++)
						b[q] = constant / a[q];
					break;

				// The remainder is taken per component, each against its matching component of
				// Value.
				case Operator.Modulus:
					for (int q = 0; q < count; q++)
					{
						Vector4 v = a[q];
						v.X %= Value.Vector4DValue.X;
						v.Y %= Value.Vector4DValue.Y;
						v.Z %= Value.Vector4DValue.Z;
						v.W %= Value.Vector4DValue.W;
						b[q] = v;
					}
					break;

				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
					{
						Vector4 v = a[q];
						v.X = Value.Vector4DValue.X % v.X;
						v.Y = Value.Vector4DValue.Y % v.Y;
						v.Z = Value.Vector4DValue.Z % v.Z;
						v.W = Value.Vector4DValue.W % v.W;
						b[q] = v;
					}
					break;

				case Operator.Min:
					for (int q = 0; q < count; q++)
						b[q] = Vector4.Min(a[q], constant);
					break;

				case Operator.Max:
					for (int q = 0; q < count; q++)
						b[q] = Vector4.Max(a[q], constant);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// ThreadStatic gives each thread its own instance, created lazily on first use there.
		/// Updates running on different threads never share one generator.
		/// </summary>
		[ThreadStatic]
		private static System.Random roundingRandom;

		/// <summary>
		/// Rounds up with probability equal to the fractional part, so the expected result equals
		/// the input. For 2.3, floor is 2 and the result is 3 about 30% of the time, otherwise 2.
		/// For -1.25, floor is -2 and the result is -1 with probability 0.75.
		/// </summary>
		private static int StochasticRound(float value)
		{
			// The field starts null on every new thread, so it has to be checked on each call.
			if (roundingRandom == null)
				roundingRandom = new System.Random();
			float floor = (float) Math.Floor(value);
			return (int) floor + (roundingRandom.NextDouble() < value - floor ? 1 : 0);
		}


		/// <summary>
		/// Integer counterpart of the float routine, one int per particle with no vector packing.
		/// </summary>
		unsafe void DoInt(ParticleSystemState state, float dt, int startIndex, int count)
		{
			int* a = (int*) state.GetParticleData(AIn, ParticleDataType.Int) + startIndex;
			int* b = (int*) state.GetParticleData(ResultOut, ParticleDataType.Int) + startIndex;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < count; q++)
						b[q] = a[q] + Value.IntValue;
					break;

				case Operator.AddDt:
				{
					// Drawn once per call, so all particles in this range get the same rounded
					// increment. Across many frames the average increment approaches IntValue * dt
					// even when that product is below one.
					int usedConstant = StochasticRound(Value.IntValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] + usedConstant;
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < count; q++)
						b[q] = a[q] - Value.IntValue;
					break;

				case Operator.SubtractDt:
				{
					int usedConstant = StochasticRound(Value.IntValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] - usedConstant;
					break;
				}
				case Operator.InvSubtract:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntValue - a[q];
					break;

				case Operator.Multiply:
					for (int q = 0; q < count; q++)
						b[q] = a[q] * Value.IntValue;
					break;

				// Integer division by a zero IntValue throws DivideByZeroException, unlike the
				// float paths.
				case Operator.Divide:
					for (int q = 0; q < count; q++)
						b[q] = a[q] / Value.IntValue;
					break;

				// A particle holding zero makes this throw for the whole batch, and the particles
				// after it in the range are left unwritten.
				case Operator.InvDivide:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntValue / a[q];
					break;

				case Operator.Modulus:
					for (int q = 0; q < count; q++)
						b[q] = a[q] % Value.IntValue;
					break;

				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntValue % a[q];
					break;

				case Operator.Min:
					for (int q = 0; q < count; q++)
						b[q] = Mathx.Min(a[q], Value.IntValue);
					break;

				case Operator.Max:
					for (int q = 0; q < count; q++)
						b[q] = Mathx.Max(a[q], Value.IntValue);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Same operator set as DoInt, applied with the IntVector2D operators to one pair per
		/// particle.
		/// </summary>
		unsafe void DoIntVector2D(ParticleSystemState state, float dt, int startIndex, int count)
		{
			IntVector2D* a = (IntVector2D*) state.GetParticleData(AIn, ParticleDataType.IntVector2D) + startIndex;
			IntVector2D* b = (IntVector2D*) state.GetParticleData(ResultOut, ParticleDataType.IntVector2D) + startIndex;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < count; q++)
						b[q] = a[q] + Value.IntVector2DValue;
					break;

				case Operator.AddDt:
				{
					// The scaled constant goes through Vector2D and back. The result is whatever
					// that conversion gives, with no stochastic rounding, and it is shared by
					// every particle in the range.
					IntVector2D usedConstant = (IntVector2D) ((Vector2D) Value.IntVector2DValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] + usedConstant;
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < count; q++)
						b[q] = a[q] - Value.IntVector2DValue;
					break;

				case Operator.SubtractDt:
				{
					IntVector2D usedConstant = (IntVector2D) ((Vector2D) Value.IntVector2DValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] - usedConstant;
					break;
				}
				case Operator.InvSubtract:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector2DValue - a[q];
					break;

				case Operator.Multiply:
					for (int q = 0; q < count; q++)
						b[q] = a[q] * Value.IntVector2DValue;
					break;

				case Operator.Divide:
					for (int q = 0; q < count; q++)
						b[q] = a[q] / Value.IntVector2DValue;
					break;

				case Operator.InvDivide:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector2DValue / a[q];
					break;

				case Operator.Modulus:
					for (int q = 0; q < count; q++)
						b[q] = a[q] % Value.IntVector2DValue;
					break;

				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector2DValue % a[q];
					break;

				case Operator.Min:
					for (int q = 0; q < count; q++)
						b[q] = IntVector2D.Min(a[q], Value.IntVector2DValue);
					break;

				case Operator.Max:
					for (int q = 0; q < count; q++)
						b[q] = IntVector2D.Max(a[q], Value.IntVector2DValue);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Mirrors DoIntVector2D for three-component integer vectors, with each operator applied
		/// through IntVector3D.
		/// </summary>
		unsafe void DoIntVector3D(ParticleSystemState state, float dt, int startIndex, int count)
		{
			IntVector3D* a = (IntVector3D*) state.GetParticleData(AIn, ParticleDataType.IntVector3D) + startIndex;
			IntVector3D* b = (IntVector3D*) state.GetParticleData(ResultOut, ParticleDataType.IntVector3D) + startIndex;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < count; q++)
						b[q] = a[q] + Value.IntVector3DValue;
					break;

				case Operator.AddDt:
				{
					// Converted through Vector3D and back once per call. A per-frame product
					// smaller than the conversion can represent may leave the particles unchanged.
					IntVector3D usedConstant = (IntVector3D) ((Vector3D) Value.IntVector3DValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] + usedConstant;
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < count; q++)
						b[q] = a[q] - Value.IntVector3DValue;
					break;

				case Operator.SubtractDt:
				{
					IntVector3D usedConstant = (IntVector3D) ((Vector3D) Value.IntVector3DValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] - usedConstant;
					break;
				}
				case Operator.InvSubtract:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector3DValue - a[q];
					break;

				case Operator.Multiply:
					for (int q = 0; q < count; q++)
						b[q] = a[q] * Value.IntVector3DValue;
					break;

				case Operator.Divide:
					for (int q = 0; q < count; q++)
						b[q] = a[q] / Value.IntVector3DValue;
					break;

				case Operator.InvDivide:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector3DValue / a[q];
					break;

				case Operator.Modulus:
					for (int q = 0; q < count; q++)
						b[q] = a[q] % Value.IntVector3DValue;
					break;

				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector3DValue % a[q];
					break;

				case Operator.Min:
					for (int q = 0; q < count; q++)
						b[q] = IntVector3D.Min(a[q], Value.IntVector3DValue);
					break;

				case Operator.Max:
					for (int q = 0; q < count; q++)
						b[q] = IntVector3D.Max(a[q], Value.IntVector3DValue);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Mirrors the other integer vector routines for four components.
		/// </summary>
		unsafe void DoIntVector4D(ParticleSystemState state, float dt, int startIndex, int count)
		{
			IntVector4D* a = (IntVector4D*) state.GetParticleData(AIn, ParticleDataType.IntVector4D) + startIndex;
			IntVector4D* b = (IntVector4D*) state.GetParticleData(ResultOut, ParticleDataType.IntVector4D) + startIndex;

			switch (Operator)
			{
				case Operator.Add:
					for (int q = 0; q < count; q++)
						b[q] = a[q] + Value.IntVector4DValue;
					break;

				case Operator.AddDt:
				{
					// Same float round trip as the other integer vector Dt cases, computed once
					// for the whole range.
					IntVector4D usedConstant = (IntVector4D) ((Vector4D) Value.IntVector4DValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] + usedConstant;
					break;
				}
				case Operator.Subtract:
					for (int q = 0; q < count; q++)
						b[q] = a[q] - Value.IntVector4DValue;
					break;

				case Operator.SubtractDt:
				{
					IntVector4D usedConstant = (IntVector4D) ((Vector4D) Value.IntVector4DValue * dt);
					for (int q = 0; q < count; q++)
						b[q] = a[q] - usedConstant;
					break;
				}
				case Operator.InvSubtract:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector4DValue - a[q];
					break;

				case Operator.Multiply:
					for (int q = 0; q < count; q++)
						b[q] = a[q] * Value.IntVector4DValue;
					break;

				case Operator.Divide:
					for (int q = 0; q < count; q++)
						b[q] = a[q] / Value.IntVector4DValue;
					break;

				case Operator.InvDivide:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector4DValue / a[q];
					break;

				case Operator.Modulus:
					for (int q = 0; q < count; q++)
						b[q] = a[q] % Value.IntVector4DValue;
					break;

				case Operator.InvModulus:
					for (int q = 0; q < count; q++)
						b[q] = Value.IntVector4DValue % a[q];
					break;

				case Operator.Min:
					for (int q = 0; q < count; q++)
						b[q] = IntVector4D.Min(a[q], Value.IntVector4DValue);
					break;

				case Operator.Max:
					for (int q = 0; q < count; q++)
						b[q] = IntVector4D.Max(a[q], Value.IntVector4DValue);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		/// Passes the runtime type and this instance to the factory, so the form factor reflects
		/// the concrete updater.
		/// </summary>
		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            return ef.GetEditorFormFactor(GetType(), member, this, curPath, flags, false, false);
        }

        /// <summary>
        /// Draws Value through the FlexValue editor under the "/Value" path and stores the result
        /// before drawing the remaining members. This instance is returned as the edited object.
        /// </summary>
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            // Value is assigned first, so the member pass that follows already works with the
            // updated constant.
            Value = (FlexValue)ef.OnEditorGui(gui, typeof(FlexValue), null, Value, curPath + "/Value", flags, false, false);
            ef.OnEditorGui(gui, GetType(), member, this, curPath, flags, false, true);
            return this;
        }
    }
}
