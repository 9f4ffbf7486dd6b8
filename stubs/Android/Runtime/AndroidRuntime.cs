// Stand-in for the called members of Android.Runtime: the binding attributes and the JNI helpers,
// which hand on to the fake JVM (Stubs.JavaVM).
using System;
using System.Collections;
using Java.Interop;
using Stubs.JavaVM;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public static class JNIEnv
    {
        public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : Jvm.NewLocal(text);

        public static string GetString(IntPtr handle, JniHandleOwnership transfer) => (string)Jvm.Take(handle, transfer);

        public static void DeleteLocalRef(IntPtr handle) => Jvm.DeleteLocal(handle);

        /// <summary>
        /// Hands back the peer's own handle, where the real JNIEnv makes a new local reference to
        /// it.
        /// </summary>
        public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;

        public static Array GetArray(IntPtr handle, JniHandleOwnership transfer, Type elementType)
        {
            var items = (object[])Jvm.Take(handle, transfer);
            if (items == null)
                return null;
            var array = Array.CreateInstance(elementType, items.Length);
            for (var i = 0; i < items.Length; i++)
                array.SetValue(Jvm.ToManaged(items[i], elementType), i);
            return array;
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged, without the exception-marshalling wrapper the real
        /// method puts around it.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class JavaDictionary
    {
        public static IDictionary FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => (IDictionary)Jvm.Take(handle, transfer);

        public static IntPtr ToLocalJniHandle(IDictionary dictionary) => dictionary == null ? IntPtr.Zero : Jvm.NewLocal(dictionary);
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Empty in this stub; the real method updates the resource id values of the app.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
