/*
 * Fills a particle data channel with random values drawn from a flexible range. The range's type
 * picks both the element type written and how each value is drawn. UpdateParticles chooses the
 * generator and dispatches on Range.Type to one Do method, which offsets the channel pointer by
 * startIndex and writes count values. The editor hooks show the Range field with its own editor
 * before the updater's other members.
 */
using System;

using Halfling.Graphics;
using Halfling.Random;
using Halfling.Geometry;

namespace Halfling.Particles.Updaters
{
    using Developer.Editing;
    using Gui.Quick;
    using Serialization;

    [ReflectiveSerialization( Explicit = true )]
    [SerialDerivedType( TypeName = "SetRandom" )]
    public partial class ParticleSetRandom : BaseParticleDataUpdater
    {
        [Serialize( Optional = true )]
        public ParticleDataID DataOut { get; set; }

        protected override void UpdateParticles( ParticleSystemState state, float dt, int startIndex, int count )
        {
            // Uses this updater's own generator when one is set, otherwise the application-wide
            // one.
            var rand = Rand ?? App.Rand;
            switch( Range.Type )
            {
                // Float and Angle share float storage, so both go through DoFloat.
                case ParticleDataType.Float:
                case ParticleDataType.Angle:
                    DoFloat( state, rand, startIndex, count );
                    break;
                case ParticleDataType.Vector2D:
                    DoVector2D( state, rand, startIndex, count );
                    break;
                case ParticleDataType.Vector3D:
                    DoVector3D( state, rand, startIndex, count );
                    break;
                // Vector4D and Color share four-component storage and use the same writer.
                case ParticleDataType.Vector4D:
                case ParticleDataType.Color:
                    DoVector4DColor( state, rand, startIndex, count );
                    break;
                case ParticleDataType.Int:
                    DoInt( state, rand, startIndex, count );
                    break;
                case ParticleDataType.IntVector2D:
                    DoIntVector2D( state, rand, startIndex, count );
                    break;
                case ParticleDataType.IntVector3D:
                    DoIntVector3D( state, rand, startIndex, count );
                    break;
                case ParticleDataType.IntVector4D:
                    DoIntVector4D( state, rand, startIndex, count );
                    break;
                // Any other range type throws ArgumentOutOfRangeException and leaves the channel
                // untouched.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Each Do method fetches the DataOut channel for its element type and advances to
        /// startIndex. It then writes count values, one draw per particle from the matching member
        /// of Range.
        /// </summary>
        private unsafe void DoFloat( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            var dataOut = ( float* ) state.GetParticleData( DataOut, ParticleDataType.Float ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.Single( Range.FloatRange );
        }
        private unsafe void DoVector2D( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            var dataOut = ( Vector2D* ) state.GetParticleData( DataOut, ParticleDataType.Vector2D ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.Vector2D( Range.Vector2DRange );
        }
        private unsafe void DoVector3D( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            var dataOut = ( Vector3D* ) state.GetParticleData( DataOut, ParticleDataType.Vector3D ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.Vector3D( Range.Vector3DRange );
        }
        private unsafe void DoVector4DColor( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            // Requests the channel as Vector4D even when Range.Type is Color.
            var dataOut = ( Vector4D* ) state.GetParticleData( DataOut, ParticleDataType.Vector4D ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.Vector4D( Range.Vector4DRange );
        }
        private unsafe void DoInt( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            var dataOut = ( int* ) state.GetParticleData( DataOut, ParticleDataType.Int ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.Int32( Range.IntRange );
        }
        private unsafe void DoIntVector2D( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            var dataOut = ( IntVector2D* ) state.GetParticleData( DataOut, ParticleDataType.IntVector2D ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.IntVector2D( Range.IntVector2DRange );
        }
        private unsafe void DoIntVector3D( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            var dataOut = ( IntVector3D* ) state.GetParticleData( DataOut, ParticleDataType.IntVector3D ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.IntVector3D( Range.IntVector3DRange );
        }
        private unsafe void DoIntVector4D( ParticleSystemState state, Rand r, int startIndex, int count )
        {
            var dataOut = ( IntVector4D* ) state.GetParticleData( DataOut, ParticleDataType.IntVector4D ) + startIndex;
            for( int i = 0; i < count; ++i )
                dataOut[ i ] = r.IntVector4D( Range.IntVector4DRange );
        }
        /// <summary>
        /// Hands the layout decision to the editor factory with the runtime type, so derived
        /// classes are laid out as themselves.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor( EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags )
        {
            return ef.GetEditorFormFactor( GetType(), member, this, curPath, flags );
        }
        object IEditable.OnEditorGui( QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags )
        {
            // Edits Range first, under the path suffix /Range, with the FlexRange editor and
            // stores the result back. The second call then shows the remaining members of this
            // updater and ignores its return value.
            Range = (FlexRange) ef.OnEditorGui( gui, typeof( FlexRange ), null, Range, curPath + "/Range", flags );
            ef.OnEditorGui( gui, GetType(), member, this, curPath, flags, ignoreReturnValue: true );
            // Returns this updater, which already holds the edited Range, as the edited object.
            return this;
        }
    }
}
