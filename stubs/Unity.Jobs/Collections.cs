// Stand-in for Unity.Collections: NativeArray/NativeSlice over managed memory, Allocator, container attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class DeallocateOnJobCompletionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Struct)] public sealed class NativeContainerAttribute : Attribute { }

    /// <summary>
    /// Array of structs over either a managed T[] (the usual case) or a byte[] seen as T (for
    /// mesh vertex/index streams, which code reinterprets). Copies share the same storage.
    /// </summary>
    [NativeContainer]
    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal T[] m_Array;
        internal byte[] m_Bytes;
        internal int m_Offset;   // element offset in m_Array, byte offset in m_Bytes
        internal int m_Length;

        /// <summary>
        /// The allocator and options are ignored: the managed array always starts zeroed, even with
        /// UninitializedMemory. Invalid or None are also accepted here, whereas Unity throws an
        /// ArgumentException for any allocator below Temp.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            m_Array = new T[length]; m_Bytes = null; m_Offset = 0; m_Length = length;
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            m_Array = (T[])array.Clone(); m_Bytes = null; m_Offset = 0; m_Length = array.Length;
        }

        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            m_Array = array.ToArray(); m_Bytes = null; m_Offset = 0; m_Length = m_Array.Length;
        }

        internal NativeArray(byte[] bytes, int byteOffset, int length)
        {
            m_Array = null; m_Bytes = bytes; m_Offset = byteOffset; m_Length = length;
        }

        internal NativeArray(T[] array, int offset, int length)
        {
            m_Array = array; m_Bytes = null; m_Offset = offset; m_Length = length;
        }

        public int Length => m_Length;
        public bool IsCreated => m_Array != null || m_Bytes != null;

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                if (m_Array != null) return m_Array[m_Offset + index];
                return MemoryMarshal.Read<T>(new ReadOnlySpan<byte>(m_Bytes, m_Offset + index * Unsafe.SizeOf<T>(), Unsafe.SizeOf<T>()));
            }
            set
            {
                CheckIndex(index);
                if (m_Array != null) { m_Array[m_Offset + index] = value; return; }
                MemoryMarshal.Write(new Span<byte>(m_Bytes, m_Offset + index * Unsafe.SizeOf<T>(), Unsafe.SizeOf<T>()), in value);
            }
        }

        private void CheckIndex(int index)
        {
            if (!IsCreated) throw new ObjectDisposedException("NativeArray", "The NativeArray has been deallocated or was never created.");
            if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
        }

        /// <summary>
        /// Only this copy is cleared. Other copies of the struct keep the storage and can still
        /// read and write it, whereas in Unity disposing frees the memory for every copy and later
        /// access through them throws.
        /// </summary>
        public void Dispose()
        {
            m_Array = null; m_Bytes = null; m_Length = 0;
        }

        /// <summary>
        /// Disposes at once instead of scheduling the disposal after inputDeps; handles in this
        /// stub are always complete.
        /// </summary>
        public Unity.Jobs.JobHandle Dispose(Unity.Jobs.JobHandle inputDeps) { Dispose(); return inputDeps; }

        public T[] ToArray()
        {
            var result = new T[m_Length];
            CopyTo(result);
            return result;
        }

        /// <summary>
        /// No length check is made, unlike Unity, which throws ArgumentException when the lengths
        /// differ. A longer array is filled only at the front, and a disposed array copies nothing
        /// instead of throwing.
        /// </summary>
        public void CopyTo(T[] array)
        {
            if (m_Array != null) { Array.Copy(m_Array, m_Offset, array, 0, m_Length); return; }
            for (int i = 0; i < m_Length; i++) array[i] = this[i];
        }

        public void CopyTo(NativeArray<T> array) { for (int i = 0; i < m_Length; i++) array[i] = this[i]; }

        public void CopyFrom(T[] array)
        {
            if (array.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            if (m_Array != null) { Array.Copy(array, 0, m_Array, m_Offset, m_Length); return; }
            for (int i = 0; i < m_Length; i++) this[i] = array[i];
        }

        public void CopyFrom(NativeArray<T> array)
        {
            if (array.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            for (int i = 0; i < m_Length; i++) this[i] = array[i];
        }

        public static void Copy(NativeArray<T> src, NativeArray<T> dst) => dst.CopyFrom(src);
        public static void Copy(T[] src, NativeArray<T> dst) => dst.CopyFrom(src);
        public static void Copy(NativeArray<T> src, T[] dst) => src.CopyTo(dst);
        public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
        {
            for (int i = 0; i < length; i++) dst[dstIndex + i] = src[srcIndex + i];
        }
        public static void Copy(T[] src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
        {
            for (int i = 0; i < length; i++) dst[dstIndex + i] = src[srcIndex + i];
        }
        public static void Copy(NativeArray<T> src, int srcIndex, T[] dst, int dstIndex, int length)
        {
            for (int i = 0; i < length; i++) dst[dstIndex + i] = src[srcIndex + i];
        }

        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > m_Length) throw new ArgumentOutOfRangeException(nameof(start));
            if (m_Array != null) return new NativeArray<T>(m_Array, m_Offset + start, length);
            return new NativeArray<T>(m_Bytes, m_Offset + start * Unsafe.SizeOf<T>(), length);
        }

        /// <summary>Same memory seen as U; the byte length must divide evenly.</summary>
        public NativeArray<U> Reinterpret<U>() where U : struct
        {
            int tSize = Unsafe.SizeOf<T>(), uSize = Unsafe.SizeOf<U>();
            // Integer division drops leftover bytes, so 3 floats (12 bytes) seen as an 8-byte type
            // give length 1, where Unity throws InvalidOperationException when the byte length
            // does not divide evenly.
            if (m_Bytes != null) return new NativeArray<U>(m_Bytes, m_Offset, m_Length * tSize / uSize);
            if (typeof(T) == typeof(U)) return new NativeArray<U>((U[])(object)m_Array, m_Offset, m_Length);
            // Managed storage can't be aliased as another type: copy to bytes, and the result no longer shares memory.
            var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(m_Array, m_Offset, m_Length)).ToArray();
            return new NativeArray<U>(bytes, 0, bytes.Length / uSize);
        }

        /// <summary>
        /// expectedTypeSize is ignored; Unity checks it against the size of T and throws on a
        /// mismatch.
        /// </summary>
        public NativeArray<U> Reinterpret<U>(int expectedTypeSize) where U : struct => Reinterpret<U>();

        public ReadOnly AsReadOnly() => new ReadOnly(this);

        public struct ReadOnly : IEnumerable<T>
        {
            private NativeArray<T> array;
            internal ReadOnly(NativeArray<T> a) { array = a; }
            public int Length => array.Length;
            public T this[int index] => array[index];
            public T[] ToArray() => array.ToArray();
            public IEnumerator<T> GetEnumerator() => array.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeArray<T> other) => ReferenceEquals(m_Array, other.m_Array) && ReferenceEquals(m_Bytes, other.m_Bytes) && m_Offset == other.m_Offset && m_Length == other.m_Length;
        public override bool Equals(object obj) => obj is NativeArray<T> o && Equals(o);
        public override int GetHashCode() => ((object)m_Array ?? m_Bytes)?.GetHashCode() ?? 0 ^ m_Offset;
        public static bool operator ==(NativeArray<T> a, NativeArray<T> b) => a.Equals(b);
        public static bool operator !=(NativeArray<T> a, NativeArray<T> b) => !a.Equals(b);
    }

    /// <summary>A view onto part of a NativeArray, sharing its storage.</summary>
    public struct NativeSlice<T> : IEnumerable<T> where T : struct
    {
        private NativeArray<T> view;

        public NativeSlice(NativeArray<T> array) : this(array, 0, array.Length) { }
        public NativeSlice(NativeArray<T> array, int start) : this(array, start, array.Length - start) { }
        public NativeSlice(NativeArray<T> array, int start, int length) { view = array.GetSubArray(start, length); }
        public NativeSlice(NativeSlice<T> slice, int start, int length) { view = slice.view.GetSubArray(start, length); }

        public int Length => view.Length;
        public int Stride => Unsafe.SizeOf<T>();
        public T this[int index] { get => view[index]; set => view[index] = value; }

        public void CopyFrom(NativeSlice<T> slice)
        {
            if (slice.Length != Length) throw new ArgumentException("Slice lengths do not match");
            for (int i = 0; i < Length; i++) view[i] = slice[i];
        }

        public void CopyFrom(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("Array length does not match");
            for (int i = 0; i < Length; i++) view[i] = array[i];
        }

        public void CopyTo(NativeArray<T> array) { for (int i = 0; i < Length; i++) array[i] = view[i]; }
        public void CopyTo(T[] array) { for (int i = 0; i < Length; i++) array[i] = view[i]; }
        public T[] ToArray() => view.ToArray();

        public static implicit operator NativeSlice<T>(NativeArray<T> array) => new NativeSlice<T>(array);

        public IEnumerator<T> GetEnumerator() => view.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NativeSliceExtensions
    {
        public static NativeSlice<T> Slice<T>(this NativeArray<T> array) where T : struct => new NativeSlice<T>(array);
        public static NativeSlice<T> Slice<T>(this NativeArray<T> array, int start) where T : struct => new NativeSlice<T>(array, start);
        public static NativeSlice<T> Slice<T>(this NativeArray<T> array, int start, int length) where T : struct => new NativeSlice<T>(array, start, length);
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute { }

    public static class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct => System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
        public static bool IsBlittable<T>() where T : struct => !RuntimeHelpers.IsReferenceOrContainsReferences<T>();
    }
}
