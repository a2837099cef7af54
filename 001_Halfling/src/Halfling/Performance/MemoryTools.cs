using System;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Halfling.Performance
{
    /// <summary>
    /// Provides non-portable low-level memory operations and information.
    /// </summary>
    public static partial class MemoryTools
    {
        static MemoryTools()
        {
            _memcpy = CreateMemCpyFunction();
            _memset = CreateMemSetFunction();
        }

        /// <summary>
        /// High-speed memory copy function from C:
        /// void * memcpy ( void * destination, const void * source, size_t num );
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="source">The source.</param>
        /// <param name="bytes">The number of bytes.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void MemCpy(void* dest, void* source, int bytes)
        {
            _memcpy(dest, source, (uint)bytes);
        }

        /// <summary>
        /// High-speed memory copy function from C:
        /// void * memcpy ( void * destination, const void * source, size_t num );
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="source">The source.</param>
        /// <param name="bytes">The number of bytes.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void MemCpy(IntPtr dest, IntPtr source, int bytes)
        {
            _memcpy((void*)dest, (void*)source, (uint)bytes);
        }

        /// <summary>
        /// High-speed memory set function from C:
        /// void * memset ( void * destination, int value, size_t num );
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="value">The byte value.</param>
        /// <param name="bytes">The number of bytes.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void MemSet(void* dest, byte value, int bytes)
        {
            _memset(dest, value, (uint)bytes);
        }

        /// <summary>
        /// High-speed memory set function from C:
        /// void * memset ( void * destination, int value, size_t num );
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="value">The byte value.</param>
        /// <param name="bytes">The number of bytes.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void MemSet(IntPtr dest, byte value, int bytes)
        {
            _memset((void*)dest, value, (uint)bytes);
        }

        /// <summary>
        /// Allocates a block of memory that is aligned to the specified byte boundary.
        /// </summary>
        /// <param name="bytes">The number of bytes to allocate. Must be at least 1.</param>
        /// <param name="alignment">The alignment. Must be at least 1.</param>
        /// <param name="aligned">(OUTPUT) The pointer to the aligned block of memory.</param>
        /// <param name="deallocThis">(OUTPUT) The pointer to the actual block of memory (which you need only to deallocate).</param>
        public static void AllocAligned(int bytes, int alignment, out IntPtr aligned, out IntPtr deallocThis)
        {
            if (bytes < 1)
            {
                throw new ArgumentOutOfRangeException("bytes", "Bytes must be at least one.");
            }

            if (alignment < 1)
            {
                throw new ArgumentOutOfRangeException("aligned", "Alignment must be at least 1.");
            }

            deallocThis = Marshal.AllocHGlobal(bytes + alignment - 1);
            long addr = deallocThis.ToInt64();
            addr += (alignment - addr % alignment) % alignment;
            aligned = new IntPtr(addr);
        }

        /// <summary>
        /// Deallocates an aligned block of memory allocated by AllocAligned.
        /// </summary>
        /// <param name="deallocThis">The pointer returned via AllocAligned's deallocThis OUTPUT parameter.</param>
        public static void DeallocAligned(IntPtr deallocThis)
        {
            Marshal.FreeHGlobal(deallocThis);
        }

        // void* memcpy ( void * destination, const void * source, size_t num ); 
        private static MemCpyFunction CreateMemCpyFunction()
        {
            System.Reflection.Emit.DynamicMethod dm = new System.Reflection.Emit.DynamicMethod(
                "MemCpy",
                typeof(void),
                new Type[] { typeof(void*), typeof(void*), typeof(uint) },
                typeof(MemoryTools));
            System.Reflection.Emit.ILGenerator il = dm.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);      // dest pointer
            il.Emit(OpCodes.Ldarg_1);      // source pointer
            il.Emit(OpCodes.Ldarg_2);      // byte count
            il.Emit(System.Reflection.Emit.OpCodes.Cpblk);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            return (MemCpyFunction)dm.CreateDelegate(typeof(MemCpyFunction));
        }

        //    void* memset ( void * destination, int value, size_t num );
        private static MemSetFunction CreateMemSetFunction()
        {
            System.Reflection.Emit.DynamicMethod dm = new System.Reflection.Emit.DynamicMethod("MemSet",
                typeof(void),
                new Type[] { typeof(void*), typeof(byte), typeof(uint) },
                typeof(MemoryTools));
            System.Reflection.Emit.ILGenerator il = dm.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);      // dest pointer
            il.Emit(OpCodes.Ldarg_1);      // value
            il.Emit(OpCodes.Ldarg_2);      // byte count
            il.Emit(System.Reflection.Emit.OpCodes.Initblk);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            return (MemSetFunction)dm.CreateDelegate(typeof(MemSetFunction)); 
        }
    }
}
