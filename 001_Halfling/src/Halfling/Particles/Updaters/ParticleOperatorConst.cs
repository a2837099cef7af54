/*
 * Applies one arithmetic operation between a per-particle data stream and a single constant to a
 * range of particles, writing the results into a second stream. UpdateParticles picks a typed
 * routine from the constant's data type. That routine fetches raw pointers to the input and output
 * streams, moves them to the first particle of the range and loops over the range with the chosen
 * Operator. The float and 2D float paths process packed Vector4 blocks and then handle the
 * leftover elements one at a time. Integer scalars that are scaled by the frame time are rounded
 * stochastically, using a per-thread random generator. The explicit IEditable members draw the
 * constant first and then the remaining members in the editor.
 */
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;
using Halfling.Serialization;
using System;
using System.Linq;
using System.Numerics;

namespace Halfling.Particles.Updaters
{
    /// <summary>
    /// Serialized under the name "OperatorConst" with explicit member selection. The stream IDs and
    /// the operator are optional, so data that omits them still loads.
    /// </summary>
    [SerializeContent(Explicit = true), SerialDerivedType(TypeName = "OperatorConst")]
    public class ParticleOperatorConst : BaseParticleDataUpdater, IEditable
    {
        /// <summary>
        /// Stream read for each particle; its element type must match the type of Value, because
        /// the pointer cast in each typed routine depends on it.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID AIn { get; set; }
        /// <summary>
        /// Stream written for each particle. It may name the same stream as AIn, because every
        /// routine reads an element before it writes the element at the same index.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID ResultOut { get; set; }

        /// <summary>
        /// Selects the operation. The "Inv" variants put the constant on the left of the operator,
        /// and the "Dt" variants scale the constant by the frame time before applying it.
        /// </summary>
        [Serialize(Optional = true)]
        public Operator Operator { get; set; }

        /// <summary>
        /// Dispatches on the type of the constant Value, not on the type of either stream. The
        /// batch is described by startIndex and count in particle units, and every typed routine
        /// offsets its pointers by startIndex.
        /// </summary>
        protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            switch (Value.Type)
            {
                // Angle values are stored as plain floats, so they share the scalar float routine.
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
                // Colors share the four-component float routine, which fetches the stream as
                // Vector4D.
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
                // Any other value type cannot be handled, so it is reported rather than silently
                // skipped.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Scalar float path. Groups of four particles are processed as one Vector4, and the
        /// remaining zero to three particles are processed one at a time.
        /// </summary>
        private unsafe void DoFloat(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // Adding startIndex to a float pointer advances it by startIndex floats, so index 0 of
            // aIn is the first particle of this batch.
            float* aIn = (float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex;
            float* aOut = (float*)state.GetParticleData(ResultOut, ParticleDataType.Float) + startIndex;
            // Reinterprets the same memory as packed Vector4 values, so aIn4[i] covers particles
            // 4i to 4i+3 of the batch.
            Vector4* aIn4 = (Vector4*)aIn;
            Vector4* aOut4 = (Vector4*)aOut;

            // Broadcasts the constant into all four lanes so that each lane of a packed operation
            // uses the same operand.
            Vector4 opValue = new Vector4(Value.FloatValue, Value.FloatValue, Value.FloatValue, Value.FloatValue);
            // Number of complete four-particle blocks; for example, count 10 gives 2 blocks
            // covering particles 0 to 7.
            int simdCount = count / 4;
            // First index not covered by the blocks; with count 10 this is 8, so the scalar loops
            // finish particles 8 and 9. When count is a multiple of four, the scalar loop does
            // nothing.
            int rest = simdCount * 4;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] + opValue;
                    for (int i = rest; i < count; i++)
                        aOut[i] = aIn[i] + Value.FloatValue;
                    break;
                // The constant is multiplied by dt once, before the loop, so each particle
                // receives the same per-frame step; for example, a value of 3 with dt 0.5 adds
                // 1.5.
                case Operator.AddDt:
                    Vector4 addDt = opValue * dt;
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] + addDt;
                    // The scalar tail needs the same step as a plain float, taken from the
                    // constant rather than from a lane of the Vector4.
                    float addDtScalar = Value.FloatValue * dt;
                    for (int i = rest; i < count; i++)
                        aOut[i] = aIn[i] + addDtScalar;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] - opValue;
                    for (int i = rest; i < count; i++)
                        aOut[i] = aIn[i] - Value.FloatValue;
                    break;
                case Operator.SubtractDt:
                    Vector4 subtractDt = opValue * dt;
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] - subtractDt;
                    float subtractDtScalar = Value.FloatValue * dt;
                    for (int i = rest; i < count; i++)
                        aOut[i] = aIn[i] - subtractDtScalar;
                    break;
                // Reversed operand order: each result is the constant minus the particle's value;
                // for example, a constant of 1 and an input of 0.25 give 0.75.
                case Operator.InvSubtract:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = opValue - aIn4[i];
                    for (int i = rest; i < count; i++)
                        aOut[i] = Value.FloatValue - aIn[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] * opValue;
                    for (int i = rest; i < count; i++)
                        aOut[i] = aIn[i] * Value.FloatValue;
                    break;
                // Float division by a zero constant gives infinities or NaN rather than throwing,
                // and the packed and scalar loops produce the same per-lane results.
                case Operator.Divide:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] / opValue;
                    for (int i = rest; i < count; i++)
                        aOut[i] = aIn[i] / Value.FloatValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = opValue / aIn4[i];
                    for (int i = rest; i < count; i++)
                        aOut[i] = Value.FloatValue / aIn[i];
                    break;
                // Vector4 has no remainder operator, so both modulus cases loop over every
                // particle one at a time. The C# float remainder keeps the sign of the dividend;
                // for example, -5.5 % 2 gives -1.5.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] % Value.FloatValue;
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.FloatValue % aIn[i];
                    break;
                // Vector4.Min works lane by lane, so the packed loop gives the same per-particle
                // results as the scalar Mathx.Min tail.
                case Operator.Min:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = Vector4.Min(aIn4[i], opValue);
                    for (int i = rest; i < count; i++)
                        aOut[i] = Mathx.Min(aIn[i], Value.FloatValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = Vector4.Max(aIn4[i], opValue);
                    for (int i = rest; i < count; i++)
                        aOut[i] = Mathx.Max(aIn[i], Value.FloatValue);
                    break;
                // Reached only for an Operator value outside the listed cases.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Two-component float path. Each Vector4 covers two consecutive Vector2D elements, so
        /// pairs are processed together, and an odd final element is handled on its own.
        /// </summary>
        private unsafe void DoVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            Vector2D* aIn = (Vector2D*)state.GetParticleData(AIn, ParticleDataType.Vector2D) + startIndex;
            Vector2D* aOut = (Vector2D*)state.GetParticleData(ResultOut, ParticleDataType.Vector2D) + startIndex;
            // The Vector4 view depends on each Vector2D being stored as two consecutive floats:
            // aIn4[i] covers elements 2i and 2i+1 of the batch.
            Vector4* aIn4 = (Vector4*)aIn;
            Vector4* aOut4 = (Vector4*)aOut;
            // A Vector2 view of the same memory, used only for the single leftover element.
            Vector2* aIn2 = (Vector2*)aIn;
            Vector2* aOut2 = (Vector2*)aOut;

            // The constant is repeated as X, Y, X, Y, so that it lines up with both packed
            // elements in each Vector4.
            Vector4 opValue4 = new Vector4(Value.Vector2DValue.X, Value.Vector2DValue.Y, Value.Vector2DValue.X, Value.Vector2DValue.Y);
            Vector2 opValue = (Vector2)Value.Vector2DValue;
            // Number of complete pairs; for example, count 5 gives 2 pairs covering elements 0 to
            // 3.
            int simdCount = count / 2;
            // True only when count is odd; with count 5 it is true, and element 4 still needs
            // processing.
            bool hasRest = simdCount * 2 < count;
            // Index of the leftover element. It is used only when hasRest is true, so count 0
            // never indexes -1.
            int last = count - 1;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] + opValue4;
                    if (hasRest)
                        aOut2[last] = aIn2[last] + opValue;
                    break;
                case Operator.AddDt:
                    Vector4 addDt = opValue4 * dt;
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] + addDt;
                    // The leftover element scales the Vector2 constant by dt itself, giving the
                    // same step as the packed addDt.
                    if (hasRest)
                        aOut2[last] = aIn2[last] + opValue * dt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] - opValue4;
                    if (hasRest)
                        aOut2[last] = aIn2[last] - opValue;
                    break;
                case Operator.SubtractDt:
                    Vector4 subtractDt = opValue4 * dt;
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] - subtractDt;
                    if (hasRest)
                        aOut2[last] = aIn2[last] - opValue * dt;
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = opValue4 - aIn4[i];
                    if (hasRest)
                        aOut2[last] = opValue - aIn2[last];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] * opValue4;
                    if (hasRest)
                        aOut2[last] = aIn2[last] * opValue;
                    break;
                case Operator.Divide:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = aIn4[i] / opValue4;
                    if (hasRest)
                        aOut2[last] = aIn2[last] / opValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = opValue4 / aIn4[i];
                    if (hasRest)
                        aOut2[last] = opValue / aIn2[last];
                    break;
                // No packed remainder operation exists, so modulus runs per element and per
                // component; for example, the input (7, -7) with the constant (3, 3) gives (1,
                // -1).
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                    {
                        aOut[i].X = aIn[i].X % opValue.X;
                        aOut[i].Y = aIn[i].Y % opValue.Y;
                    }
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                    {
                        aOut[i].X = opValue.X % aIn[i].X;
                        aOut[i].Y = opValue.Y % aIn[i].Y;
                    }
                    break;
                case Operator.Min:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = Vector4.Min(aIn4[i], opValue4);
                    if (hasRest)
                        aOut2[last] = Vector2.Min(aIn2[last], opValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < simdCount; i++)
                        aOut4[i] = Vector4.Max(aIn4[i], opValue4);
                    if (hasRest)
                        aOut2[last] = Vector2.Max(aIn2[last], opValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Three-component float path. It uses no packed block split and applies each operator to
        /// one Vector3 per particle.
        /// </summary>
        private unsafe void DoVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            Vector3* aIn = (Vector3*)state.GetParticleData(AIn, ParticleDataType.Vector3D) + startIndex;
            Vector3* aOut = (Vector3*)state.GetParticleData(ResultOut, ParticleDataType.Vector3D) + startIndex;

            // The constant is converted once to Vector3 so that the loops can use the
            // System.Numerics operators.
            Vector3 opValue = (Vector3)Value.Vector3DValue;
            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + opValue;
                    break;
                case Operator.AddDt:
                    Vector3 addDt = opValue * dt;
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + addDt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - opValue;
                    break;
                case Operator.SubtractDt:
                    Vector3 subtractDt = opValue * dt;
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - subtractDt;
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = opValue - aIn[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] * opValue;
                    break;
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] / opValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = opValue / aIn[i];
                    break;
                // Vector3 has no remainder operator, so each component is reduced separately with
                // the float remainder.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector3 v = aIn[i];
                        v.X %= Value.Vector3DValue.X;
                        v.Y %= Value.Vector3DValue.Y;
                        v.Z %= Value.Vector3DValue.Z;
                        aOut[i] = v;
                    }
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector3 v = aIn[i];
                        v.X = Value.Vector3DValue.X % v.X;
                        v.Y = Value.Vector3DValue.Y % v.Y;
                        v.Z = Value.Vector3DValue.Z % v.Z;
                        aOut[i] = v;
                    }
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Vector3.Min(aIn[i], opValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Vector3.Max(aIn[i], opValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Four-component float path, shared by Vector4D and Color values. It processes one Vector4
        /// per particle.
        /// </summary>
        private unsafe void DoVector4DColor(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // Both streams are fetched as Vector4D for color constants too, so the color stream is
            // read as four floats per particle.
            Vector4* aIn = (Vector4*)state.GetParticleData(AIn, ParticleDataType.Vector4D) + startIndex;
            Vector4* aOut = (Vector4*)state.GetParticleData(ResultOut, ParticleDataType.Vector4D) + startIndex;

            Vector4 opValue = (Vector4)Value.Vector4DValue;
            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + opValue;
                    break;
                case Operator.AddDt:
                    Vector4 addDt = opValue * dt;
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + addDt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - opValue;
                    break;
                case Operator.SubtractDt:
                    Vector4 subtractDt = opValue * dt;
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - subtractDt;
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = opValue - aIn[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] * opValue;
                    break;
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] / opValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = opValue / aIn[i];
                    break;
                // Each of the four components is reduced separately, because Vector4 has no
                // remainder operator.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector4 v = aIn[i];
                        v.X %= Value.Vector4DValue.X;
                        v.Y %= Value.Vector4DValue.Y;
                        v.Z %= Value.Vector4DValue.Z;
                        v.W %= Value.Vector4DValue.W;
                        aOut[i] = v;
                    }
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector4 v = aIn[i];
                        v.X = Value.Vector4DValue.X % v.X;
                        v.Y = Value.Vector4DValue.Y % v.Y;
                        v.Z = Value.Vector4DValue.Z % v.Z;
                        v.W = Value.Vector4DValue.W % v.W;
                        aOut[i] = v;
                    }
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Vector4.Min(aIn[i], opValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Vector4.Max(aIn[i], opValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// ThreadStatic gives each thread its own generator, because a field initializer would run
        /// only on the first thread. The null check in StochasticRound creates the generator lazily
        /// on each thread instead.
        /// </summary>
        [ThreadStatic]
        private static System.Random roundingRandom;

        /// <summary>
        /// Rounds down and then adds 1 with a probability equal to the fractional part, so the
        /// rounded results average to the input over many frames. For example, 2.3 gives 3 about
        /// 30% of the time and 2 otherwise, and -1.25 (floor -2, fraction 0.75) gives -1 about 75%
        /// of the time.
        /// </summary>
        private static int StochasticRound(float value)
        {
            // Lazy creation for each thread, because of the ThreadStatic field described above.
            if (roundingRandom == null)
                roundingRandom = new System.Random();
            float floor = (float)Math.Floor(value);
            // NextDouble returns a value in [0, 1). A whole-number input has fraction 0, so the
            // comparison is never true and no 1 is added.
            return (int)floor + (roundingRandom.NextDouble() < value - floor ? 1 : 0);
        }

        /// <summary>
        /// Integer scalar path. It uses plain int arithmetic per particle, and only the dt-scaled
        /// cases involve rounding.
        /// </summary>
        private unsafe void DoInt(ParticleSystemState state, float dt, int startIndex, int count)
        {
            int* aIn = (int*)state.GetParticleData(AIn, ParticleDataType.Int) + startIndex;
            int* aOut = (int*)state.GetParticleData(ResultOut, ParticleDataType.Int) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + Value.IntValue;
                    break;
                case Operator.AddDt:
                    // The rounded step is chosen once per batch, so all particles in this range
                    // move by the same whole amount. For example, a value of 1 with dt 0.016
                    // usually gives 0, and occasionally 1.
                    int adddt = StochasticRound(Value.IntValue * dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + adddt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - Value.IntValue;
                    break;
                case Operator.SubtractDt:
                    int subtractdt = StochasticRound(Value.IntValue * dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - subtractdt;
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntValue - aIn[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] * Value.IntValue;
                    break;
                // Integer division truncates toward zero, and a zero constant throws
                // DivideByZeroException partway through the batch, leaving earlier particles
                // already written.
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] / Value.IntValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntValue / aIn[i];
                    break;
                // The integer remainder also throws on a zero divisor. In the inverse case below,
                // a zero particle value throws.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] % Value.IntValue;
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntValue % aIn[i];
                    break;
                // Clamps each value to at most the constant; Max below clamps each value to at
                // least the constant.
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Mathx.Min(aIn[i], Value.IntValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Mathx.Max(aIn[i], Value.IntValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Integer 2D path. Each operator is delegated to the IntVector2D operators, one particle
        /// per step.
        /// </summary>
        private unsafe void DoIntVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            IntVector2D* aIn = (IntVector2D*)state.GetParticleData(AIn, ParticleDataType.IntVector2D) + startIndex;
            IntVector2D* aOut = (IntVector2D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector2D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + Value.IntVector2DValue;
                    break;
                case Operator.AddDt:
                    // The dt step is computed in float and converted back to integers with the
                    // IntVector2D cast, not with StochasticRound as in the scalar int path.
                    IntVector2D addDt = (IntVector2D)((Vector2D)Value.IntVector2DValue * dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + addDt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - Value.IntVector2DValue;
                    break;
                case Operator.SubtractDt:
                    IntVector2D subtractDt = (IntVector2D)((Vector2D)Value.IntVector2DValue * dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - subtractDt;
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector2DValue - aIn[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] * Value.IntVector2DValue;
                    break;
                // Division and remainder are whatever the IntVector2D operators define for a
                // component-wise pair.
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] / Value.IntVector2DValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector2DValue / aIn[i];
                    break;
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] % Value.IntVector2DValue;
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector2DValue % aIn[i];
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        aOut[i] = IntVector2D.Min(aIn[i], Value.IntVector2DValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        aOut[i] = IntVector2D.Max(aIn[i], Value.IntVector2DValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Integer 3D path. It has the same structure as the 2D path, using the IntVector3D
        /// operators.
        /// </summary>
        private unsafe void DoIntVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            IntVector3D* aIn = (IntVector3D*)state.GetParticleData(AIn, ParticleDataType.IntVector3D) + startIndex;
            IntVector3D* aOut = (IntVector3D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector3D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + Value.IntVector3DValue;
                    break;
                case Operator.AddDt:
                    // The step is scaled in float through Vector3D and then converted back with
                    // the IntVector3D cast, without stochastic rounding.
                    IntVector3D addDt = (IntVector3D)((Vector3D)Value.IntVector3DValue * dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + addDt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - Value.IntVector3DValue;
                    break;
                case Operator.SubtractDt:
                    IntVector3D subtractDt = (IntVector3D)((Vector3D)Value.IntVector3DValue * dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - subtractDt;
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector3DValue - aIn[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] * Value.IntVector3DValue;
                    break;
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] / Value.IntVector3DValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector3DValue / aIn[i];
                    break;
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] % Value.IntVector3DValue;
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector3DValue % aIn[i];
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        aOut[i] = IntVector3D.Min(aIn[i], Value.IntVector3DValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        aOut[i] = IntVector3D.Max(aIn[i], Value.IntVector3DValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Integer 4D path. It has the same structure as the other integer vector paths, using the
        /// IntVector4D operators.
        /// </summary>
        private unsafe void DoIntVector4D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            IntVector4D* aIn = (IntVector4D*)state.GetParticleData(AIn, ParticleDataType.IntVector4D) + startIndex;
            IntVector4D* aOut = (IntVector4D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector4D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + Value.IntVector4DValue;
                    break;
                case Operator.AddDt:
                    // The step is scaled in float through Vector4D and converted back with the
                    // IntVector4D cast, without stochastic rounding.
                    IntVector4D addDt = (IntVector4D)((Vector4D)Value.IntVector4DValue* dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] + addDt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - Value.IntVector4DValue;
                    break;
                case Operator.SubtractDt:
                    IntVector4D subtractDt = (IntVector4D)((Vector4D)Value.IntVector4DValue * dt);
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] - subtractDt;
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector4DValue - aIn[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] * Value.IntVector4DValue;
                    break;
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] / Value.IntVector4DValue;
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector4DValue / aIn[i];
                    break;
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = aIn[i] % Value.IntVector4DValue;
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        aOut[i] = Value.IntVector4DValue % aIn[i];
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        aOut[i] = IntVector4D.Min(aIn[i], Value.IntVector4DValue);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        aOut[i] = IntVector4D.Max(aIn[i], Value.IntVector4DValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Lets the editor factory lay out this object by its runtime type, passing this instance
        /// along with the member and path.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            return ef.GetEditorFormFactor(GetType(), member, this, curPath, flags);
        }

        /// <summary>
        /// Draws the constant separately from the other members, then returns this same instance so
        /// the caller keeps editing the same updater.
        /// </summary>
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            // The returned value is stored back into Value, so an edit to the constant takes
            // effect. Its path is curPath with "/Value" appended, which keeps it apart from the
            // paths of the other members.
            Value = (FlexValue)ef.OnEditorGui(gui, typeof(FlexValue), null, Value, curPath + "/Value", flags);
            // Draws the updater's remaining members through the factory, using the same member,
            // path and flags that were passed in.
            ef.OnEditorGui(gui, GetType(), member, this, curPath, flags, false, true);
            return this;
        }
    }
}
