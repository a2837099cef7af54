/*
 * Combines two per-particle data streams, A and B, element by element with one chosen arithmetic
 * operation and writes the result into a third stream. UpdateParticles picks a typed routine from
 * DataType. Each routine fetches the three buffers from the ParticleSystemState for the requested
 * range, offsets them by startIndex, then switches on Operator and loops over count elements.
 * Float and Vector2D data are reinterpreted as Vector4, so several particles are handled per
 * vector operation, and a scalar tail handles the leftovers. The class keeps no state between
 * calls; every setting comes from the serialized properties.
 */
using System;
using System.Numerics;
using Halfling.Geometry;
using Halfling.Serialization;
using Vector2 = System.Numerics.Vector2;

namespace Halfling.Particles.Updaters
{
    /// <summary>
    /// Computes ResultOut = A (op) B for every particle in the range handed to UpdateParticles.
    /// With the Dt operators it computes A ± B·dt instead. The same operator semantics apply to
    /// every data type; only the element layout and the loop shape differ.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "Operator")]
    public class ParticleOperator : BaseParticleDataUpdater
    {

        /// <summary>
        /// Selects the typed routine and the buffer type requested from the state. It must match
        /// how AIn, BIn and ResultOut were registered, because the routines reinterpret raw
        /// pointers without checking.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataType DataType{get;set;}

        /// <summary>
        /// Left operand stream. The Inv operators use it as the right-hand side instead.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID AIn { get; set; }

        /// <summary>
        /// Right operand stream. In AddDt and SubtractDt it is the value that is scaled by dt.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID BIn { get; set; }

        /// <summary>
        /// Destination stream. Every routine reads aData[i] and bData[i] before writing
        /// resultData[i] at the same index, so when this names the same buffer as an input, the
        /// update still works element-wise in place.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID ResultOut { get; set; }

        /// <summary>
        /// The property has the same name as its enum type, so inside this class labels such as
        /// Operator.Add still resolve to enum members under C#'s rule for that case. A value not
        /// handled by the chosen routine throws ArgumentOutOfRangeException.
        /// </summary>
        [Serialize(Optional = true)]
        public Operator Operator { get; set; }

        /// <summary>
        /// Processes particles startIndex through startIndex+count-1. A count of zero makes every
        /// loop skip, so nothing is written.
        /// </summary>
        protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            switch (DataType)
            {

                // Angle shares the scalar path. Inside DoFloat the buffers are always requested
                // with ParticleDataType.Float, whichever of the two types was set.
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

                // Color shares the four-component path. DoVector4DColor always requests the
                // buffers as ParticleDataType.Vector4D.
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

                // Any other DataType stops the update with an exception that has no message.
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Treats the float stream as packed Vector4 values, so each vector operation covers four
        /// consecutive particles, then finishes the last count % 4 particles one float at a time.
        /// </summary>
        private unsafe void DoFloat(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // The offset by startIndex is applied while the pointer is still a float*, so it
            // advances by whole particles before the reinterpretation as Vector4*.
            var aData = (Vector4*)((float*)state.GetParticleData(this.AIn, ParticleDataType.Float) + startIndex);

            var bData = (Vector4*)((float*)state.GetParticleData(this.BIn, ParticleDataType.Float) + startIndex);

            var resultData = (Vector4*)((float*)state.GetParticleData(this.ResultOut, ParticleDataType.Float) + startIndex);

            // Number of full groups of four. For count = 10 this is 2: Vector4 indices 0 and 1
            // cover floats 0–7, and the tail loops below handle floats 8 and 9.
            int vectorizable = (count / 4);


            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    // The tail index restarts at vectorizable*4 in float units, so no element is
                    // computed twice and none is skipped. When count is a multiple of 4, this loop
                    // does not run.
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            ((float*)aData)[i] + ((float*)bData)[i];
                    break;
                // Computes a + b·dt per component, for example a = 10, b = 2, dt = 0.5 gives 11.
                // Vector4 multiplication by a float scales all four lanes.
                case Operator.AddDt:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] + bData[i] * dt);
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            ((float*)aData)[i] + ((float*)bData)[i] * dt;
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            ((float*)aData)[i] - ((float*)bData)[i];
                    break;
                case Operator.SubtractDt:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] - bData[i] * dt);
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            ((float*)aData)[i] - ((float*)bData)[i] * dt;
                    break;
                // The operand order is reversed, so the result is b − a. With a = 3 and b = 10 it
                // stores 7.
                case Operator.InvSubtract:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = bData[i] - aData[i];
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] = ((float*)bData)[i] - ((float*)aData)[i];

                    break;
                case Operator.Multiply:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            ((float*)aData)[i] * ((float*)bData)[i];
                    break;
                // Float division by zero does not throw. It produces ±infinity, or NaN for 0/0,
                // following IEEE rules, and that value is stored.
                case Operator.Divide:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            ((float*)aData)[i] / ((float*)bData)[i];
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = bData[i] / aData[i];
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] = ((float*)bData)[i] / ((float*)aData)[i];

                    break;
                // Vector4 has no % operator, so both modulus variants run one float at a time over
                // the whole range. C# float remainder keeps the sign of the dividend: −7 % 3 gives
                // −1. A zero divisor yields NaN.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        ((float*)resultData)[i] = ((float*)aData)[i] % ((float*)bData)[i];
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        ((float*)resultData)[i] = ((float*)bData)[i] % ((float*)aData)[i];
                    break;
                // Vector4.Min is component-wise, so each of the four packed particles is compared
                // independently. The scalar tail uses Mathx.Min.
                case Operator.Min:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = Vector4.Min(aData[i], bData[i]);
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            Mathx.Min(((float*)aData)[i], ((float*)bData)[i]);
                    break;
                case Operator.Max:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = Vector4.Max(aData[i], bData[i]);
                    for (int i = vectorizable * 4; i < count; i++)
                        ((float*)resultData)[i] =
                            Mathx.Max(((float*)aData)[i], ((float*)bData)[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reinterprets the Vector2D stream as Vector4, on the layout this code relies on: two
        /// floats per Vector2D, so one Vector4 holds two particles. An odd count leaves one last
        /// particle for a Vector2 step.
        /// </summary>
        private unsafe void DoVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // The startIndex offset is applied in Vector2D units before the cast, so it skips
            // whole particles rather than quarter-vectors.
            var aData = (Vector4*)((Vector2D*)state.GetParticleData(this.AIn, ParticleDataType.Vector2D)+startIndex);

            var bData = (Vector4*)((Vector2D*)state.GetParticleData(this.BIn, ParticleDataType.Vector2D)+startIndex);

            var resultData = (Vector4*)((Vector2D*)state.GetParticleData(this.ResultOut, ParticleDataType.Vector2D)+startIndex);

            // Number of particle pairs. For count = 5 this is 2: Vector4 indices 0 and 1 cover
            // particles 0–3.
            int vectorizable = (count / 2);
            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    // The condition is true only for an odd count, and then exactly one particle
                    // is left. That is why a single step at index count − 1, indexed in Vector2
                    // units, is enough. For count = 5, index 4 is processed here.
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            ((Vector2*)aData)[i] + ((Vector2*)bData)[i];
                    }
                    break;
                case Operator.AddDt:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] + bData[i] * dt);
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            ((Vector2*)aData)[i] + ((Vector2*)bData)[i] * dt;
                    }
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            ((Vector2*)aData)[i] - ((Vector2*)bData)[i];
                    }
                    break;
                case Operator.SubtractDt:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] - bData[i] * dt);
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            ((Vector2*)aData)[i] - ((Vector2*)bData)[i] * dt;
                    }
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = bData[i] - aData[i];
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] = ((Vector2*)bData)[i] - ((Vector2*)aData)[i];
                    }
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            ((Vector2*)aData)[i] * ((Vector2*)bData)[i];
                    }
                    break;
                case Operator.Divide:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            ((Vector2*)aData)[i] / ((Vector2*)bData)[i];
                    }
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = bData[i] / aData[i];
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] = ((Vector2*)bData)[i] / ((Vector2*)aData)[i];
                    }
                    break;
                // Modulus ignores the pairing and walks the buffer as raw floats, two per
                // particle, so count * 2 floats cover the range.
                case Operator.Modulus:
                    for (int i = 0; i < count * 2; i++)
                        ((float*)resultData)[i] = ((float*)aData)[i] % ((float*)bData)[i];
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count * 2; i++)
                        ((float*)resultData)[i] = ((float*)bData)[i] % ((float*)aData)[i];
                    break;
                // Vector4.Min compares all four lanes, which means both components of both
                // particles in the pair. The odd last particle uses Vector2.Min.
                case Operator.Min:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = Vector4.Min(aData[i], bData[i]);
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            Vector2.Min(((Vector2*)aData)[i], ((Vector2*)bData)[i]);
                    }
                    break;
                case Operator.Max:
                    for (int i = 0; i < vectorizable; i++)
                        resultData[i] = Vector4.Max(aData[i], bData[i]);
                    if (vectorizable * 2 < count)
                    {
                        int i = count - 1;
                        ((Vector2*)resultData)[i] =
                            Vector2.Max(((Vector2*)aData)[i], ((Vector2*)bData)[i]);
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The Vector3D buffer is read as System.Numerics Vector3, which assumes three contiguous
        /// floats per particle. Twelve-byte elements do not pack into Vector4 evenly, so every
        /// operator is a plain loop over count.
        /// </summary>
        private unsafe void DoVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aData = (Vector3*)state.GetParticleData(this.AIn, ParticleDataType.Vector3D)+startIndex;

            var bData = (Vector3*)state.GetParticleData(this.BIn, ParticleDataType.Vector3D)+startIndex;

            var resultData = (Vector3*)state.GetParticleData(this.ResultOut, ParticleDataType.Vector3D)+startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    break;
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i] * dt);
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    break;
                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i] * dt);
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] - aData[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    break;
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] / aData[i];
                    break;
                // Vector3 has no % operator, so the remainder is built per component. Each
                // component follows float rules: the sign comes from the dividend, and a zero
                // divisor gives NaN.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                    {
                        var value = aData[i];
                        var mod = bData[i];
                        resultData[i] = new Vector3(value.X%mod.X,value.Y%mod.Y,value.Z%mod.Z);
                    }
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                    {
                        var value = aData[i];
                        var mod = bData[i];
                        resultData[i] = new Vector3(mod.X % value.X, mod.Y % value.Y, mod.Z % value.Z);
                    }
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        resultData[i] = Vector3.Min(aData[i], bData[i]);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        resultData[i] = Vector3.Max(aData[i], bData[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Handles both Vector4D and Color as four floats per particle, one Vector4 per particle,
        /// with no tail step needed.
        /// </summary>
        private unsafe void DoVector4DColor(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // The type is fixed to Vector4D for all three buffers, even when DataType is Color.
            var aData = (Vector4*)state.GetParticleData(this.AIn, ParticleDataType.Vector4D) + startIndex;

            var bData = (Vector4*)state.GetParticleData(this.BIn, ParticleDataType.Vector4D) + startIndex;


            var resultData = (Vector4*)state.GetParticleData(this.ResultOut, ParticleDataType.Vector4D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    break;
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i] * dt);
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    break;
                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i] * dt);
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] - aData[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    break;
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] / aData[i];
                    break;
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                    {
                        var value = aData[i];
                        var mod = bData[i];
                        // Four-component remainder, built by hand because Vector4 lacks %, for
                        // example (5, −5, 7, 1) % (3, 3, 2, 1) gives (2, −2, 1, 0).
                        resultData[i] = new Vector4(value.X % mod.X, value.Y % mod.Y, value.Z % mod.Z, value.W % mod.W);
                    }
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                    {
                        var value = aData[i];
                        var mod = bData[i];
                        resultData[i] = new Vector4(mod.X % value.X, mod.Y % value.Y, mod.Z % value.Z, mod.W % value.W);
                    }
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        resultData[i] = Vector4.Min(aData[i], bData[i]);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        resultData[i] = Vector4.Max(aData[i], bData[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Integer arithmetic on one int per particle. Integer division or modulus by zero throws
        /// DivideByZeroException, and that exception aborts the rest of the range.
        /// </summary>
        private unsafe void DoInt(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aData = (int*)state.GetParticleData(this.AIn, ParticleDataType.Int)+startIndex;

            var bData = (int*)state.GetParticleData(this.BIn, ParticleDataType.Int)+startIndex;

            var resultData = (int*)state.GetParticleData(this.ResultOut, ParticleDataType.Int)+startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    break;
                // The product bData[i] * dt is a float and the cast truncates toward zero. With b
                // = 5 and dt = 0.016, 0.08 becomes 0, so a small rate times a short dt adds
                // nothing per call.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + (int)(bData[i] * dt));
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    break;
                case Operator.SubtractDt:
                    // The same truncation applies here: b = −30 with dt = 0.05 gives −1.5, which
                    // truncates to −1, so a grows by 1.
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - (int)(bData[i] * dt));
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] - aData[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    break;
                // Integer division truncates toward zero: −7 / 2 gives −3.
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] / aData[i];
                    break;
                // The int remainder takes the sign of the dividend: −7 % 3 gives −1, and 7 % −3
                // gives 1.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = aData[i] % bData[i];
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] % aData[i];
                    break;
                // Comparison is on signed ints through Mathx.Min and Mathx.Max, one particle at a
                // time.
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        resultData[i] = Mathx.Min(aData[i], bData[i]);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        resultData[i] = Mathx.Max(aData[i], bData[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Per-particle arithmetic on IntVector2D values, relying on the operators that type
        /// defines for +, −, *, / and %.
        /// </summary>
        private unsafe void DoIntVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aData = (IntVector2D*)state.GetParticleData(this.AIn, ParticleDataType.IntVector2D)+startIndex;

            var bData = (IntVector2D*)state.GetParticleData(this.BIn, ParticleDataType.IntVector2D)+startIndex;

            var resultData = (IntVector2D*)state.GetParticleData(this.ResultOut, ParticleDataType.IntVector2D)+startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    break;
                // The dt step converts B to Vector2D, scales it, then converts back with
                // IntVector2D's explicit conversion. That conversion's rounding decides whether
                // small scaled values survive before they are added to A.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + (IntVector2D)(((Vector2D)(bData[i])) * dt));
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    break;
                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - (IntVector2D)((((Vector2D)(bData[i])) * dt)));
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] - aData[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    break;
                // Division and modulus go through IntVector2D's operators, so their behaviour on
                // zero components is whatever those operators do.
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] / aData[i];
                    break;
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = aData[i] % bData[i];
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] % aData[i];
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        resultData[i] = IntVector2D.Min(aData[i], bData[i]);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        resultData[i] = IntVector2D.Max(aData[i], bData[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same scheme as the two-component routine, with IntVector3D operands and a Vector3D
        /// intermediate for the dt variants.
        /// </summary>
        private unsafe void DoIntVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aData = (IntVector3D*)state.GetParticleData(this.AIn, ParticleDataType.IntVector3D)+startIndex;

            var bData = (IntVector3D*)state.GetParticleData(this.BIn, ParticleDataType.IntVector3D)+startIndex;

            var resultData = (IntVector3D*)state.GetParticleData(this.ResultOut, ParticleDataType.IntVector3D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    break;
                // B is scaled in floating point as Vector3D and turned back into IntVector3D
                // before the addition. The sum itself stays in integer arithmetic.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + (IntVector3D)(((Vector3D)(bData[i])) * dt));
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    break;
                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - (IntVector3D)((((Vector3D)(bData[i])) * dt)));
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] - aData[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    break;
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] / aData[i];
                    break;
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = aData[i] % bData[i];
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] % aData[i];
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        resultData[i] = IntVector3D.Min(aData[i], bData[i]);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        resultData[i] = IntVector3D.Max(aData[i], bData[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same scheme again for four integer components, with Vector4D as the floating-point
        /// intermediate in the dt variants.
        /// </summary>
        private unsafe void DoIntVector4D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aData = (IntVector4D*)state.GetParticleData(this.AIn, ParticleDataType.IntVector4D) + startIndex;

            var bData = (IntVector4D*)state.GetParticleData(this.BIn, ParticleDataType.IntVector4D) + startIndex;

            var resultData = (IntVector4D*)state.GetParticleData(this.ResultOut, ParticleDataType.IntVector4D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + bData[i]);
                    break;
                // The conversion back to IntVector4D happens before the addition, so only the
                // scaled B term passes through floating point; A keeps its exact integer values.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] + (IntVector4D)(((Vector4D)(bData[i])) * dt));
                    break;
                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - bData[i]);
                    break;
                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] - (IntVector4D)((((Vector4D)(bData[i])) * dt)));
                    break;
                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] - aData[i];
                    break;
                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] * bData[i]);
                    break;
                // Division and remainder come from IntVector4D's operators, applied to one
                // particle per iteration.
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = (aData[i] / bData[i]);
                    break;
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] / aData[i];
                    break;
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = aData[i] % bData[i];
                    break;
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        resultData[i] = bData[i] % aData[i];
                    break;
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        resultData[i] = IntVector4D.Min(aData[i], bData[i]);
                    break;
                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        resultData[i] = IntVector4D.Max(aData[i], bData[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
