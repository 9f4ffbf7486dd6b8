/*
 * Shared extension helpers: fluent initializer support, permission checks on MiriTro objects,
 * UTF-8 and Base64 conversion chained with EncryptionManager and CompressionManager, JSON parsing,
 * property lookup, fire-and-forget tasks, semaphore scopes, color formatting and exception
 * unwrapping. The string and byte methods compose: Encrypt on a string goes UTF-8 bytes,
 * EncryptionManager, then Base64, while Decrypt on a string decodes Base64 before decrypting and
 * returns bytes, not text.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Sources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using Xamarin.Forms;
using MiriTro.ServerModels;
using System;
using MiriTro.Utilities;

namespace MiriTro
{
    public static class Extensions
    {
        /// <summary>
        /// Runs the action on the item and returns the item, so that it can be used inside an
        /// initializer.
        /// </summary>
        public static T Render<T>(this T item, Action<T> action)
        {
            action(item);
            return item;
        }

        public static bool IsNOTNullOrWhiteSpace(this string s) => !string.IsNullOrWhiteSpace(s);

        /// <summary>
        /// Returns false for a null object, null members or an unset permission, so callers need no
        /// null checks; true only for Masked.
        /// </summary>
        public static bool IsPermissionMasked(this MiriTro.Interfaces.IMiriTroObject o)
        {
            if (o == null)
            {
                return false;
            }

            if (o.MiriTroObjectMembers == null)
            {
                return false;
            }

            if (!o.MiriTroObjectMembers.Permission.HasValue)
            {
                return false;
            }

            return o.MiriTroObjectMembers.Permission == ObjectPermissions.Masked;
        }

        public static bool HasTranslateTag(this MiriTro.Interfaces.IMiriTroObject o)
        {
            return o.ContainTag("Translate");
        }

        /// <summary>
        /// Masked also counts as read-only here, so every masked object is read-only but not the
        /// reverse.
        /// </summary>
        public static bool IsPermissionReadOnly(this MiriTro.Interfaces.IMiriTroObject o)
        {
            if (o == null)
            {
                return false;
            }

            if (o.MiriTroObjectMembers == null)
            {
                return false;
            }

            if (!o.MiriTroObjectMembers.Permission.HasValue)
            {
                return false;
            }

            return o.MiriTroObjectMembers.Permission == ObjectPermissions.ReadOnly || o.MiriTroObjectMembers.Permission == ObjectPermissions.Masked;
        }

        public static byte[] ToUTF8Bytes(this string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        public static string ToUTF8String(this byte[] d)
        {
            return Encoding.UTF8.GetString(d);
        }

        public static string ToBase64String(this byte[] d)
        {
            return System.Convert.ToBase64String(d);
        }

        public static byte[] ToBase64Bytes(this string s)
        {
            return System.Convert.FromBase64String(s);
        }

        public static string Encrypt(this string s)
        {
            return EncryptionManager.Encrypt(s.ToUTF8Bytes()).ToBase64String();
        }

        public static string Encrypt(this JToken t)
        {
            return t.ToString(Formatting.None).Encrypt();
        }

        public static byte[] Decrypt(this byte[] d)
        {
            return EncryptionManager.Decrypt(d);
        }

        public static byte[] Decrypt(this string s)
        {
            return s.ToBase64Bytes().Decrypt();
        }

        public static byte[] Decompress(this byte[] d)
        {
            return CompressionManager.Decompress(d);
        }

        public static byte[] Decompress(this string s)
        {
            return s.ToBase64Bytes().Decompress();
        }

        public static byte[] Compress(this byte[] d)
        {
            return CompressionManager.Compress(d);
        }

        public static T DeserializeJSON<T> (this string s)
        {
            return JsonConvert.DeserializeObject<T> (s);
        }

        public static T DeserializeJSON<T> (this byte[] d)
        {
            return d.ToUTF8String ().DeserializeJSON<T> ();
        }

        /// <summary>
        /// The cast throws InvalidCastException when the parsed token is of another kind, for
        /// example asking for JObject when the bytes hold "[1]".
        /// </summary>
        public static T ParseJSON<T> (this byte[] d) where T : JToken
        {
            return (T)JToken.Parse (d.ToUTF8String ());
        }

        /// <summary>
        /// Returns the first property whose Property_Type_ID equals the enum value, converted by
        /// Helpers.ChangeType; with no match retVal stays default(T) and the result is false.
        /// </summary>
        public static bool GetPropertyValue<T>(this Objects o, ObjectPropertyTypes objectPropertyTypes, out T retVal)
        {
            retVal = default (T);

            foreach (var objectProperty in o.Object_Properties)
            {
                if (objectProperty.Property_Type_ID == (int)objectPropertyTypes)
                {
                    retVal = Helpers.ChangeType<T>(objectProperty.Property_Value);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A task that already completed successfully is ignored; a pending or faulted one is
        /// awaited in ForgetAwaited so its exception is observed and dropped. AsTask consumes the
        /// ValueTask, so it should not be awaited again afterwards.
        /// </summary>
        public static void Forget(this in ValueTask task)
        {
            if (!task.IsCompleted || task.IsFaulted)
            {
                ForgetAwaited(task.AsTask());
            }
        }

        public static void Forget<T>(this in ValueTask<T> task)
        {
            if (!task.IsCompleted || task.IsFaulted)
            {
                ForgetAwaited(task.AsTask());
            }
        }

        public static void Forget(this Task task)
        {
            if (!task.IsCompleted || task.IsFaulted)
            {
                ForgetAwaited(task);
            }
        }

        /// <summary>
        /// Callers discard the returned task; the empty catch keeps its exception from surfacing
        /// anywhere.
        /// </summary>
        private static async Task ForgetAwaited(Task task)
        {
            // No need to resume on the original SynchronizationContext, so use ConfigureAwait(false)
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext: false);
            }
            catch
            {
                // Nothing to do here
            }
        }

        /// <summary>
        /// Blocks until the semaphore is entered and returns a handle whose disposal releases it,
        /// so a using block holds the semaphore for its scope.
        /// </summary>
        public static IDisposable WaitRelease(this SemaphoreSlim o)
        {
            o.Wait();

            return new DisposableAction(() => o.Release());
        }

        /// <summary>
        /// If cancellation fires, WaitAsync throws and no handle is returned, so nothing is
        /// released.
        /// </summary>
        public static async Task<IDisposable> WaitReleaseAsync(this SemaphoreSlim o, CancellationToken cancellationToken = default)
        {
            await o.WaitAsync(cancellationToken);

            return new DisposableAction(() => o.Release());
        }

        public static string ToHTMLRgb(this Color c)
        {
            // Channels in 0..1 are scaled to 0..255 and truncated: red 1, green 0.5, blue 0 gives
            // "rgb(255,127, 0)"; alpha is dropped.
            return $"rgb({(int)(c.R * 255)},{(int)(c.G * 255)}, {(int)(c.B * 255)})";
        }

        /// <summary>
        /// Looks through MiriTroWrapingException layers only; returns null when another exception
        /// type or the end of the chain is reached. T is checked first, so a wrapping type can
        /// itself be returned.
        /// </summary>
        public static T UnwrapException<T>(this Exception ex) where T : Exception
        {
            // Example: a MiriTroWrapingException around an IOException returns that IOException
            // when asked for IOException, and null when asked for ArgumentException, since the
            // IOException is neither match nor wrapper. A null exception also gives null.
            while (true)
            {
                if (ex is T matchingException)
                {
                    return matchingException;
                }
                else if (ex is MiriTroWrapingException)
                {
                    ex = ex.InnerException;

                    continue;
                }

                return null;
            }
        }
    }
}
