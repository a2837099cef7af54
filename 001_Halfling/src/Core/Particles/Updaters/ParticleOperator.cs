/*
 * Applies one binary arithmetic operation, element by element, to two per-particle data streams
 * and writes the results into a third stream, over a contiguous range of particles given by a
 * start index and count. UpdateParticles picks a typed worker from the configured DataType. Each
 * worker gets raw pointers to the A, B and result buffers from the system state, offsets them by
 * the start index, and then picks a loop by the configured Operator. The float and two-component
 * workers treat their data as packed Vector4 values so that several particles are handled per
 * step, with a short loop for any leftover. The others step one element at a time.
 */
using System;
using System.Numerics;
using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
    /// <summary>
    /// Serialized with a type name, and every configurable member is optional, so a definition that
    /// leaves a member out keeps the default set here. The updater holds no per-frame state of its
    /// own; all particle values live in the ParticleSystemState passed to each update.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "Operator")]
    public class ParticleOperator : BaseParticleDataUpdater
    {
        /// <summary>
        /// Selects both the element layout that the three buffers are read as and the worker that
        /// runs. Angle is handled as Float, and Color is handled as Vector4D.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataType DataType { get; set; } = ParticleDataType.Float;
        /// <summary>
        /// First operand stream. Inverse operators (InvSubtract, InvDivide, InvModulus) use it as
        /// the right-hand side, and the Dt operators never scale it.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID AIn { get; set; }
        /// <summary>
        /// Second operand stream. It is the one multiplied by dt in AddDt and SubtractDt.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID BIn { get; set; }
        /// <summary>
        /// Destination stream. Every worker reads A[i] and B[i] before it writes the result at the
        /// same index.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID ResultOut { get; set; }
        /// <summary>
        /// Arithmetic applied per element. Min and Max work per component in the vector workers.
        /// </summary>
        [Serialize(Optional = true)]
        public Operator Operator { get; set; } = Operator.Add;

        /// <summary>
        /// The range [startIndex, startIndex + count) must lie inside all three buffers, because
        /// the workers index raw pointers with no bounds check. With count zero, or a negative
        /// count, no loop body runs.
        /// </summary>
        protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            switch(DataType)
            {
                case ParticleDataType.Float:
                // Angles share the float layout, so they fall through to the same worker as plain
                // floats.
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
                // Color shares the four-float worker. That worker requests its buffers as Vector4D
                // even when DataType is Color.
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
                    // Any DataType not listed above stops the update with an exception instead of
                    // silently leaving the result stream untouched.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Float worker. It views each buffer as Vector4 so that four particles are combined per
        /// operation, then handles the remaining zero to three particles one float at a time.
        /// </summary>
        unsafe void DoFloat(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // startIndex is added while the pointer is still float*, so the offset counts floats.
            // Adding it after the cast to Vector4* would move four times too far.
            var aDataPtr = (Vector4*)((float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex);
            var bDataPtr = (Vector4*)((float*)state.GetParticleData(BIn, ParticleDataType.Float) + startIndex);
            var cDataPtr = (Vector4*)((float*)state.GetParticleData(ResultOut, ParticleDataType.Float) + startIndex);
            // Number of whole four-float groups. For example, count = 10 gives 2 groups covering
            // floats 0 through 7, and the tail loop below then starts at 2 * 4 = 8 and handles
            // floats 8 and 9.
            var halfCount = count / 4;

            switch(Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    // Tail indices are float indices measured from the same base pointer. That is
                    // why they start at halfCount * 4 rather than at halfCount.
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] + ((float*)bDataPtr)[i];
                    break;
                case Operator.AddDt:
                    // dt scales only B, so each result is a + b * dt. With a = 1, b = 2 and dt =
                    // 0.5 this gives 2.
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i] * dt;
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] + ((float*)bDataPtr)[i] * dt;
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] - ((float*)bDataPtr)[i];
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i] * dt;
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] - ((float*)bDataPtr)[i] * dt;
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)bDataPtr)[i] - ((float*)aDataPtr)[i];
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] * ((float*)bDataPtr)[i];
                    break;
                case Operator.Divide:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] / ((float*)bDataPtr)[i];
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)bDataPtr)[i] / ((float*)aDataPtr)[i];
                    break;
                case Operator.Modulus:
                    // Modulus has no Vector4 path here, so all count floats go through the scalar
                    // loop. Float remainder keeps the sign of the dividend, so -5 % 3 gives -2,
                    // and a zero divisor gives NaN instead of throwing.
                    for (var i = 0; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] % ((float*)bDataPtr)[i];
                    break;
                case Operator.InvModulus:
                    for (var i = 0; i < count; ++i) ((float*)cDataPtr)[i] = ((float*)bDataPtr)[i] % ((float*)aDataPtr)[i];
                    break;
                case Operator.Min:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = Vector4.Min(aDataPtr[i], bDataPtr[i]);
                    // The grouped part uses Vector4.Min, and the leftover floats use Mathx.Min.
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = Mathx.Min(((float*)aDataPtr)[i], ((float*)bDataPtr)[i]);
                    break;
                case Operator.Max:
                    for (var i = 0; i < halfCount; ++i) cDataPtr[i] = Vector4.Max(aDataPtr[i], bDataPtr[i]);
                    for (var i = halfCount * 4; i < count; ++i) ((float*)cDataPtr)[i] = Mathx.Max(((float*)aDataPtr)[i], ((float*)bDataPtr)[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Two-component worker. It treats each element as two floats, so one Vector4 holds two
        /// particles and each vector operation handles a pair of them.
        /// </summary>
        unsafe void DoVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // As in the float worker, startIndex is applied on the Vector2D pointer before the
            // cast, so the offset counts whole elements.
            var aDataPtr = (Vector4*)((Vector2D*)state.GetParticleData(AIn, ParticleDataType.Vector2D) + startIndex);
            var bDataPtr = (Vector4*)((Vector2D*)state.GetParticleData(BIn, ParticleDataType.Vector2D) + startIndex);
            var cDataPtr = (Vector4*)((Vector2D*)state.GetParticleData(ResultOut, ParticleDataType.Vector2D) + startIndex);
            // Number of particle pairs. For example, count = 5 gives 2 pairs, which are Vector4
            // slots 0 and 1 covering particles 0 through 3, and particle 4 is left for the tail
            // step.
            var elements = count / 2;

            switch (Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    // A single leftover exists only when count is odd. Because it is read and
                    // written as one Vector2, nothing past the range is touched.
                    if (elements * 2 < count)
                    {
                        // In Vector2 units the last particle in the range sits at count - 1. With
                        // count = 5 that is index 4, the one particle the pair loop did not cover.
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)aDataPtr)[index] + ((Vector2*)bDataPtr)[index];
                    }
                    break;
                case Operator.AddDt:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i] * dt;
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)aDataPtr)[index] + ((Vector2*)bDataPtr)[index] * dt;
                    }
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)aDataPtr)[index] - ((Vector2*)bDataPtr)[index];
                    }
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i] * dt;
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)aDataPtr)[index] - ((Vector2*)bDataPtr)[index] * dt;
                    }
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)bDataPtr)[index] - ((Vector2*)aDataPtr)[index];
                    }
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)aDataPtr)[index] * ((Vector2*)bDataPtr)[index];
                    }
                    break;
                case Operator.Divide:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)aDataPtr)[index] / ((Vector2*)bDataPtr)[index];
                    }
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = ((Vector2*)bDataPtr)[index] / ((Vector2*)aDataPtr)[index];
                    }
                    break;
                case Operator.Modulus:
                    // Runs over count * 2 floats, which is both components of every particle. With
                    // count = 3 that is floats 0 through 5, and no odd-count tail is needed.
                    for (var i = 0; i < count * 2; ++i) ((float*)cDataPtr)[i] = ((float*)aDataPtr)[i] % ((float*)bDataPtr)[i];
                    break;
                case Operator.InvModulus:
                    for (var i = 0; i < count * 2; ++i) ((float*)cDataPtr)[i] = ((float*)bDataPtr)[i] % ((float*)aDataPtr)[i];
                    break;
                case Operator.Min:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = Vector4.Min(aDataPtr[i], bDataPtr[i]);
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = Vector2.Min(((Vector2*)aDataPtr)[index], ((Vector2*)bDataPtr)[index]);
                    }
                    break;
                case Operator.Max:
                    for (var i = 0; i < elements; ++i) cDataPtr[i] = Vector4.Max(aDataPtr[i], bDataPtr[i]);
                    if (elements * 2 < count)
                    {
                        var index = count - 1;
                        ((Vector2*)cDataPtr)[index] = Vector2.Max(((Vector2*)aDataPtr)[index], ((Vector2*)bDataPtr)[index]);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Three-component worker. Each element is loaded as a Vector3 and combined one particle at
        /// a time, with no grouping into wider vectors.
        /// </summary>
        unsafe void DoVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aDataPtr = (Vector3*)state.GetParticleData(AIn, ParticleDataType.Vector3D) + startIndex;
            var bDataPtr = (Vector3*)state.GetParticleData(BIn, ParticleDataType.Vector3D) + startIndex;
            var cDataPtr = (Vector3*)state.GetParticleData(ResultOut, ParticleDataType.Vector3D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    break;
                case Operator.AddDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i] * dt;
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i] * dt;
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    break;
                case Operator.Divide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    break;
                case Operator.Modulus:
                    // Applies the remainder to each component separately on a local copy and then
                    // stores the copy. A zero divisor component yields NaN for that component
                    // only.
                    for (var i = 0; i < count; ++i)
                    {
                        var a = aDataPtr[i];
                        var b = bDataPtr[i];
                        a.X %= b.X;
                        a.Y %= b.Y;
                        a.Z %= b.Z;
                        cDataPtr[i] = a;
                    }
                    break;
                case Operator.InvModulus:
                    // Reverses the operands, so each component becomes B % A. The fourth component
                    // is absent here, so the 3D layout is kept unchanged.
                    for (var i = 0; i < count; ++i)
                    {
                        var a = aDataPtr[i];
                        var b = bDataPtr[i];
                        a.X = b.X % a.X;
                        a.Y = b.Y % a.Y;
                        a.Z = b.Z % a.Z;
                        cDataPtr[i] = a;
                    }
                    break;
                case Operator.Min:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = Vector3.Min(aDataPtr[i], bDataPtr[i]);
                    break;
                case Operator.Max:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = Vector3.Max(aDataPtr[i], bDataPtr[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Four-component worker, used for both Vector4D and Color streams. Each particle maps to
        /// exactly one Vector4, so no tail handling is needed.
        /// </summary>
        unsafe void DoVector4DColor(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // The buffers are requested as Vector4D even when DataType is Color, so the color
            // stream must be stored under that type in the state.
            var aDataPtr = (Vector4*)state.GetParticleData(AIn, ParticleDataType.Vector4D) + startIndex;
            var bDataPtr = (Vector4*)state.GetParticleData(BIn, ParticleDataType.Vector4D) + startIndex;
            var cDataPtr = (Vector4*)state.GetParticleData(ResultOut, ParticleDataType.Vector4D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    break;
                case Operator.AddDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i] * dt;
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i] * dt;
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    break;
                case Operator.Divide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    break;
                case Operator.Modulus:
                    for (var i = 0; i < count; ++i)
                    {
                        var a = aDataPtr[i];
                        var b = bDataPtr[i];
                        a.X %= b.X;
                        a.Y %= b.Y;
                        a.Z %= b.Z;
                        a.W %= b.W;
                        cDataPtr[i] = a;
                    }
                    break;
                case Operator.InvModulus:
                    for (var i = 0; i < count; ++i)
                    {
                        var a = aDataPtr[i];
                        var b = bDataPtr[i];
                        a.X = b.X % a.X;
                        a.Y = b.Y % a.Y;
                        a.Z = b.Z % a.Z;
                        a.W = b.W % a.W;
                        cDataPtr[i] = a;
                    }
                    break;
                case Operator.Min:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = Vector4.Min(aDataPtr[i], bDataPtr[i]);
                    break;
                case Operator.Max:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = Vector4.Max(aDataPtr[i], bDataPtr[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Integer worker. Add, Subtract and Multiply follow unchecked-by-default C# int
        /// arithmetic, and Divide, Modulus and their inverses throw DivideByZeroException on a zero
        /// divisor.
        /// </summary>
        unsafe void DoInt(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aDataPtr = (Int32*)state.GetParticleData(AIn, ParticleDataType.Int) + startIndex;
            var bDataPtr = (Int32*)state.GetParticleData(BIn, ParticleDataType.Int) + startIndex;
            var cDataPtr = (Int32*)state.GetParticleData(ResultOut, ParticleDataType.Int) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    break;
                case Operator.AddDt:
                    // b * dt is computed as a float and then truncated toward zero before it is
                    // added. With b = 5 and dt = 0.016 the step is 0.08, which becomes 0, so a is
                    // unchanged. With b = 100 the step becomes 1.
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + (int)(bDataPtr[i] * dt);
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - (int)(bDataPtr[i] * dt);
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    break;
                case Operator.Divide:
                    // Integer division truncates toward zero. For example, 7 / 2 gives 3 and -7 /
                    // 2 gives -3.
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    break;
                case Operator.Modulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] % bDataPtr[i];
                    break;
                case Operator.InvModulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] % aDataPtr[i];
                    break;
                case Operator.Min:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = Mathx.Min(aDataPtr[i], bDataPtr[i]);
                    break;
                case Operator.Max:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = Mathx.Max(aDataPtr[i], bDataPtr[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Two-component integer worker. Every operator goes through operators and static Min and
        /// Max on IntVector2D, one particle at a time.
        /// </summary>
        unsafe void DoIntVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aDataPtr = (IntVector2D*)state.GetParticleData(AIn, ParticleDataType.IntVector2D) + startIndex;
            var bDataPtr = (IntVector2D*)state.GetParticleData(BIn, ParticleDataType.IntVector2D) + startIndex;
            var cDataPtr = (IntVector2D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector2D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    break;
                case Operator.AddDt:
                    // B is converted to the floating Vector2D, scaled by dt and converted back to
                    // IntVector2D before it is added. Rounding therefore depends on that
                    // conversion and is applied once per component.
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + (IntVector2D)((Vector2D)bDataPtr[i] * dt);
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - (IntVector2D)((Vector2D)bDataPtr[i] * dt);
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    break;
                case Operator.Divide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    break;
                case Operator.Modulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] % bDataPtr[i];
                    break;
                case Operator.InvModulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] % aDataPtr[i];
                    break;
                case Operator.Min:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = IntVector2D.Min(aDataPtr[i], bDataPtr[i]);
                    break;
                case Operator.Max:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = IntVector2D.Max(aDataPtr[i], bDataPtr[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Three-component integer worker with the same per-element approach as the two-component
        /// one. The Dt operators round-trip B through Vector3D.
        /// </summary>
        unsafe void DoIntVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aDataPtr = (IntVector3D*)state.GetParticleData(AIn, ParticleDataType.IntVector3D) + startIndex;
            var bDataPtr = (IntVector3D*)state.GetParticleData(BIn, ParticleDataType.IntVector3D) + startIndex;
            var cDataPtr = (IntVector3D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector3D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    break;
                case Operator.AddDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + (IntVector3D)((Vector3D)bDataPtr[i] * dt);
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - (IntVector3D)((Vector3D)bDataPtr[i] * dt);
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    break;
                case Operator.Divide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    break;
                case Operator.Modulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] % bDataPtr[i];
                    break;
                case Operator.InvModulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] % aDataPtr[i];
                    break;
                case Operator.Min:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = IntVector3D.Min(aDataPtr[i], bDataPtr[i]);
                    break;
                case Operator.Max:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = IntVector3D.Max(aDataPtr[i], bDataPtr[i]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Four-component integer worker with the same per-element approach. The Dt operators
        /// round-trip B through Vector4D.
        /// </summary>
        unsafe void DoIntVector4D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var aDataPtr = (IntVector4D*)state.GetParticleData(AIn, ParticleDataType.IntVector4D) + startIndex;
            var bDataPtr = (IntVector4D*)state.GetParticleData(BIn, ParticleDataType.IntVector4D) + startIndex;
            var cDataPtr = (IntVector4D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector4D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + bDataPtr[i];
                    break;
                case Operator.AddDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] + (IntVector4D)((Vector4D)bDataPtr[i] * dt);
                    break;
                case Operator.Subtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - bDataPtr[i];
                    break;
                case Operator.SubtractDt:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] - (IntVector4D)((Vector4D)bDataPtr[i] * dt);
                    break;
                case Operator.InvSubtract:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] - aDataPtr[i];
                    break;
                case Operator.Multiply:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] * bDataPtr[i];
                    break;
                case Operator.Divide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] / bDataPtr[i];
                    break;
                case Operator.InvDivide:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] / aDataPtr[i];
                    break;
                case Operator.Modulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = aDataPtr[i] % bDataPtr[i];
                    break;
                case Operator.InvModulus:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = bDataPtr[i] % aDataPtr[i];
                    break;
                case Operator.Min:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = IntVector4D.Min(aDataPtr[i], bDataPtr[i]);
                    break;
                case Operator.Max:
                    for (var i = 0; i < count; ++i) cDataPtr[i] = IntVector4D.Max(aDataPtr[i], bDataPtr[i]);
                    break;
                default:
                    // An Operator value with no case here throws, as in every other worker, so an
                    // unknown operator never leaves the result range half-written.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
