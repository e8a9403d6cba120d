// Stand-in for Il2CppInterop (the IL2CPP bridge MelonLoader uses) and the game's Il2CppSystem list type:
// every native object has a unique Pointer and can be TryCast to a subtype; native arrays and lists wrap managed ones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next;
        /// <summary>The native object's address: unique per object, a fresh one for every copy.</summary>
        public IntPtr Pointer { get; private set; } = (IntPtr)Interlocked.Increment(ref _next);
        protected void NewPointer() => Pointer = (IntPtr)Interlocked.Increment(ref _next);
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public abstract class Il2CppArrayBase<T> : IEnumerable<T>
    {
        protected readonly T[] Items;
        protected Il2CppArrayBase(T[] items) { Items = items; }
        public int Length => Items.Length;
        public T this[int i] { get => Items[i]; set => Items[i] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
        public static implicit operator T[](Il2CppArrayBase<T> a) => a?.Items;
    }

    public sealed class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : struct
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }
        public Il2CppStructArray(T[] items) : base(items) { }
        public static implicit operator Il2CppStructArray<T>(T[] a) => a == null ? null : new(a);
    }

    public sealed class Il2CppReferenceArray<T> : Il2CppArrayBase<T> where T : class
    {
        public Il2CppReferenceArray(T[] items) : base(items) { }
        public static implicit operator Il2CppReferenceArray<T>(T[] a) => a == null ? null : new(a);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}

// Namespaces the mod imports; nothing of theirs is called.
namespace Il2CppInterop.Runtime { public static class Il2CppRuntimeNamespace { } }
namespace Il2CppInterop.Runtime.Injection { public static class Il2CppInjectionNamespace { } }
