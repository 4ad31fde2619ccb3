// Stand-in for Il2CppInterop (the IL2CPP interop runtime): the struct array that Unity calls take.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppStructArray<T> where T : unmanaged
{
    readonly T[] _a;
    public Il2CppStructArray(long size) => _a = new T[size];
    public Il2CppStructArray(T[] arr) => _a = arr;
    public int Length => _a.Length;
    public T this[int i] { get => _a[i]; set => _a[i] = value; }
    public static implicit operator T[](Il2CppStructArray<T> a) => a?._a;
    public static implicit operator Il2CppStructArray<T>(T[] a) => a == null ? null : new(a);
}
