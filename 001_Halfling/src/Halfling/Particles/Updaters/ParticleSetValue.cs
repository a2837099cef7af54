/*
 * Writes one constant into every particle of the given range of the DataOut channel. The constant
 * is held in a flexible value whose type picks the element type. UpdateParticles dispatches on
 * Value.Type, and each case fetches the channel with the matching element type, offsets it by
 * startIndex and fills count slots. The editor hooks show Value with its own editor before the
 * updater's other members.
 */
using System;
using System.Reflection;

namespace Halfling.Particles.Updaters
{
    using Developer.Editing;
    using Geometry;
    using Gui.Quick;
    using Serialization;

    [ReflectiveSerialization( Explicit = true )]
    [SerialDerivedType( TypeName = "SetValue" )]
    public partial class ParticleSetValue : BaseParticleDataUpdater
    {
        [Serialize( Optional = true )]
        public ParticleDataID DataOut { get; set; }

        protected override unsafe void UpdateParticles( ParticleSystemState state, float dt, int startIndex, int count )
        {
            // Each case has its own braced block so that each can declare a dataOut pointer of a
            // different element type.
            switch( Value.Type )
            {
                // Float and Angle share float storage and both read Value.FloatValue.
                case ParticleDataType.Float:
                case ParticleDataType.Angle:
                    {
                        var dataOut = ( float* ) state.GetParticleData( DataOut, ParticleDataType.Float ) + startIndex;
                        // Every particle in the range gets the same value; e.g. startIndex 10 and
                        // count 3 set slots 10, 11 and 12.
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.FloatValue;
                        break;
                    }
                case ParticleDataType.Vector2D:
                    {
                        var dataOut = ( Vector2D* ) state.GetParticleData( DataOut, ParticleDataType.Vector2D ) + startIndex;
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.Vector2DValue;
                        break;
                    }
                case ParticleDataType.Vector3D:
                    {
                        var dataOut = ( Vector3D* ) state.GetParticleData( DataOut, ParticleDataType.Vector3D ) + startIndex;
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.Vector3DValue;
                        break;
                    }
                // Vector4D and Color share four-component storage: the channel is requested as
                // Vector4D and filled from Vector4DValue.
                case ParticleDataType.Vector4D:
                case ParticleDataType.Color:
                    {
                        var dataOut = ( Vector4D* ) state.GetParticleData( DataOut, ParticleDataType.Vector4D ) + startIndex;
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.Vector4DValue;
                        break;
                    }
                case ParticleDataType.Int:
                    {
                        var dataOut = ( int* ) state.GetParticleData( DataOut, ParticleDataType.Int ) + startIndex;
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.IntValue;
                        break;
                    }
                case ParticleDataType.IntVector2D:
                    {
                        var dataOut = ( IntVector2D* ) state.GetParticleData( DataOut, ParticleDataType.IntVector2D ) + startIndex;
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.IntVector2DValue;
                        break;
                    }
                case ParticleDataType.IntVector3D:
                    {
                        var dataOut = ( IntVector3D* ) state.GetParticleData( DataOut, ParticleDataType.IntVector3D ) + startIndex;
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.IntVector3DValue;
                        break;
                    }
                case ParticleDataType.IntVector4D:
                    {
                        var dataOut = ( IntVector4D* ) state.GetParticleData( DataOut, ParticleDataType.IntVector4D ) + startIndex;
                        for( int i = 0; i < count; ++i )
                            dataOut[ i ] = Value.IntVector4DValue;
                        break;
                    }
                // Any other value type throws ArgumentOutOfRangeException without writing
                // anything.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Hands the layout decision to the editor factory with the runtime type, so derived
        /// classes are laid out as themselves.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor( EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags )
        {
            return ef.GetEditorFormFactor( GetType(), member, this, curPath, flags );
        }
        object IEditable.OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags )
        {
            // Edits Value first, under the /Value path, and stores it back. The second call shows
            // the remaining members and its return value is ignored. Returning this hands the
            // updater itself back as the edited object.
            Value = (FlexValue) ef.OnEditorGui( gui, typeof( FlexValue ), null, Value, curPath + "/Value", flags );
            ef.OnEditorGui( gui, GetType(), member, this, curPath, flags, ignoreReturnValue: true );
            return this;
        }
    }
}
