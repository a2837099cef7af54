/*
 * Copies a block of bytes between two raw pointers through a delegate to a dynamic method, built
 * once when the type is initialised, whose body is the IL cpblk instruction.
 */
using System;

namespace Halfling
{
    static partial class MemoryTools
    {
        unsafe delegate void MemCpyFunction( void* dest, void* source, UInt32 bytes );

        static readonly MemCpyFunction _memcpy;

        static MemoryTools()
        {
            _memcpy = CreateMemCpyFunction();
        }

        public unsafe static void MemCpy( void* dest, void* source, int bytes )
        {
            // The count is cast to UInt32 unchecked, so it must not be negative: -1 would become
            // 4294967295.
            _memcpy( dest, source, (UInt32)(bytes) );
        }

        static MemCpyFunction CreateMemCpyFunction()
        {
            var m = new System.Reflection.Emit.DynamicMethod( "MemCpy", typeof( void ), new Type[] { typeof( void* ), typeof( void* ), typeof( UInt32 ) }, typeof( MemoryTools ) );
            var il = m.GetILGenerator();
            il.Emit( System.Reflection.Emit.OpCodes.Ldarg_0 );
            il.Emit( System.Reflection.Emit.OpCodes.Ldarg_1 );
            il.Emit( System.Reflection.Emit.OpCodes.Ldarg_2 );
            // cpblk takes the destination, source and byte count from the stack in that order, so
            // the three loads must stay in argument order.
            il.Emit( System.Reflection.Emit.OpCodes.Cpblk );
            il.Emit( System.Reflection.Emit.OpCodes.Ret );
            return (MemCpyFunction)m.CreateDelegate( typeof( MemCpyFunction ) );
        }
    }
}
