// Stand-in for the called members of Java.Interop: the peer members of a bound Java class, whose
// method calls the fake JVM (Stubs.JavaVM) dispatches to the C# objects that play the Java side.
using System;
using System.Runtime.InteropServices;
using Stubs.JavaVM;

namespace Java.Interop
{
    public interface IJavaPeerable
    {
        JniObjectReference PeerReference { get; }
    }

    public readonly struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) => Handle = handle;

        public IntPtr Handle { get; }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        [FieldOffset(0)] internal byte Z;
        [FieldOffset(0)] internal int I;
        [FieldOffset(0)] internal long J;
        [FieldOffset(0)] internal float F;
        [FieldOffset(0)] internal double D;
        [FieldOffset(0)] internal IntPtr L;

        public JniArgumentValue(bool value) : this() => Z = (byte)(value ? 1 : 0);
        public JniArgumentValue(int value) : this() => I = value;
        public JniArgumentValue(long value) : this() => J = value;
        public JniArgumentValue(float value) : this() => F = value;
        public JniArgumentValue(double value) : this() => D = value;
        public JniArgumentValue(IntPtr value) : this() => L = value;
    }

    public class JniType
    {
        internal JniType(string name) => PeerReference = new JniObjectReference(Jvm.ClassHandle(name));

        public JniObjectReference PeerReference { get; }
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniType(jniPeerTypeName);
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
            StaticFields = new JniStaticFields(this);
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniType JniPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }
        public JniStaticFields StaticFields { get; }

        public sealed unsafe class JniInstanceMethods
        {
            private readonly JniPeerMembers _members;

            internal JniInstanceMethods(JniPeerMembers members) => _members = members;

            public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) =>
                new JniObjectReference(Jvm.NewInstance(_members.JniPeerTypeName, declaringType, constructorSignature, parameters));

            /// <summary>
            /// Does nothing, because StartCreateInstance here already runs the played constructor
            /// through Jvm.NewInstance; the real pair can split allocation from running the
            /// constructor.
            /// </summary>
            public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
            {
            }

            /// <summary>
            /// Rather than making a JNI method call, this looks up the member id on the C# object
            /// behind the peer's handle and runs it by reflection, so virtual and abstract calls
            /// behave the same.
            /// </summary>
            private object Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) =>
                Jvm.Invoke(Jvm.Get(self.PeerReference.Handle), encodedMember, parameters);

            public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) =>
                new JniObjectReference(Jvm.ToHandle(Invoke(encodedMember, self, parameters)));

            public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);

            public int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Invoke(encodedMember, self, parameters);

            public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (bool)Invoke(encodedMember, self, parameters);

            public double InvokeVirtualDoubleMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (double)Invoke(encodedMember, self, parameters);

            public JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => InvokeVirtualObjectMethod(encodedMember, self, parameters);

            public void InvokeAbstractVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);

            public int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Invoke(encodedMember, self, parameters);

            public bool InvokeAbstractBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (bool)Invoke(encodedMember, self, parameters);
        }

        public sealed unsafe class JniStaticMethods
        {
            private readonly JniPeerMembers _members;

            internal JniStaticMethods(JniPeerMembers members) => _members = members;

            public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) =>
                new JniObjectReference(Jvm.ToHandle(Jvm.InvokeStatic(_members.JniPeerTypeName, encodedMember, parameters)));
        }

        public sealed unsafe class JniStaticFields
        {
            private readonly JniPeerMembers _members;

            internal JniStaticFields(JniPeerMembers members) => _members = members;

            /// <summary>
            /// No field is read: a static method of the played class that is marked with this
            /// field's id answers the read, unlike the real JNI static field access.
            /// </summary>
            public JniObjectReference GetObjectValue(string encodedMember) =>
                new JniObjectReference(Jvm.ToHandle(Jvm.InvokeStatic(_members.JniPeerTypeName, encodedMember, null)));
        }
    }
}
