// Stand-in for the Java VM under the bindings: a handle table of the C# objects that play the Java
// side ([JavaClass] classes whose [JavaMember] methods answer "name.(signature)" ids), the managed
// peers bound to them, and calls from the Java side back into managed peers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Runtime;
using Java.Interop;

namespace Stubs.JavaVM
{
    /// <summary>Marks a C# class that plays the Java class of the given JNI name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>Marks the method that answers a "name.(signature)" member id of its Java class.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = true)]
    public sealed class JavaMemberAttribute : Attribute
    {
        public JavaMemberAttribute(string id) => Id = id;

        public string Id { get; }
    }

    /// <summary>The Java side of a managed class derived from a Java class.</summary>
    public sealed class ManagedPeer
    {
        internal ManagedPeer(Java.Lang.Object peer) => Peer = peer;

        public Java.Lang.Object Peer { get; }

        public override string ToString() => Peer.GetType().FullName;
    }

    public static unsafe class Jvm
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions;

        private static long _nextHandle = 0x1000;
        private static readonly ConcurrentDictionary<IntPtr, object> _objects = new();
        private static readonly ConcurrentDictionary<IntPtr, bool> _locals = new();
        /// <summary>
        /// Keyed by reference, so each Java-side object has exactly one handle; real JNI can give
        /// the same object different handle values.
        /// </summary>
        private static readonly Dictionary<object, IntPtr> _stable = new(ReferenceEqualityComparer.Instance);
        private static readonly ConcurrentDictionary<IntPtr, Java.Lang.Object> _peers = new();
        private static readonly ConcurrentDictionary<string, IntPtr> _classes = new();

        private static IntPtr NextHandle() => new IntPtr(Interlocked.Increment(ref _nextHandle));

        public static IntPtr ClassHandle(string name) => _classes.GetOrAdd(name, n => StableHandle("class " + n));

        /// <summary>
        /// Locals are not freed when a call returns, as JNI frees them; they stay until
        /// DeleteLocal, or until a read with TransferLocalRef releases them.
        /// </summary>
        public static IntPtr NewLocal(object value)
        {
            var handle = NextHandle();
            _objects[handle] = value;
            _locals[handle] = true;
            return handle;
        }

        /// <summary>The one handle of an object that lives on the Java side, for as long as it lives.</summary>
        public static IntPtr StableHandle(object value)
        {
            lock (_stable)
            {
                if (!_stable.TryGetValue(value, out var handle))
                {
                    _stable[value] = handle = NextHandle();
                    _objects[handle] = value;
                }
                return handle;
            }
        }

        public static object Get(IntPtr handle) => handle == IntPtr.Zero ? null : _objects.TryGetValue(handle, out var value) ? value : throw new ArgumentException($"Invalid JNI handle 0x{handle:x}");

        /// <summary>Reads a handle; a local reference handed over with TransferLocalRef is released.</summary>
        public static object Take(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = Get(handle);
            if (transfer == JniHandleOwnership.TransferLocalRef)
                DeleteLocal(handle);
            return value;
        }

        public static void DeleteLocal(IntPtr handle)
        {
            if (_locals.TryRemove(handle, out _))
                _objects.TryRemove(handle, out _);
        }

        /// <summary>
        /// Strings, arrays and dictionaries get a new local handle on each call; any other object
        /// gets its stable handle, which DeleteLocal leaves in place, unlike the local reference
        /// JNI would return.
        /// </summary>
        public static IntPtr ToHandle(object value) => value switch
        {
            null => IntPtr.Zero,
            string or Array or IDictionary => NewLocal(value),
            _ => StableHandle(value)
        };

        /// <summary>
        /// A managed subclass gets no generated Java class; its Java side is only a ManagedPeer
        /// that holds it.
        /// </summary>
        public static IntPtr NewManagedPeer(Java.Lang.Object peer) => StableHandle(new ManagedPeer(peer));

        public static void RegisterPeer(IntPtr handle, Java.Lang.Object peer)
        {
            if (handle != IntPtr.Zero)
                _peers[handle] = peer;
        }

        public static void UnregisterPeer(IntPtr handle, Java.Lang.Object peer)
        {
            if (handle == IntPtr.Zero || !_peers.TryGetValue(handle, out var registered) || registered != peer)
                return;
            _peers.TryRemove(handle, out _);
            if (_objects.TryGetValue(handle, out var javaSide) && javaSide is ManagedPeer)
            {
                _objects.TryRemove(handle, out _);
                lock (_stable)
                    _stable.Remove(javaSide);
            }
        }

        /// <summary>
        /// The managed object for a Java-side value: a string as it is, the peer already bound to
        /// it, or a new peer of the bound class for its Java class (its Invoker when that class is
        /// abstract).
        /// </summary>
        public static object ToManaged(object javaSide, Type type)
        {
            switch (javaSide)
            {
                case null:
                    return null;
                case ManagedPeer managedPeer:
                    return managedPeer.Peer;
                case string or IDictionary or ValueType:
                    return javaSide;
            }

            var handle = StableHandle(javaSide);
            lock (_peers)
            {
                if (_peers.TryGetValue(handle, out var peer))
                    return peer;
                var peerType = BoundType(JavaClassName(javaSide.GetType()), type);
                return Activator.CreateInstance(peerType, Members | BindingFlags.Instance, null, new object[] { handle, JniHandleOwnership.DoNotTransfer }, null);
            }
        }

        private static string JavaClassName(Type type) =>
            type.GetCustomAttribute<JavaClassAttribute>(true)?.Name ?? throw new ArgumentException($"{type} plays no Java class");

        private static IEnumerable<Type> LoadedTypes() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        private static Type BoundType(string javaClass, Type wanted)
        {
            var bound = LoadedTypes().FirstOrDefault(t => !t.IsAbstract && !t.IsInterface && wanted.IsAssignableFrom(t)
                && t.GetCustomAttribute<RegisterAttribute>(false)?.Name == javaClass);
            if (bound != null)
                return bound;
            if (!wanted.IsAbstract && !wanted.IsInterface)
                return wanted;
            return wanted.Assembly.GetType(wanted.FullName + "Invoker", true);
        }

        private static readonly ConcurrentDictionary<string, Type> _javaClasses = new();

        private static Type JavaClass(string name)
        {
            if (_javaClasses.TryGetValue(name, out var type))
                return type;
            type = LoadedTypes().FirstOrDefault(t => t.GetCustomAttribute<JavaClassAttribute>(false)?.Name == name)
                ?? throw new TypeLoadException($"No Java class {name}");
            return _javaClasses[name] = type;
        }

        private static MethodBase FindMember(Type type, string id, BindingFlags flags)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var member = t.GetMembers(Members | flags | BindingFlags.DeclaredOnly).OfType<MethodBase>()
                    .FirstOrDefault(m => m.GetCustomAttributes<JavaMemberAttribute>().Any(a => a.Id == id));
                if (member != null)
                    return member;
            }
            throw new MissingMethodException($"{type.Name} does not play Java member {id}");
        }

        /// <summary>The kinds of the parameters of a JNI signature: L for a reference, else the primitive letter.</summary>
        private static List<char> ParameterKinds(string id)
        {
            var kinds = new List<char>();
            var start = id.IndexOf('(') + 1;
            for (var i = start; id[i] != ')'; i++)
            {
                var array = false;
                while (id[i] == '[') { array = true; i++; }
                if (id[i] == 'L')
                    i = id.IndexOf(';', i);
                kinds.Add(array || id[i] == ';' ? 'L' : id[i]);
            }
            return kinds;
        }

        private static object[] Arguments(string id, JniArgumentValue* args) =>
            ParameterKinds(id).Select((kind, i) => kind switch
            {
                'L' => Get(args[i].L),
                'Z' => args[i].Z != 0,
                'I' => args[i].I,
                'J' => args[i].J,
                'F' => args[i].F,
                'D' => (object)args[i].D,
                _ => throw new NotSupportedException($"JNI type {kind} in {id}")
            }).ToArray();

        public static object Invoke(object target, string id, JniArgumentValue* args) =>
            FindMember(target.GetType(), id, BindingFlags.Instance).Invoke(target, BindingFlags.DoNotWrapExceptions, null, Arguments(id, args), null);

        public static object InvokeStatic(string javaClass, string id, JniArgumentValue* args) =>
            FindMember(JavaClass(javaClass), id, BindingFlags.Static).Invoke(null, BindingFlags.DoNotWrapExceptions, null, Arguments(id, args), null);

        public static IntPtr NewInstance(string javaClass, Type declaringType, string signature, JniArgumentValue* args)
        {
            var name = declaringType.GetCustomAttribute<RegisterAttribute>(false)?.Name ?? javaClass;
            var ctor = FindMember(JavaClass(name), "<init>." + signature, BindingFlags.Instance);
            return StableHandle(((ConstructorInfo)ctor).Invoke(BindingFlags.DoNotWrapExceptions, null, Arguments("<init>." + signature, args), null));
        }

        /// <summary>
        /// A Java-side call of a Java interface method implemented by a managed peer: the method
        /// registered with that name and signature runs, with its arguments made managed.
        /// </summary>
        public static void CallManaged(object javaSide, string name, string signature, params object[] args)
        {
            var peer = (Java.Lang.Object)ToManaged(javaSide, typeof(Java.Lang.Object));
            // Unlike a JVM, which calls the native method registered through the connector, this
            // finds the interface method by its Register name and signature and invokes the peer's
            // implementation directly, so the Connector is never used.
            var method = peer.GetType().GetInterfaces().SelectMany(i => i.GetMethods())
                .First(m => m.GetCustomAttribute<RegisterAttribute>() is { } r && r.Name == name && r.Signature == signature);
            var map = peer.GetType().GetInterfaceMap(method.DeclaringType);
            var target = map.TargetMethods[Array.IndexOf(map.InterfaceMethods, method)];
            var parameters = method.GetParameters();
            target.Invoke(peer, Members | BindingFlags.Instance, null, args.Select((a, i) => ToManaged(a, parameters[i].ParameterType)).ToArray(), null);
        }
    }
}
