/*
 * Collects static helpers for a Xamarin.Forms app: running work on the main thread with exceptions
 * logged instead of thrown, parsing configuration strings into dates, arrays, keyboards and event
 * types, finding form objects, converting loosely typed and JSON values, and disposing
 * collections. The central piece is InvokeUIAction, which wraps a page action in UIInvokerHelper.
 * That helper shows optional progress and runs the action, optionally through the page's task
 * synchronizer. It then maps any failure to Succeeded, Abort or Retry, shows localized alerts on
 * the main thread, and retries once after recreating the session or applying OAuth details.
 * ChangeType, TryChangeType and ParseArray all route conversions through ChangeTypeHelper. The
 * event-name map is built once, on first use, under a lock and then reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ByteSizeLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Managers.Web;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

#nullable enable
namespace MiriTro.Utilities;

public static class Helpers
{
    /// <summary>
    /// Log key passed to SafeBeginInvokeOnMainThread when showing an error alert throws, so those
    /// failures are logged under a fixed label instead of the generic one.
    /// </summary>
    private static readonly string FAILED_TO_DISPLAYALERT_ERROR = "Failed to DisplayAlert";

    public static bool DefaultEnabledValue = true;
    /// <summary>
    /// Event-name lookup cache; it stays null until the first ParseEventType(string) call fills it,
    /// and it is assigned only as a finished dictionary.
    /// </summary>
    private static Dictionary<string, EventTypes>? _eventTypesByName = null;

    /// <summary>
    /// Dispatches by property name through a fresh GetObjectPropertyHelper; an unknown name, or a
    /// property the object's type does not support, throws an Exception rather than returning null.
    /// </summary>
    public static object? GetObjectProperty(this IMiriTroObject miriTroObject, string propertyName) =>
        new GetObjectPropertyHelper(miriTroObject).GetPropertyValue(propertyName);

    /// <summary>
    /// Adapts a synchronous action to the Func&lt;Task&gt; overload by returning a null task, which
    /// UIInvokerHelper treats as already complete; the returned Task is the same Task&lt;bool&gt;,
    /// typed without its result.
    /// </summary>
    public static Task InvokeUIAction(this IMiriTroPage page, Action action, ProgressTypes progressType = ProgressTypes.Delayed,
        bool synchronizeTask = false) =>
        InvokeUIAction(page, () => { action(); return null; }, progressType, synchronizeTask);

    /// <summary>
    /// Builds a UIInvokerHelper and runs it; the result is true only when the action finished
    /// without error within two attempts, and false for aborted, exhausted or unexpected failures,
    /// which are reported or logged instead of thrown.
    /// </summary>
    public static Task<bool> InvokeUIAction(this IMiriTroPage page, Func<Task> action,
        ProgressTypes progressType = ProgressTypes.Delayed, bool synchronizeTask = false, bool background = false) =>
        new UIInvokerHelper(page, action, progressType, synchronizeTask, background).Invoke();

    /// <summary>
    /// Joins only parts that contain non-whitespace text, so the separator never doubles up around
    /// blanks: (", ", "a", " ", null, "b") gives "a, b". A null or empty parts array gives an empty
    /// string.
    /// </summary>
    public static string ConcatNonWhiteSpaceStrings(string separator, params string[] parts) =>
		parts is not null && parts.Any()
		? string.Join(separator, parts?.Where(i => !string.IsNullOrWhiteSpace(i)))
		: string.Empty;

	/// <summary>
	/// Runs action inline when already on the main thread, otherwise queues it there without
	/// waiting; in both paths an exception is caught and logged under logKey, or under a generic
	/// label when logKey is blank, so it never reaches the caller or the dispatcher.
	/// </summary>
	public static void SafeBeginInvokeOnMainThread(Action action, string logKey = "")
    {
        if (MainThread.IsMainThread)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrWhiteSpace(logKey))
                    LogManager.Error(ex, logKey);
                else
                    LogManager.Error(ex, "Uncaught exception");
            }
            // Returning here keeps the action from also being queued through the dispatcher below.
            return;
        }

        Device.BeginInvokeOnMainThread(new Action(() =>
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrWhiteSpace(logKey))
                    LogManager.Error(ex, logKey);
                else
                    LogManager.Error(ex, "Uncaught exception");
            }
        }));
    }

    /// <summary>
    /// Task-returning variant; it does not await the action, so it starts SafeAction and returns at
    /// once whether or not it is on the main thread.
    /// </summary>
    public static void SafeBeginInvokeOnMainThread(Func<Task> action, string? logKey = null)
    {
        if (MainThread.IsMainThread)
        {
            SafeAction(action, logKey);
            return;
        }

        Device.BeginInvokeOnMainThread(new Action(() => SafeAction(action, logKey)));
    }

    /// <summary>
    /// async void lets the task be awaited without the caller waiting, and the try/catch here is
    /// what observes exceptions thrown during the awaited work; without it they would be raised on
    /// the synchronization context with no handler.
    /// </summary>
    private static async void SafeAction(Func<Task> action, string? logKey = null)
    {
        try
        {
            await action?.Invoke();
        }
        catch (Exception ex)
        {
            if (!string.IsNullOrWhiteSpace(logKey))
                LogManager.Error(ex, logKey);
            else
                LogManager.Error(ex, "Uncaught exception");
        }
    }

    /// <summary>
    /// Same null-task adaptation as InvokeUIAction, so synchronous work follows the awaited path
    /// below.
    /// </summary>
    public static Task InvokeOnMainThread(Action action) =>
        InvokeOnMainThread(() => { action(); return null; });

    /// <summary>
    /// Unlike SafeBeginInvokeOnMainThread, this waits for the action and its task to finish and
    /// lets exceptions reach the caller.
    /// </summary>
    public static async Task InvokeOnMainThread(Func<Task> action)
    {
        if (MainThread.IsMainThread)
        {
            // On the main thread the action runs directly, so any exception propagates straight
            // out of this method.
            var task = action();
            if (task is not null) await task;
        }
        else
        {
            // The completion source carries completion, or the exception from the dispatched
            // lambda, back to the awaiting caller, because BeginInvokeOnMainThread returns nothing
            // to wait on.
            var tcs = new TaskCompletionSource<object?>();
            Device.BeginInvokeOnMainThread(new Action(async () =>
            {
                try
                {
                    var task = action();
                    if (task is not null) await task;
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }));
            await tcs.Task;
        }
    }

    /// <summary>
    /// Reads a default-time expression. Blank text, "now" in any case, text the pattern does not
    /// match, or an amount that is not an integer all yield the current time. Example:
    /// "Now.AddDays(-3)" matches with Part "Days" and Amount "-3", giving three days ago;
    /// "Now.AddHours(1.5)" fails int parsing and gives now.
    /// </summary>
    public static DateTime GetDefaultDateTime(string defaultTime)
    {
        if (string.IsNullOrWhiteSpace(defaultTime))
            return DateTime.Now;

        if (defaultTime.Trim().ToLower() == "now")
            return DateTime.Now;

        // The pattern is case-sensitive and unanchored, so "Now.Add" must be written exactly but
        // may sit inside longer text; Amount takes everything up to the last closing parenthesis.
        var regexMatch = Regex.Match(defaultTime.Trim(), @"Now\.Add(?<Part>Seconds|Minutes|Hours|Days|Months|Years)\((?<Amount>.+)\)");
        if (!regexMatch.Success)
            return DateTime.Now;

        if (!int.TryParse(regexMatch.Groups["Amount"].Value.Trim(), out int amount))
            return DateTime.Now;

        return regexMatch.Groups["Part"].Value.Trim().ToLower() switch
        {
            "seconds" => DateTime.Now.AddSeconds(amount),
            "minutes" => DateTime.Now.AddMinutes(amount),
            "hours" => DateTime.Now.AddHours(amount),
            "days" => DateTime.Now.AddDays(amount),
            "months" => DateTime.Now.AddMonths(amount),
            "years" => DateTime.Now.AddYears(amount),
            _ => DateTime.Now,
        };
    }

    /// <summary>
    /// Splits on commas, trims each piece and converts it with ChangeType&lt;T&gt;; blank text
    /// gives null. A piece that cannot convert falls back to its string form inside
    /// ChangeTypeHelper, so the cast to a value type such as int throws, and that is caught and
    /// logged, nulling the whole result: "1, 2,3" gives [1,2,3] but "1,x" gives null.
    /// </summary>
    public static T[]? ParseArray<T>(string text)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            return text
                .Split(',')
                .Select(v => ChangeType<T>(v.Trim()))
                .ToArray();
        }
        catch (Exception ex)
        {
            LogManager.Error(ex, "Failed to parse array");
            return null;
        }
    }

    /// <summary>
    /// Maps a case-insensitive name to a Xamarin.Forms keyboard; "password" shares Keyboard.Plain,
    /// and null, empty or unknown names also give Plain.
    /// </summary>
    public static Keyboard ParseKeyboardType(string keyboardTypes) => (keyboardTypes ?? "").ToLower() switch
    {
        "chat" => Keyboard.Default,
        "email" => Keyboard.Email,
        "numeric" => Keyboard.Numeric,
        "password" => Keyboard.Plain,
        "plain" => Keyboard.Plain,
        "telephone" => Keyboard.Telephone,
        "text" => Keyboard.Text,
        "url" => Keyboard.Url,
        _ => Keyboard.Plain,
    };

    /// <summary>
    /// Returns EventTypes.Invalid for any number that is not a declared member, so the cast never
    /// produces an undefined enum value.
    /// </summary>
    public static EventTypes ParseEventType(int eventID) =>
        Enum.IsDefined(typeof(EventTypes), eventID) ? (EventTypes)eventID : EventTypes.Invalid;

    /// <summary>
    /// Guards the one-time construction of the name map.
    /// </summary>
    private static readonly object _parseEventTypeLockObj = new object();
    /// <summary>
    /// Looks up an event by the Name of the EventAttribute on its enum member, not by the member's
    /// identifier. The lookup trims input, ignores case under the current culture, and maps null or
    /// unknown names to EventTypes.Invalid.
    /// </summary>
    public static EventTypes ParseEventType(string eventName)
    {
        lock (_parseEventTypeLockObj)
        {
            if (_eventTypesByName == null)
            {
                // Built in a local and published only when complete, so an exception part-way
                // leaves the cache null and the next call rebuilds it.
                var eventTypesByName = new Dictionary<string, EventTypes>(StringComparer.CurrentCultureIgnoreCase);

                // Reflects over the enum's declared fields and keeps only those carrying
                // EventAttribute; members without it, and the enum's hidden instance field, drop
                // out and cannot be found by name.
                var eventAttributes = typeof(EventTypes).GetTypeInfo().DeclaredFields
                                  .Select(field => new
                                                   {
                                                       field,
                                                       att = field.GetCustomAttribute<EventAttribute>()
                                                   })
                                  .Where(t => t.att != null);

                // Dictionary.Add throws on a repeated key, so each EventAttribute name must be
                // unique ignoring case; GetValue(null) reads the static enum member's value.
                foreach (var eventTypeAttribute in eventAttributes)
                    eventTypesByName.Add(eventTypeAttribute.att!.Name, (EventTypes)eventTypeAttribute.field.GetValue(null)!);

                _eventTypesByName = eventTypesByName;
            }
        }

        return _eventTypesByName.TryGetValue((eventName ?? "").Trim(), out var eventID) ? eventID : EventTypes.Invalid;
    }

    /// <summary>
    /// Delegates to the entity's form, passing the entity along with the name.
    /// </summary>
    public static IMiriTroObject? FindObject(this IMiriTroEntity? entity, string name)
        => entity.MiriTroForm.FindObjectByName(entity, name);

    /// <summary>
    /// Resolves a name first to an object on the form and returns that object's member set, then to
    /// the form itself when the name equals the form object's Object_Name; otherwise null. An
    /// object wins if a name matches both.
    /// </summary>
    public static IMiriTroEventObject? FindEventObject(IMiriTroEntity entity, string name)
    {
        var obj = FindObject(entity, name);

        if (obj is not null)
            return obj.MiriTroObjectMembers;

        if (entity?.MiriTroForm?.MiriTroFormMembers?.FormObject?.Object_Name == name)
            return entity.MiriTroForm.MiriTroFormMembers;

        return null;
    }

    /// <summary>
    /// Returns null both when nothing is found and when the found object is not a T.
    /// </summary>
    public static T? FindObject<T>(IMiriTroEntity? entity, string name)
        where T : class, IMiriTroObject
        => FindObject(entity, name) as T;

    /// <summary>
    /// Entry point into ChangeTypeHelper; it may return null for a null value with a reference
    /// type, even though the signature is non-nullable.
    /// </summary>
    public static object ChangeType(object? value, Type conversionType) =>
        ChangeTypeHelper.ChangeType(value, conversionType);

    /// <summary>
    /// Casts the helper's result, so a conversion that falls back to a string throws
    /// InvalidCastException for a non-string T.
    /// </summary>
    public static T ChangeType<T>(object? value) =>
        (T)ChangeTypeHelper.ChangeType(value, typeof(T));

    /// <summary>
    /// Does not throw for an unconvertible value: success means the converted result is a T. A null
    /// value gives true with the default for value types, because the boxed default is a T, but
    /// false for reference types, because null is not a T.
    /// </summary>
    public static bool TryChangeType<T>(object? value, out T result)
    {
        if (ChangeTypeHelper.ChangeType(value, typeof(T)) is T convertedValue)
        {
            result = convertedValue;
            return true;
        }

        result = default(T);
        return false;
    }

    /// <summary>
    /// Converts loosely typed values (strings, JSON tokens, boxed primitives) to a requested type.
    /// ConvertValue tries four strategies in order, each returning null to pass to the next, and
    /// ends with a conversion that never returns null.
    /// </summary>
    private class ChangeTypeHelper
    {
        /// <summary>
        /// Fixed culture so numbers, times and dates parse and format the same on every device
        /// locale; "1.5" is one and a half regardless of the user's decimal separator.
        /// </summary>
        private static readonly CultureInfo EN_US = new("en-US");

        public static object? ChangeType(object? value, Type conversionType)
            => ChangeType(value, conversionType, true);

        /// <summary>
        /// allowJSON is true only on the outer call; unwrapping a token recurses with false, so the
        /// unwrapped value is not treated as JSON again.
        /// </summary>
        private static object? ChangeType(object? value, Type conversionType, bool allowJSON)
        {
            if (conversionType is null)
                throw new ArgumentNullException(nameof(conversionType));

            return value is null
                ? GetDefaultValue(conversionType)
                : ConvertValue(value, conversionType, allowJSON);
        }

        /// <summary>
        /// Value types get their zero instance, for example 0 for int or false for bool; reference
        /// types get null.
        /// </summary>
        private static object? GetDefaultValue(Type type)
            => type.IsValueType
                ? Activator.CreateInstance(type)
                : null;

        /// <summary>
        /// Order matters: an already assignable value is returned unchanged before any parsing, so
        /// asking for JToken or object keeps the token as is; a step that yields null, even
        /// legitimately, lets the next step try.
        /// </summary>
        private static object? ConvertValue(object value, Type type, bool allowJSON)
            => TryGetAssignableValue(value, type)
            ?? TryProcessJSONValue(value, type, allowJSON)
            ?? TryConvertSpecificType(value, type)
            ?? ConvertAnyType(value, type);

        private static object? TryGetAssignableValue(object value, Type type)
            => !type.IsAssignableFrom(value.GetType())
                ? null
                : value;

        /// <summary>
        /// JValue is matched before JToken because it derives from it: a JValue yields its raw
        /// value, while objects and arrays are converted from their JSON text.
        /// </summary>
        private static object? TryProcessJSONValue(object value, Type type, bool allowJSON) =>
            allowJSON
            ? value switch
              {
                  JValue jValue => ChangeType(jValue.Value, type, false),
                  JToken jToken => ChangeType(jToken.ToString(), type, false),
                  _ => null
              }
            : null;

        /// <summary>
        /// Special cases beyond Convert.ChangeType: "0" and "1" as booleans, TimeSpan text with
        /// invalid input becoming TimeSpan.Zero, DateTime to the sortable "s" pattern
        /// (yyyy-MM-ddTHH:mm:ss), and ByteSize to and from text. Other bool text such as "true"
        /// falls through to Convert.
        /// </summary>
        private static object? TryConvertSpecificType(object value, Type type)
            => type switch
               {
                   Type t when t == typeof(bool) && value.ToString().Trim() == "0" => false,
                   Type t when t == typeof(bool) && value.ToString().Trim() == "1" => true,
                   Type t when t == typeof(TimeSpan) && value is string str => TimeSpan.TryParse(str, EN_US, out var ts) ? ts : TimeSpan.Zero,
                   Type t when t == typeof(string) && value is DateTime dt => dt.ToString("s", EN_US),
                   Type t when t == typeof(string) && value is ByteSize bs => bs.ToString(),
                   Type t when t == typeof(ByteSize) => ByteSize.Parse(value.ToString()),
                   _ => null
               };

        /// <summary>
        /// Values that are not IConvertible, or that Convert rejects, come back as their ToString
        /// text rather than an error; for example "abc" to int returns the string "abc".
        /// </summary>
        private static object ConvertAnyType(object value, Type type) =>
            value is IConvertible
                ? TryConvertType(value, type) ?? value.ToString()
                : value.ToString();

        /// <summary>
        /// Any conversion exception, including format and overflow, maps to null so ConvertAnyType
        /// can fall back.
        /// </summary>
        private static object? TryConvertType(object value, Type type)
        {
            try
            {
                return Convert.ChangeType(value, type, EN_US);
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Checks only the outer shape: optional whitespace, then text starting with { and ending with
    /// }, or starting with [ and ending with ], then optional whitespace. The content in between is
    /// not validated.
    /// </summary>
    private const string _isValidJSONPattern =
        "^\\s*" +
        "((\\{.*\\})" +
        "|" +
        "(\\[.*\\]))" +
        "\\s*$";

    private static readonly Regex _isValidJSONRegex =
        new Regex(_isValidJSONPattern,
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

    /// <summary>
    /// Returns false for null or whitespace before the regex runs. "[1," fails, but "{ not json }"
    /// passes, since only the enclosing brackets are tested.
    /// </summary>
    public static bool IsValidJSON(this string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        return _isValidJSONRegex.IsMatch(text);
    }

    /// <param name="items">The items to release.</param>
    public static void ReleaseAll(IEnumerable? items)
    {
        if (items == null)
            return;

        // Only elements that implement IDisposable are disposed; others are skipped, and the
        // collection itself is not disposed.
        foreach (var disposable in items.OfType<IDisposable>())
            disposable.Dispose();
    }

    /// <summary>
    /// Releases all the <paramref name="items"/> and clears the reference.
    /// </summary>
    /// <param name="items">The items to dispose of.</param>
    public static void ReleaseAll<T>(ref T? items)
        where T : class, IEnumerable
    {
        if (items is null)
            return;

        ReleaseAll(items);

        // The caller's reference is nulled only after every element was disposed; an exception
        // from Dispose leaves it set.
        items = null;
    }

    /// <summary>
    /// Releases the <paramref name="obj"/> and clears the reference.
    /// </summary>
    /// <param name="obj">The object to dispose of.</param>
    public static void Release<T>(ref T? obj)
        where T : class
    {
        // Exceptions from Dispose are swallowed, and since the assignment comes after Dispose, a
        // throwing Dispose leaves obj set. A non-disposable object is simply nulled.
        try
        {
            if (obj == null)
                return;

            (obj as IDisposable)?.Dispose();

            obj = null;
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Reads a named, UI-facing property from a MiriTro object by pattern matching on its concrete
    /// type or interface. The equality, ToString and Deconstruct members follow the record pattern,
    /// comparing and printing only MiriTroObject.
    /// </summary>
    private readonly struct GetObjectPropertyHelper : IEquatable<GetObjectPropertyHelper>
    {
        public IMiriTroObject MiriTroObject { get; init; }

        public GetObjectPropertyHelper(IMiriTroObject miriTroObject)
        {
            MiriTroObject = miriTroObject;
        }

        /// <summary>
        /// Names match case-insensitively; a null or unknown name throws with the name in the
        /// message.
        /// </summary>
        public object GetPropertyValue(string propertyName) =>
            propertyName?.ToLower() switch
            {
                "rowcount" => GetRowCount(),
                "displaytext" => GetDisplayText(),
                "selecteditem" => GetSelectedItem(),
                "selectedindex" => GetSelectedIndex(),
                "enabled" => GetEnabled(),
                _ => throw new Exception($"Invalid Object Property: {propertyName}")
            };

        /// <summary>
        /// Runtime type name used in the unsupported-property messages.
        /// </summary>
        private string MiriTroObjectName => MiriTroObject.GetType().Name;

        private object GetRowCount()
            => MiriTroObject switch
            {
                IMiriTroCollectionView cView => cView.RowCount,
                _ => throw new Exception($"'RowCount' property not supported by type: {MiriTroObjectName}")
            };

        /// <summary>
        /// A list view's text is its selected item's two lines joined by CRLF, so Line1 "A" and
        /// Line2 "B" give "A\r\nB".
        /// </summary>
        private object GetDisplayText()
            => MiriTroObject switch
            {
                MiriTroEntry entry => entry.Text,
                MiriTroPicker picker => picker.Text,
                MiriTroLabel label => label.Text,
                MiriTroListView listView => listView.SelectedItem.Line1 + "\r\n" + listView.SelectedItem.Line2,
                MiriTroButton button => button.Text,
                _ => throw new Exception($"'DisplayText' property not supported by type: {MiriTroObjectName}")
            };

        /// <summary>
        /// Returns a new JObject snapshot of the selected list item; BoundData is embedded as is
        /// when it is already a JToken and otherwise wrapped in a JValue.
        /// </summary>
        private object GetSelectedItem()
            => MiriTroObject switch
            {
                MiriTroListView listView => new JObject
                                           {
                                               ["Line1"] = listView.SelectedItem.Line1,
                                               ["Line2"] = listView.SelectedItem.Line2,
                                               ["BoundData"] =
                                                   listView.SelectedItem.BoundData is JToken jobj ? jobj : new JValue(listView.SelectedItem.BoundData)
                                           },
                _ => throw new Exception($"'SelectedItem' property not supported by type: {MiriTroObjectName}")
            };


        /// <summary>
        /// The collection-view interface is matched before MiriTroPicker, so a type implementing
        /// both reports its collection-view index.
        /// </summary>
        private object GetSelectedIndex() =>
            MiriTroObject switch
            {
                IMiriTroCollectionView cView => cView.SelectedIndex,
                MiriTroPicker picker => picker.SelectedIndex,
                _ => throw new Exception($"'SelectedIndex' property not supported by type: {MiriTroObjectName}")
            };

        private object GetEnabled() => MiriTroObject.IsEnabled;

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(nameof(GetObjectPropertyHelper));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("MiriTroObject = ");
            builder.Append((object?)MiriTroObject);
            return true;
        }

        public static bool operator !=(GetObjectPropertyHelper left, GetObjectPropertyHelper right) => !(left == right);
        public static bool operator ==(GetObjectPropertyHelper left, GetObjectPropertyHelper right) => left.Equals(right);

        /// <summary>
        /// Hash and equality rest on the wrapped object alone, so equal helpers hash alike.
        /// </summary>
        public override int GetHashCode() => EqualityComparer<IMiriTroObject>.Default.GetHashCode(MiriTroObject);

        public override bool Equals(object? obj) => obj is GetObjectPropertyHelper helper && Equals(helper);

        public bool Equals(GetObjectPropertyHelper other) => EqualityComparer<IMiriTroObject>.Default.Equals(MiriTroObject, other.MiriTroObject);

        public void Deconstruct(out IMiriTroObject MiriTroObject)
        {
            MiriTroObject = this.MiriTroObject;
        }
    }

    /// <summary>
    /// Runs one UI action with progress display, error reporting and at most one retry. Invoke
    /// loops over TryInvokeUIAction; ProcessAnyExceptionAsync classifies each failure as Abort or
    /// Retry, and a retry attempt first recreates the session in InvokeAction. Alerts are
    /// suppressed when Background is set.
    /// </summary>
    private struct UIInvokerHelper : IEquatable<UIInvokerHelper>
    {
        public IMiriTroPage? Page { readonly get; set; }
        public Func<Task> Action { readonly get; set; }
        public ProgressTypes ProgressType { readonly get; set; }
        public bool SynchronizeTask { readonly get; set; }
        public bool Background { readonly get; set; }

        public UIInvokerHelper(IMiriTroPage? Page, Func<Task> Action, ProgressTypes ProgressType, bool SynchronizeTask,
            bool Background)
        {
            this.Page = Page;
            this.Action = Action;
            this.ProgressType = ProgressType;
            this.SynchronizeTask = SynchronizeTask;
            this.Background = Background;
            tryCount = 0;
        }

        /// <summary>
        /// Retry on the first attempt increments tryCount and runs again; Retry on the second
        /// leaves the loop and returns false. Example: an invalid session on try 0 retries, and the
        /// second try recreates the session and either succeeds (true) or aborts (false).
        /// </summary>
        public async Task<bool> Invoke()
        {
            try
            {
                // The progress handle, when there is one, is disposed on every exit path,
                // including the early returns.
                using (ShowProgress())
                {
                    tryCount = 0;
                    while (tryCount < MAX_TRY_COUNT)
                    {
                        switch (await TryInvokeUIAction())
                        {
                            case TryResultActions.Retry:
                                break;

                            case TryResultActions.Succeeded:
                                return true;

                            case TryResultActions.Abort:
                                return false;
                        }

                        tryCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-attempt handling, such as from starting progress
                // or from inside a handler, reach here; they are logged and reported as false.
                LogManager.Error(ex, "InvokeUIAction");
            }

            return false;
        }

        /// <summary>
        /// Background work and ProgressTypes other than Show and Delayed get no progress; Delayed
        /// passes true to BeginProgress and Show passes false. A null Page also yields no handle.
        /// </summary>
        private readonly IDisposable? ShowProgress() =>
            Background
            ? null
            : ProgressType switch
              {
                  ProgressTypes.Show => Page?.BeginProgress(false),
                  ProgressTypes.Delayed => Page?.BeginProgress(true),
                  _ => null
              };

        /// <summary>
        /// Turns a single attempt into a result: success, or whatever the exception classifier
        /// decides.
        /// </summary>
        private readonly async Task<TryResultActions> TryInvokeUIAction()
        {
            try
            {
                await InvokeActionSynchorized();

                return TryResultActions.Succeeded;
            }
            catch (Exception ex)
            {
                return await ProcessAnyExceptionAsync(ex);
            }
        }

        /// <summary>
        /// On a retry the session is rebuilt before the action runs again, silently for background
        /// work; the first attempt skips this.
        /// </summary>
        private readonly async Task InvokeAction()
        {
            // Recreate the session before retrying
            if (IsRetry())
            {
                if (Background)
                    await SessionManager.Instance.RecreateSessionSilent();
                else
                    await SessionManager.Instance.RecreateSession();
            }

            var task = Action();
            if (task is not null) await task;
        }

        /// <summary>
        /// tryCount 0 is the first attempt; any later value marks a retry.
        /// </summary>
        private readonly bool IsRetry() => tryCount > 0;

        /// <summary>
        /// A lambda in a struct member cannot capture this, so the current copy, including
        /// tryCount, is taken first and run through the page's task synchronizer when
        /// SynchronizeTask is set and a page exists.
        /// </summary>
        private readonly async Task InvokeActionSynchorized()
        {
            var helper = this;
            if (SynchronizeTask && Page is not null)
                await Page.TaskSynchronizer.Execute(() => helper.InvokeAction());
            else
                await InvokeAction();
        }

        /// <summary>
        /// Strips MiriTroWrapingException layers, then tests for known exception types in a fixed
        /// order; the first match decides. Logging mostly uses the original exception, while the
        /// unwrapped one is what is shown when no specific type matches.
        /// </summary>
        private readonly async Task<TryResultActions> ProcessAnyExceptionAsync(Exception ex)
        {
            var finalInnerEx = ex;

            while (finalInnerEx is MiriTroWrapingException)
                finalInnerEx = finalInnerEx.InnerException;

            if (finalInnerEx.UnwrapException<HostUnreachableException>() is not null)
                return ProcessHostUnreachableException(ex);

            if (finalInnerEx.UnwrapException<RestfulException>() is { } restfulEx)
                return ProcessRestfulException(ex, restfulEx);

            if (finalInnerEx.UnwrapException<WebException>() is { } webEx)
                return ProcessWebException(ex, webEx);

            if (finalInnerEx.UnwrapException<HttpResponseException>() is { } httpRespEx)
                return ProcessHttpResponseException(ex, httpRespEx);

            // An aborted login ends the invocation quietly, with no alert or log.
            if (finalInnerEx.UnwrapException<AbortLoginException>() is not null)
                return ProcessAbortLoginException();

            // Retries after storing the OAuth settings, whatever the attempt number; the
            // two-attempt limit in Invoke keeps this from looping.
            if (finalInnerEx.UnwrapException<OAuthRequiredException>() is { } oauthEx)
                return await ProcessOAuthRequiredExceptionAsync(oauthEx);

            if (finalInnerEx.UnwrapException<TitledException>() is { } titledEx)
                return ProcessTitledException(titledEx);

            return ProcessException(ex, finalInnerEx);
        }

        private readonly TryResultActions ProcessHostUnreachableException(Exception ex)
        {
            LogManager.Trace(ex, "Server unreachable");
            ShowError(LocalizationManager.t("Server Error"), LocalizationManager.t("Server unreachable"));

            return TryResultActions.Abort;
        }

        /// <summary>
        /// Routes on the fault name string; unknown names show the exception through
        /// DisplayException.
        /// </summary>
        private readonly TryResultActions ProcessRestfulException(Exception ex, RestfulException faultException) =>
            faultException.Fault switch
            {
                "UnauthorizedFault" => ProcessRestfulException_UnauthorizedFault(ex),
                "InvalidSessionFault" => ProcessRestfulException_InvalidSessionFault(ex),
                "UnsupportedFault" => ProcessRestfulException_UnsupportedFault(ex),
                "GenericFault" => ProcessRestfulException_GenericFault(faultException),
                _ => ProcessRestfulException_Default(ex)
            };

        private readonly TryResultActions ProcessRestfulException_UnauthorizedFault(Exception ex)
        {
            LogManager.Trace(ex, "Action unauthorized");
            ShowError(LocalizationManager.t("Unauthorized"), LocalizationManager.t("Action unauthorized"));

            return TryResultActions.Abort;
        }

        /// <summary>
        /// The first invalid-session fault only traces and retries, which makes InvokeAction
        /// recreate the session; a second one, on the retry, is logged as an error and shown.
        /// </summary>
        private readonly TryResultActions ProcessRestfulException_InvalidSessionFault(Exception ex)
        {
            if (IsRetry())
            {
                LogManager.Error(ex, "Invalid Session");
                ShowError(LocalizationManager.t("Invalid Session"), LocalizationManager.t("Invalid Session"));
                
                return TryResultActions.Abort;
            }
            
            LogManager.Trace(ex, "Invalid Session");
            
            return TryResultActions.Retry;
        }

        private readonly TryResultActions ProcessRestfulException_UnsupportedFault(Exception ex)
        {
            LogManager.Trace(ex, "Action unsupported");
            ShowError(LocalizationManager.t("Unsupported"), string.IsNullOrWhiteSpace(ex.Message) ? LocalizationManager.t("Action unsupported") : ex.Message);

            return TryResultActions.Abort;
        }

        /// <summary>
        /// Title and message come from the fault's Detail JSON; a blank message falls back to the
        /// exception's own Message, and a missing title is passed on as null.
        /// </summary>
        private readonly TryResultActions ProcessRestfulException_GenericFault(RestfulException ex)
        {
            var title = ex?.Detail?.Value<string>("Title");
            var msg = ex?.Detail?.Value<string>("Message");
            ShowError(title, string.IsNullOrWhiteSpace(msg) ? ex.Message : msg);

            return TryResultActions.Abort;
        }

        private readonly TryResultActions ProcessRestfulException_Default(Exception ex)
        {
            DisplayException(ex, ex);

            return TryResultActions.Abort;
        }

        /// <summary>
        /// A WebException without an HTTP response is shown generically; with one, an OAuth
        /// challenge may trigger a retry, otherwise the status description is logged and shown.
        /// </summary>
        private readonly TryResultActions ProcessWebException(Exception ex, WebException webException)
        {
            if (webException.Response is not HttpWebResponse httpWebResponse)
            {
                DisplayException(ex, webException);

                return TryResultActions.Abort;
            }

            // Handle 401 with OAuth
            ApplyOAuthInfoFromResponseHeaders(httpWebResponse, out var shouldRetry);
            if (shouldRetry)
                return TryResultActions.Retry;

            LogManager.Error(ex, httpWebResponse.StatusDescription);
            ShowError(LocalizationManager.t("Server Error"), httpWebResponse.StatusDescription);

            return TryResultActions.Abort;
        }

        private readonly TryResultActions ProcessHttpResponseException(Exception ex,
            HttpResponseException httpResponseException)
        {
            // Handle 401 with OAuth
            ApplyOAuthInfoFromResponseHeaders(httpResponseException, out var shouldRetry);
            if (shouldRetry)
                return TryResultActions.Retry;

            LogManager.Error(ex, httpResponseException.ReasonPhrase);
            ShowError(LocalizationManager.t("Server Error"), httpResponseException.ReasonPhrase);

            return TryResultActions.Abort;
        }

        private readonly void ApplyOAuthInfoFromResponseHeaders(HttpWebResponse httpWebResponse, out bool shouldRetry)
            => ApplyOAuthInfoFromResponseHeaders(
                httpWebResponse.StatusCode,
                header => httpWebResponse.Headers[header],
                out shouldRetry);

        private readonly void ApplyOAuthInfoFromResponseHeaders(HttpResponseException httpResponseException, out bool shouldRetry)
            => ApplyOAuthInfoFromResponseHeaders(
                httpResponseException.HttpStatusCode,
                header => httpResponseException.Headers.TryGetValue(header, out var values) ? values?.FirstOrDefault() : null,
                out shouldRetry);

        /// <summary>
        /// Sets shouldRetry only when all hold: an active server of type PremiseOAuth, status 401,
        /// first attempt, and a WWW-Authenticate header with a Bearer authorization_uri. Example:
        /// header "Bearer authorization_uri=X" captures "X", stores it as the default OAuth info
        /// and retries; the capture runs from after the equals sign to the end of the header.
        /// </summary>
        private readonly void ApplyOAuthInfoFromResponseHeaders(
            HttpStatusCode statusCode, Func<string, string?> getHeaderValue, out bool shouldRetry)
        {
            shouldRetry = false;

            if (SessionManager.Instance.ActiveServer == null)
                return;

            if (SessionManager.Instance.ActiveServer.ServerType != ServerTypes.PremiseOAuth)
                return;

            if (statusCode != HttpStatusCode.Unauthorized)
                return;

            if (IsRetry())
                return;

            var wwwAuthenticateHeader = getHeaderValue("WWW-Authenticate");
            if (wwwAuthenticateHeader is null)
                return;

            var bearerMatch = Regex.Match(wwwAuthenticateHeader, @"\s*Bearer\s+authorization_uri\s*=\s*(?<authorization_uri>.*)");
            if (!bearerMatch.Success)
                return;

            shouldRetry = true;
            var authorizationUri = bearerMatch.Groups["authorization_uri"].Value;
            SessionManager.Instance.SetDefaultOAuthInfo(authorizationUri);
            
            LogManager.Trace($"Retrying with OAuthInfo {authorizationUri}");
        }

        private static TryResultActions ProcessAbortLoginException()
            => TryResultActions.Abort;

        private readonly TryResultActions ProcessException(Exception ex, Exception displayException)
        {
            DisplayException(ex, displayException);

            return TryResultActions.Abort;
        }

        private readonly TryResultActions ProcessTitledException(TitledException ex)
        {
            DisplayException(ex.Title, null, ex);

            return TryResultActions.Abort;
        }

        private static async Task<TryResultActions> ProcessOAuthRequiredExceptionAsync(OAuthRequiredException ex)
        {
            await SessionManager.Instance.SetOAuthInfo(ex.Authority, ex.ClientID, ex.Resource);

            LogManager.Trace($"Retrying with OAuthInfo {ex.Authority}, {ex.ClientID}, {ex.Resource}");

            return TryResultActions.Retry;
        }

        private readonly void DisplayException(Exception logException, Exception displayException)
            => DisplayException(null, logException, displayException);

        /// <summary>
        /// Messages starting with "Handled Error:" in any case count as expected: not logged, shown
        /// under the title "Message" with the prefix removed, so "Handled Error: Record locked"
        /// shows "Record locked". Other messages are logged when logException is given and shown
        /// under "Error". An explicit title overrides both defaults.
        /// </summary>
        private readonly void DisplayException(string? title, Exception? logException, Exception displayException)
        {
            if (!displayException.Message.StartsWith("Handled Error:", StringComparison.CurrentCultureIgnoreCase))
            {
                if (logException is not null)
                    LogManager.Error(logException, "Error invoking action");

                ShowError(title ?? LocalizationManager.t("Error"), displayException.Message);

                return;
            }

            ShowError(title ?? LocalizationManager.t("Message"), displayException.Message.Replace("Handled Error:", "").TrimStart());
        }

        /// <summary>
        /// Nothing is shown for background work. The alert is queued on the main thread so this can
        /// be called from any thread, and an alert failure is logged rather than thrown.
        /// </summary>
        private readonly void ShowError(string? title, string? message)
        {
            if (Background)
                return;

            SafeBeginInvokeOnMainThread(
                () => AlertManager.DisplayAlert(title, message, LocalizationManager.t("OK")),
                FAILED_TO_DISPLAYALERT_ERROR);
        }

        /// <summary>
        /// Total attempts including the first, so at most one retry.
        /// </summary>
        private const int MAX_TRY_COUNT = 2;
        /// <summary>
        /// Attempt counter read by IsRetry. Async methods on a struct run on a copy of it, so the
        /// count belongs to a single Invoke call and does not persist in the caller's instance.
        /// </summary>
        private int tryCount;

        private enum TryResultActions
        {
            Succeeded,
            Abort,
            Retry
        }

        public override readonly string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(nameof(UIInvokerHelper));
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private readonly bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Page = ");
            builder.Append(Page);
            builder.Append(", Action = ");
            builder.Append((object?)Action);
            builder.Append(", ProgressType = ");
            builder.Append(ProgressType.ToString());
            builder.Append(", SynchronizeTask = ");
            builder.Append(SynchronizeTask.ToString());
            builder.Append(", Background = ");
            builder.Append(Background.ToString());
            return true;
        }

        public static bool operator !=(UIInvokerHelper left, UIInvokerHelper right) => !(left == right);
        public static bool operator ==(UIInvokerHelper left, UIInvokerHelper right) => left.Equals(right);

        /// <summary>
        /// Combines every field, including tryCount, in the same order that Equals compares them.
        /// </summary>
        public override readonly int GetHashCode() => ((((EqualityComparer<IMiriTroPage>.Default.GetHashCode(Page) * -1521134295 + EqualityComparer<Func<Task>>.Default.GetHashCode(Action)) * -1521134295 + EqualityComparer<ProgressTypes>.Default.GetHashCode(ProgressType)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(SynchronizeTask)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(Background)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(tryCount);

        public override readonly bool Equals(object? obj) => obj is UIInvokerHelper helper && Equals(helper);

        public readonly bool Equals(UIInvokerHelper other) => EqualityComparer<IMiriTroPage>.Default.Equals(Page, other.Page) && EqualityComparer<Func<Task>>.Default.Equals(Action, other.Action) && EqualityComparer<ProgressTypes>.Default.Equals(ProgressType, other.ProgressType) && EqualityComparer<bool>.Default.Equals(SynchronizeTask, other.SynchronizeTask) && EqualityComparer<bool>.Default.Equals(Background, other.Background) && EqualityComparer<int>.Default.Equals(tryCount, other.tryCount);

        /// <summary>
        /// Yields the constructor values only; tryCount is left out.
        /// </summary>
        public readonly void Deconstruct(out IMiriTroPage? Page, out Func<Task> Action, out ProgressTypes ProgressType, out bool SynchronizeTask, out bool Background)
        {
            Page = this.Page;
            Action = this.Action;
            ProgressType = this.ProgressType;
            SynchronizeTask = this.SynchronizeTask;
            Background = this.Background;
        }
    }
}
