// Stand-in for the Android Java bridge (AndroidJavaObject/Class/Proxy/Runnable): the build is the
// desktop one, so no Java runs; calls answer nothing. And the namespaces src names only in a using
// (UnityEditor, UnityEngine.Pool, UnityEngine.Playables, UnityEngine.Serialization).
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaException : Exception { }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T GetStatic<T>(string fieldName) => default;
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
    }
}

namespace UnityEditor { internal static class Namespace { } }
namespace UnityEngine.Pool { internal static class Namespace { } }
namespace UnityEngine.Playables { internal static class Namespace { } }
namespace UnityEngine.Serialization { internal static class Namespace { } }
