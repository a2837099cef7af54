/*
 * Applies one binary operation, chosen by Operator, element by element to two particle data
 * columns named by AIn and BIn, and writes each result into the column named by ResultOut for one
 * range of particles. UpdateParticles switches on DataType and hands the range to one typed
 * routine. That routine fetches the three columns from the ParticleSystemState as raw pointers
 * offset by startIndex, then switches on Operator and runs one tight loop. Float and two-component
 * float data are reinterpreted as Vector4, so four floats or two pairs are handled per step, with
 * a scalar tail for leftovers; the other types go element by element. The Dt variants scale B by
 * the frame time before combining, and the Inv variants swap the operands.
 */
using System;
using Halfling.Geometry;
using System.Numerics;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
    /// <summary>
    /// The updater keeps no state of its own between calls; the five serialized properties alone
    /// decide which columns are read and written and how they are combined, so the same instance
    /// can be run over any particle range.
    /// </summary>
    [SerializeContent(Explicit = true)]
    [SerialDerivedType(TypeName = "Operator")]
    public class ParticleOperator : BaseParticleDataUpdater
    {
        /// <summary>
        /// Picks the element layout for all three columns, and with it the typed routine that
        /// UpdateParticles calls. The routines reinterpret raw memory with no size check, so the
        /// columns must really hold elements of this type.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataType DataType { get; set; }

        /// <summary>
        /// Left operand in every operation, so Subtract gives A - B and Divide gives A / B. In the
        /// Inv variants it becomes the right operand instead.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID AIn { get; set; }

        /// <summary>
        /// Right operand. In the Dt variants this is the value multiplied by the frame time, as in
        /// velocity added to position.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID BIn { get; set; }

        /// <summary>
        /// Destination column. Each output element depends only on the inputs at the same index and
        /// is written after they are read, so this may name the same data as AIn or BIn for an
        /// in-place update.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID ResultOut { get; set; }

        /// <summary>
        /// The combining rule. Every typed routine handles the same twelve cases and throws
        /// ArgumentOutOfRangeException for any other value.
        /// </summary>
        [Serialize(Optional=true)]
        public Operator Operator { get; set; }


        /// <summary>
        /// Handles the particles from startIndex up to startIndex + count - 1. Every branch returns
        /// after its routine, so reaching the throw below means DataType matched no case. With
        /// count zero, every loop is skipped and nothing is written.
        /// </summary>
        protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            switch (DataType)
            {
                // Angle values are stored as single floats, so they share the float path.
                case ParticleDataType.Float:
                case ParticleDataType.Angle:
                    DoFloat(state, dt, startIndex, count);
                    return;

                case ParticleDataType.Vector2D:
                    DoVector2D(state, dt, startIndex, count);
                    return;

                case ParticleDataType.Vector3D:
                    DoVector3D(state, dt, startIndex, count);
                    return;

                // Color shares the four-component path. Its columns are fetched under the Vector4D
                // type tag, so a color is treated as four floats and combined component by
                // component.
                case ParticleDataType.Vector4D:
                case ParticleDataType.Color:
                    DoVector4DColor(state, dt, startIndex, count);
                    return;

                case ParticleDataType.Int:
                    DoInt(state, dt, startIndex, count);
                    return;

                case ParticleDataType.IntVector2D:
                    DoIntVector2D(state, dt, startIndex, count);
                    return;

                case ParticleDataType.IntVector3D:
                    DoIntVector3D(state, dt, startIndex, count);
                    return;

                case ParticleDataType.IntVector4D:
                    DoIntVector4D(state, dt, startIndex, count);
                    return;
            }

            // Only reached when DataType names a type with no matching routine.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The float column is viewed both as float* for the tail and as Vector4* for blocks of
        /// four. Vector4 index i covers floats 4i to 4i+3 of the range, counted from startIndex.
        /// </summary>
        unsafe void DoFloat(ParticleSystemState state, float dt, int startIndex, int count)
        {
            Vector4* a = (Vector4*)((float*)state.GetParticleData(AIn, ParticleDataType.Float) + startIndex);
            Vector4* b = (Vector4*)((float*)state.GetParticleData(BIn, ParticleDataType.Float) + startIndex);
            Vector4* c = (Vector4*)((float*)state.GetParticleData(ResultOut, ParticleDataType.Float) + startIndex);

            // Number of whole four-float blocks. For example, count 10 gives 2 blocks covering
            // floats 0 to 7, and floats 8 and 9 are left for the scalar tail loop.
            int chunks = count >> 2;

            switch (Operator)
            {
                // The block loop adds four floats per step with Vector4's component-wise operator.
                // The following loop starts at chunks * 4 and finishes the one to three leftover
                // floats one at a time.
                case Operator.Add:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] + b[i];

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)a)[i] + ((float*)b)[i];

                    return;

                // dt is a scalar, so b[i] * dt scales all four lanes at once. With a = 2, b = 3
                // and dt = 0.5, the result is 3.5.
                case Operator.AddDt:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] + b[i] * dt;

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)a)[i] + ((float*)b)[i] * dt;

                    return;


                // A break here ends the method just as a return does, because nothing follows the
                // switch.
                case Operator.Subtract:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] - b[i];

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)a)[i] - ((float*)b)[i];

                    break;

                case Operator.SubtractDt:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] - b[i] * dt;

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)a)[i] - ((float*)b)[i] * dt;

                    return;

                // The operands are swapped, so the result is B - A. With a = 2 and b = 5, it is 3.
                case Operator.InvSubtract:
                    for (int i = 0; i < chunks; i++)
                        c[i] = b[i] - a[i];

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)b)[i] - ((float*)a)[i];

                    return;

                case Operator.Multiply:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] * b[i];

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)a)[i] * ((float*)b)[i];

                    return;

                // Float division by zero throws nothing; it gives infinity or NaN, and that value
                // is stored in the result.
                case Operator.Divide:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] / b[i];

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)a)[i] / ((float*)b)[i];

                    return;

                // Computes B / A, so a zero in the A column yields infinity or NaN in the output.
                case Operator.InvDivide:
                    for (int i = 0; i < chunks; i++)
                        c[i] = b[i] / a[i];

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = ((float*)b)[i] / ((float*)a)[i];

                    return;

                // Vector4 has no remainder operator, so this runs over all count floats one at a
                // time with no block loop. The C# float remainder keeps the sign of the dividend:
                // -7 % 3 gives -1, and x % 0 gives NaN.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        ((float*)c)[i] = ((float*)a)[i] % ((float*)b)[i];

                    break;

                // Computes B % A, so the sign of each result follows the B value.
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        ((float*)c)[i] = ((float*)b)[i] % ((float*)a)[i];

                    return;

                // Vector4.Min takes the smaller value in each lane separately. The tail uses
                // Mathx.Min for the one to three leftover floats.
                case Operator.Min:
                    for (int i = 0; i < chunks; i++)
                        c[i] = Vector4.Min(a[i], b[i]);

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = Mathx.Min(((float*)a)[i], ((float*)b)[i]);

                    break;

                case Operator.Max:
                    for (int i = 0; i < chunks; i++)
                        c[i] = Vector4.Max(a[i], b[i]);

                    for (int i = chunks << 2; i < count; i++)
                        ((float*)c)[i] = Mathx.Max(((float*)a)[i], ((float*)b)[i]);

                    break;
                // Any Operator value outside the twelve handled cases ends up here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each Vector2D is reinterpreted as a pair of floats, so one Vector4 holds two consecutive
        /// elements. This relies on Vector2D having the memory layout of two floats, the same as
        /// System.Numerics.Vector2.
        /// </summary>
        unsafe void DoVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            Vector4* a = (Vector4*)((Vector2D*)state.GetParticleData(AIn, ParticleDataType.Vector2D) + startIndex);
            Vector4* b = (Vector4*)((Vector2D*)state.GetParticleData(BIn, ParticleDataType.Vector2D) + startIndex);
            Vector4* c = (Vector4*)((Vector2D*)state.GetParticleData(ResultOut, ParticleDataType.Vector2D) + startIndex);

            // Number of whole element pairs. For example, count 5 gives 2 pairs covering elements
            // 0 to 3, and element 4 is left over.
            int chunks = count >> 1;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] + b[i];

                    // Since chunks * 2 can be less than count only by one, an odd count leaves
                    // exactly the last element, index count - 1, which is then handled on its own
                    // as a Vector2.
                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)a)[i] + ((Vector2*)b)[i];
                    }

                    break;

                // Both elements in a pair are scaled by the same dt, exactly as the single-element
                // tail does.
                case Operator.AddDt:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] + b[i] * dt;

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)a)[i] + ((Vector2*)b)[i] * dt;
                    }

                    break;

                case Operator.Subtract:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] - b[i];

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)a)[i] - ((Vector2*)b)[i];
                    }

                    break;

                case Operator.SubtractDt:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] - b[i] * dt;

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)a)[i] - ((Vector2*)b)[i] * dt;
                    }

                    break;

                // Computes B - A for both the pairs and the odd last element.
                case Operator.InvSubtract:
                    for (int i = 0; i < chunks; i++)
                        c[i] = b[i] - a[i];

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)b)[i] - ((Vector2*)a)[i];
                    }

                    break;

                case Operator.Multiply:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] * b[i];

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)a)[i] * ((Vector2*)b)[i];
                    }

                    break;

                // A zero component in B gives infinity or NaN in that component of the result;
                // nothing throws.
                case Operator.Divide:
                    for (int i = 0; i < chunks; i++)
                        c[i] = a[i] / b[i];

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)a)[i] / ((Vector2*)b)[i];
                    }

                    break;

                case Operator.InvDivide:
                    for (int i = 0; i < chunks; i++)
                        c[i] = b[i] / a[i];

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = ((Vector2*)b)[i] / ((Vector2*)a)[i];
                    }

                    break;

                // The remainder is taken float by float over count * 2 floats, because each
                // element has two components. For example, count 3 gives 6 floats, and there is no
                // separate tail because every float is visited.
                case Operator.Modulus:
                    for (int i = 0; i < count<<1; i++)
                        ((float*)c)[i] = ((float*)a)[i] % ((float*)b)[i];

                    return;

                // Computes B % A component by component over the same count * 2 floats.
                case Operator.InvModulus:
                    for (int i = 0; i < count << 1; i++)
                        ((float*)c)[i] = ((float*)b)[i] % ((float*)a)[i];

                    return;

                // Component-wise minimum over the pairs, then Vector2.Min for the odd last element
                // if there is one.
                case Operator.Min:
                    for (int i = 0; i < chunks; i++)
                        c[i] = Vector4.Min(a[i], b[i]);

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = Vector2.Min(((Vector2*)a)[i], ((Vector2*)b)[i]);
                    }

                    break;

                // Component-wise maximum, handled the same way as Min.
                case Operator.Max:
                    for (int i = 0; i < chunks; i++)
                        c[i] = Vector4.Max(a[i], b[i]);

                    if ((chunks << 1) < count)
                    {
                        int i = count - 1;
                        ((Vector2*)c)[i] = Vector2.Max(((Vector2*)a)[i], ((Vector2*)b)[i]);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Vector3 elements are not packed into wider blocks here; each loop handles exactly one
        /// element per iteration, indexed from startIndex.
        /// </summary>
        unsafe void DoVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            Vector3* a = (Vector3*)state.GetParticleData(AIn, ParticleDataType.Vector3D) + startIndex;
            Vector3* b = (Vector3*)state.GetParticleData(BIn, ParticleDataType.Vector3D) + startIndex;
            Vector3* c = (Vector3*)state.GetParticleData(ResultOut, ParticleDataType.Vector3D) + startIndex;

            switch (Operator)
            {
                // Vector3's own operators work component-wise. For example, (1,2,3) + (4,5,6)
                // gives (5,7,9).
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i];

                    return;

                // Each component of b[i] is multiplied by dt before the add.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i] * dt;

                    return;

                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i];

                    return;

                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i] * dt;

                    return;

                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] - a[i];

                    return;

                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] * b[i];

                    return;

                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] / b[i];

                    return;

                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] / a[i];

                    return;

                // Vector3 has no remainder operator, so each element is copied and its X, Y and Z
                // are reduced one by one. The result is then stored, which keeps in-place use
                // correct when c is the same column as a.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector3 ai = a[i], bi = b[i];
                        ai.X %= bi.X;
                        ai.Y %= bi.Y;
                        ai.Z %= bi.Z;
                        c[i] = ai;
                    }

                    return;

                // The copied ai receives B % A in each component. Each component of ai is read
                // before it is overwritten, so the copy stays correct.
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector3 ai = a[i], bi = b[i];
                        ai.X = bi.X % ai.X;
                        ai.Y = bi.Y % ai.Y;
                        ai.Z = bi.Z % ai.Z;
                        c[i] = ai;
                    }

                    return;

                // Vector3.Min compares each of X, Y and Z separately, so the result can mix
                // components from both inputs.
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        c[i] = Vector3.Min(a[i], b[i]);

                    return;

                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        c[i] = Vector3.Max(a[i], b[i]);

                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Serves both Vector4D and Color data, and always requests the columns as Vector4D. One
        /// Vector4 is handled per iteration, with no tail step.
        /// </summary>
        unsafe void DoVector4DColor(ParticleSystemState state, float dt, int startIndex, int count)
        {
            Vector4* a = (Vector4*)state.GetParticleData(AIn, ParticleDataType.Vector4D) + startIndex;
            Vector4* b = (Vector4*)state.GetParticleData(BIn, ParticleDataType.Vector4D) + startIndex;
            Vector4* c = (Vector4*)state.GetParticleData(ResultOut, ParticleDataType.Vector4D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i];

                    return;

                // b[i] * dt scales all four components, including W; for a color that includes the
                // fourth channel.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i] * dt;

                    return;

                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i];

                    return;

                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i] * dt;

                    return;

                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] - a[i];

                    return;

                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] * b[i];

                    return;

                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] / b[i];

                    return;

                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] / a[i];

                    return;

                // Like the Vector3 case, the remainder is done per component on a copy, here
                // including W.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector4 ai = a[i], bi = b[i];
                        ai.X %= bi.X;
                        ai.Y %= bi.Y;
                        ai.Z %= bi.Z;
                        ai.W %= bi.W;
                        c[i] = ai;
                    }

                    return;

                // Swapped operands: each component becomes B % A, with the sign taken from the B
                // value.
                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                    {
                        Vector4 ai = a[i], bi = b[i];
                        ai.X = bi.X % ai.X;
                        ai.Y = bi.Y % ai.Y;
                        ai.Z = bi.Z % ai.Z;
                        ai.W = bi.W % ai.W;
                        c[i] = ai;
                    }

                    return;

                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        c[i] = Vector4.Min(a[i], b[i]);

                    return;

                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        c[i] = Vector4.Max(a[i], b[i]);

                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Integer path. Sums and products use C# int arithmetic, which in the default unchecked
        /// context wraps on overflow instead of throwing.
        /// </summary>
        unsafe void DoInt(ParticleSystemState state, float dt, int startIndex, int count)
        {
            int* a = (int*)state.GetParticleData(AIn, ParticleDataType.Int) + startIndex;
            int* b = (int*)state.GetParticleData(BIn, ParticleDataType.Int) + startIndex;
            int* c = (int*)state.GetParticleData(ResultOut, ParticleDataType.Int) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i];

                    return;

                // b[i] * dt is computed in float, then cast to int, which truncates toward zero.
                // For example, b = 5 and dt = 0.016 give 0.08, which truncates to 0, so a then
                // passes through unchanged.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + (int)(b[i] * dt);

                    return;

                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i];

                    return;

                // Truncation works the same way here. With b = 100 and dt = 0.016 the product is
                // 1.6, so 1 is subtracted.
                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - (int)(b[i] * dt);

                    return;

                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] - a[i];

                    return;

                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] * b[i];

                    return;

                // Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. A
                // zero in B throws DivideByZeroException partway through the loop, and elements
                // already written stay written.
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] / b[i];

                    return;

                // Computes B / A, so in this case a zero in the A column throws.
                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] / a[i];

                    return;

                // The int remainder keeps the sign of the dividend: -7 % 3 gives -1. A zero
                // divisor throws DivideByZeroException.
                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] % b[i];

                    return;

                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] % a[i];

                    return;

                // Takes the smaller of the two ints for each element through Mathx.Min.
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        c[i] = Mathx.Min(a[i], b[i]);

                    return;

                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        c[i] = Mathx.Max(a[i], b[i]);

                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// One IntVector2D is handled per iteration. Every operation here uses IntVector2D's own
        /// operators and its static Min and Max.
        /// </summary>
        unsafe void DoIntVector2D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            IntVector2D* a = (IntVector2D*)state.GetParticleData(AIn, ParticleDataType.IntVector2D) + startIndex;
            IntVector2D* b = (IntVector2D*)state.GetParticleData(BIn, ParticleDataType.IntVector2D) + startIndex;
            IntVector2D* c = (IntVector2D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector2D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i];

                    return;

                // b[i] is converted to Vector2D, scaled by dt in floating point, and converted
                // back to IntVector2D before the add. Any rounding comes from that conversion.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + (IntVector2D)((Vector2D)b[i] * dt);

                    return;

                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i];

                    return;

                // Uses the same float round trip as AddDt before subtracting.
                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - (IntVector2D)((Vector2D)b[i] * dt);

                    return;

                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] - a[i];

                    return;

                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] * b[i];

                    return;

                // Division and remainder come from the IntVector2D operators. How they treat a
                // zero divisor depends on those operators.
                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] / b[i];

                    return;

                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] / a[i];

                    return;

                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] % b[i];

                    return;

                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] % a[i];

                    return;

                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        c[i] = IntVector2D.Min(a[i], b[i]);

                    return;

                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        c[i] = IntVector2D.Max(a[i], b[i]);

                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same structure as the two-component integer path, using IntVector3D operators and
        /// Vector3D for the Dt scaling.
        /// </summary>
        unsafe void DoIntVector3D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            IntVector3D* a = (IntVector3D*)state.GetParticleData(AIn, ParticleDataType.IntVector3D) + startIndex;
            IntVector3D* b = (IntVector3D*)state.GetParticleData(BIn, ParticleDataType.IntVector3D) + startIndex;
            IntVector3D* c = (IntVector3D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector3D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i];

                    return;

                // Goes through Vector3D and back, so the scaled B term is rounded by the
                // conversion to IntVector3D.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + (IntVector3D)((Vector3D)b[i] * dt);

                    return;

                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i];

                    return;

                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - (IntVector3D)((Vector3D)b[i] * dt);

                    return;

                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] - a[i];

                    return;

                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] * b[i];

                    return;

                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] / b[i];

                    return;

                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] / a[i];

                    return;

                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] % b[i];

                    return;

                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] % a[i];

                    return;

                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        c[i] = IntVector3D.Min(a[i], b[i]);

                    return;

                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        c[i] = IntVector3D.Max(a[i], b[i]);

                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same structure again for four-component integer vectors, using Vector4D for the float
        /// step.
        /// </summary>
        unsafe void DoIntVector4D(ParticleSystemState state, float dt, int startIndex, int count)
        {
            IntVector4D* a = (IntVector4D*)state.GetParticleData(AIn, ParticleDataType.IntVector4D) + startIndex;
            IntVector4D* b = (IntVector4D*)state.GetParticleData(BIn, ParticleDataType.IntVector4D) + startIndex;
            IntVector4D* c = (IntVector4D*)state.GetParticleData(ResultOut, ParticleDataType.IntVector4D) + startIndex;

            switch (Operator)
            {
                case Operator.Add:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + b[i];

                    return;

                // Scales B through Vector4D and converts back to IntVector4D before adding A.
                case Operator.AddDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] + (IntVector4D)((Vector4D)b[i] * dt);

                    return;

                case Operator.Subtract:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - b[i];

                    return;

                case Operator.SubtractDt:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] - (IntVector4D)((Vector4D)b[i] * dt);

                    return;

                case Operator.InvSubtract:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] - a[i];

                    return;

                case Operator.Multiply:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] * b[i];

                    return;

                case Operator.Divide:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] / b[i];

                    return;

                case Operator.InvDivide:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] / a[i];

                    return;

                case Operator.Modulus:
                    for (int i = 0; i < count; i++)
                        c[i] = a[i] % b[i];

                    return;

                case Operator.InvModulus:
                    for (int i = 0; i < count; i++)
                        c[i] = b[i] % a[i];

                    return;

                // Uses IntVector4D.Min; its rule for combining components comes from that type.
                case Operator.Min:
                    for (int i = 0; i < count; i++)
                        c[i] = IntVector4D.Min(a[i], b[i]);

                    return;

                case Operator.Max:
                    for (int i = 0; i < count; i++)
                        c[i] = IntVector4D.Max(a[i], b[i]);

                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
