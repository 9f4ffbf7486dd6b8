/*
 * Expands bracketed placeholders inside text, such as "Hello [Name]" or "[DateAdd,day,1,[Today]]",
 * into values from context variables, JSON tokens, session and form data, or a table of named
 * functions. Process scans left to right for each '[' and its matching ']', and splits the inside
 * on top-level commas. It then calls a function found by reflection on PlaceholderFunctions,
 * handles IsNull itself, or treats the first part as a variable name with an optional JSON key or
 * index. Function arguments are expanded recursively before the call, so inner placeholders
 * resolve first. A placeholder that is the entire text returns its raw object; otherwise its value
 * is converted to a string and spliced in, and resolved values are handed to the context's
 * CaptureVariable, which Extract relies on.
 */
namespace MiriTro.Managers
{
    using global::MiriTro.Interfaces;
    using global::MiriTro.Procedures;
    using global::MiriTro.ServerModels;
    using global::MiriTro.Utilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Xamarin.Forms;

    /// <summary>
    /// Everything is static, so all callers share one state: the function table, which is built on
    /// the first lookup.
    /// </summary>
    public class PlaceholderManager
    {
        /// <summary>
        /// Stays null until the first GetPlaceholderFunction call fills it; it is read and written
        /// only under _lockObj.
        /// </summary>
        private static Dictionary<string, PlaceholderFunctionDelegate> _placeholderDelegates = null;
        private static readonly object _lockObj = new Object();

        /// <summary>
        /// Runs Process only for its side effect: each placeholder that resolves is passed to the
        /// context's CaptureVariable, so the ExtractVariableContext collects the values.
        /// ignoreInvalid is true, so unknown placeholders are left in place instead of throwing,
        /// and the returned text is discarded.
        /// </summary>
        public static void Extract(IMiriTroEntity entity, ExtractVariableContext context, string text)
        {
            Process(entity, context, text, true);
        }

        /// <summary>
        /// Returns the raw object when the whole text is one placeholder, such as a JObject,
        /// DateTime or bool, and otherwise the expanded string. With ignoreInvalid false, a
        /// placeholder that resolves to nothing raises ArgumentOutOfRangeException.
        /// </summary>
        public static object Resolve(IMiriTroEntity entity, Context context, string text, bool ignoreInvalid)
        {
            return Process(entity, context, text, ignoreInvalid);
        }

        /// <summary>
        /// Converts Process's result with Helpers.ChangeType, so a lone placeholder is converted
        /// from its own object while text mixed with literals is converted from the expanded
        /// string.
        /// </summary>
        public static T Resolve<T>(IMiriTroEntity entity, Context context, string text, bool ignoreInvalid)
        {
            return Helpers.ChangeType<T>(Process(entity, context, text, ignoreInvalid));
        }

        // Example: "This is a sample of how we try [getting_value],  the value can be [another placeholder], even nested [like_[this]], and even mixed text [name =[MiriTroForm.Name]"
        private static object Process(IMiriTroEntity entity, Context context, string text, bool ignoreInvalid)
        {
            // Blank or null input gives an empty string; with the other returns below, Process
            // never hands back null, so recursive callers get a non-null object.
            if (string.IsNullOrWhiteSpace(text))
                return "";

            // idx is where the next search for '[' begins; it moves past each substituted value so
            // inserted text is not scanned again, and past each unresolved placeholder so the loop
            // can end.
            int idx = 0;
            while (true)
            {
                int placeholderStartIdx = text.IndexOf('[', idx);
                if (placeholderStartIdx == -1)
                    return text; // return whats left

                // The search starts just after the '[' and counts nesting, so in "a [x_[y]] b" the
                // end is the outer ']' and "x_[y]" is treated as one placeholder.
                int placeholderEndIdx = FindEndOfPlaceholder(text, placeholderStartIdx + 1);
                if (placeholderEndIdx == -1)
                    return text; // failed to locate closing ']'

                // The raw inner text without brackets; it is also the key under which the result
                // is captured into the context, e.g. "ItemID,id" for "[ItemID,id]".
                string? extractedPlaceholder = text.Substring(placeholderStartIdx + 1, (placeholderEndIdx - placeholderStartIdx) - 1);
                // Part 0 is the function or variable name, taken as written; brackets inside it
                // are not expanded before the function lookup, so only an exactly matching
                // registered name is found.
                string[] placeholderParts = GetPlaceholderParts(extractedPlaceholder);
                var placeholderFunction = GetPlaceholderFunction(placeholderParts[0]);

                string strFront = (placeholderStartIdx == 0) ? "" : text.Substring(0, placeholderStartIdx);
                object? strEval = "";

                // Empty when ']' is the last character, otherwise everything after it.
                string strBack = (placeholderEndIdx == (text.Length - 1)) ? "" : text.Substring(placeholderEndIdx + 1, text.Length - placeholderEndIdx - 1);

                object? placeholderResult = null;
                if (placeholderFunction != null)
                {
                    // Every argument goes through Process first. An argument written as one
                    // placeholder arrives as its raw object, such as a JToken for Select or a
                    // TimeSpan for DatePart, while plain text arrives as a string. All arguments
                    // are evaluated even if the function uses only some of them.
                    placeholderResult = placeholderFunction(entity, context, placeholderParts.Skip(1).Select(p => Process(entity, context, p, ignoreInvalid)).ToArray());
                }
                else if ("IsNull".Equals(placeholderParts[0], StringComparison.CurrentCultureIgnoreCase))
                {
                    // Form is [IsNull, value, fallback]: exactly two arguments after the name.
                    if (placeholderParts.Length != 3)
                        throw new IndexOutOfRangeException("IsNull, requires 2 arguments");

                    // The fallback is used only when evaluating the first argument throws
                    // ArgumentOutOfRangeException, which Process raises for an unresolved
                    // placeholder when ignoreInvalid is false. With ignoreInvalid true, the
                    // unresolved text is kept and the fallback is not reached.
                    try
                    {
                        placeholderResult = Process(entity, context, placeholderParts[1], ignoreInvalid);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // A blank fallback yields an empty string.
                        if (string.IsNullOrWhiteSpace(placeholderParts[2]))
                            placeholderResult = "";
                        else
                            placeholderResult = Process(entity, context, placeholderParts[2], ignoreInvalid);
                    }
                }

                // A null function result, or a name that is neither a function nor IsNull, falls
                // through to variable lookup with part 0 as the name.
                if (placeholderResult != null)
                {
                    strEval = placeholderResult;
                }
                else
                {
                    // Nested placeholders in the name resolve first, so "like_[this]" with
                    // variable this = "x" becomes the name "like_x". With no context, this
                    // processed name itself becomes the value, because the lookup below is
                    // skipped.
                    strEval = Process(entity, context, placeholderParts[0], ignoreInvalid);

                    if (context != null)
                    {
                        // Only a non-blank string is looked up. A variable that exists with a null
                        // value becomes "", and a missing one becomes null and counts as
                        // unresolved. A non-string name, from a part 0 that is itself one
                        // placeholder returning an object, skips the lookup and is used directly.
                        if (strEval != null && strEval is string && !string.IsNullOrWhiteSpace(strEval.ToString()))
                        {
                            if (context.TryGetVariable(strEval.ToString(), out var variable))
                                strEval = variable ?? "";
                            else
                                strEval = null;
                        }

                        // json array or json objects
                        if (strEval != null && placeholderParts.Length == 2)
                        {
                            // This applies only with exactly two parts; the key or index is the
                            // raw second part and is not expanded. With items = [10,20,30],
                            // "[items,1]" gives 20 and "[items,count]" gives 3. A missing JObject
                            // key gives null, and an index past the end throws.
                            if (strEval is JObject)
                                strEval = (strEval as JObject)[placeholderParts[1].ToString()];
                            else if (strEval is JArray)
                            {
                                // "count" gives the array length, matched
                                // case-insensitively and ignoring surrounding spaces.
                                if (placeholderParts[1].ToString().ToLower().Trim() == "count")
                                    strEval = (strEval as JArray).Count;
                                else
                                    strEval = (strEval as JArray)[Helpers.ChangeType<int>(placeholderParts[1].ToString())];
                            }
                        }
                    }
                }

                // A resolved value is captured under the raw inner text. It is returned as-is when
                // the placeholder is the whole text, so objects keep their type; otherwise it is
                // converted to a string and spliced in.
                if (strEval != null)
                {
                    context?.CaptureVariable(extractedPlaceholder, strEval);
                    if (strFront.Length == 0 && strBack.Length == 0)
                        return strEval;

                    var strResult = Helpers.ChangeType<string>(strEval);

                    text = strFront + strResult + strBack;
                    // Resumes after the inserted value: "a [x] b" with x = "1" becomes "a 1 b"
                    // with idx = 3, so brackets inside a value are not expanded again.
                    idx = strFront.Length + strResult.Length;
                }
                else
                {
                    // Unresolved: this throws unless ignoreInvalid is set; if it is set, the
                    // placeholder text stays in the result, brackets included, and scanning
                    // resumes after its ']'.
                    if (!ignoreInvalid)
                        throw new ArgumentOutOfRangeException("Invalid placeholder value: " + extractedPlaceholder);
                    idx = placeholderEndIdx + 1;
                }
            }
        }

        /// <summary>
        /// Splits on commas outside nested brackets and trims each part; brackets stay in the parts
        /// for later recursive expansion. Quotes are not special, so a comma inside quotes still
        /// splits. "If, [a,b] , x" gives ["If", "[a,b]", "x"], and empty input gives one empty
        /// part, so part 0 exists.
        /// </summary>
        private static string[] GetPlaceholderParts(string placeholder)
        {
            List<string> retVal = new List<string>();
            string current = "";
            int nested = 0;
            foreach (char ch in placeholder)
            {
                if (ch == '[')
                    nested += 1;
                else if (ch == ']')
                    nested -= 1;

                if (nested == 0 && ch == ',')
                {
                    retVal.Add(current.Trim());
                    current = "";
                }
                else
                    current += ch;
            }
            retVal.Add(current.Trim());
            return retVal.ToArray();
        }

        /// <summary>
        /// Returns the index of the ']' closing the '[' just before startIdx, starting the depth at
        /// 1, or -1 if the text ends first. For "[a[b]c]" with startIdx 1, the depth goes to 2 at
        /// index 2, 1 at index 4 and 0 at index 6, which is returned.
        /// </summary>
        private static int FindEndOfPlaceholder(string argument, int startIdx)
        {
            int endIdx = startIdx;
            int nested = 1;

            while (endIdx < argument.Length)
            {
                if (argument[endIdx] == ']')
                    nested -= 1;
                else if (argument[endIdx] == '[')
                    nested += 1;

                if (nested == 0)
                    return endIdx;
                endIdx += 1;
            }
            return -1;
        }

        /// <summary>
        /// Builds the name-to-delegate table on first use by reflecting over PlaceholderFunctions
        /// for methods with PlaceholderFunctionAttribute; names match case-insensitively. The lock
        /// covers both the build and the lookup, so concurrent first calls do not race. A duplicate
        /// name makes Add throw, a mismatched signature makes CreateDelegate throw, and unknown
        /// names return null.
        /// </summary>
        private static PlaceholderFunctionDelegate? GetPlaceholderFunction(string placeholder)
        {
            lock (_lockObj)
            {
                if (_placeholderDelegates == null)
                {
                    _placeholderDelegates = new Dictionary<string, PlaceholderFunctionDelegate>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (MethodInfo method in typeof(PlaceholderFunctions).GetRuntimeMethods())
                    {
                        var attr = method.GetCustomAttribute<PlaceholderFunctionAttribute>();
                        if (attr != null)
                            _placeholderDelegates.Add(attr.Placeholder, method.CreateDelegate(typeof(PlaceholderFunctionDelegate)) as PlaceholderFunctionDelegate);
                    }
                }

                PlaceholderFunctionDelegate? pop = null;
                _placeholderDelegates.TryGetValue(placeholder, out pop);
                return pop;
            }
        }

        // You can add more functions simply by creatinng a new method below, 
        // New method will be automatically added into dictionary on the first placeholder lookup
        // Method must be marked with PlaceholderFunctionAttribute and PlaceholderFunctionDelegate signature must match, 
        // naming convension is always 'placeholderName'(entity, context, placeholderParts)
        // The 'Placeholder' placeholder must be unique.
        private class PlaceholderFunctionAttribute : Attribute
        {
            /// <summary>
            /// The name written as part 0 of a placeholder; it need not match the method name, e.g.
            /// "Set" maps to JsonSetOp.
            /// </summary>
            public string Placeholder { get; private set; }

            public PlaceholderFunctionAttribute(string placeholder)
            {
                Placeholder = placeholder;
            }
        }

        /// <summary>
        /// The signature every registered function must have; parameters holds the already-expanded
        /// arguments after the name, so it is empty for "[Now]".
        /// </summary>
        private delegate object PlaceholderFunctionDelegate(IMiriTroEntity entity, Context context, object[] parameters);

        /// <summary>
        /// Each method returns the placeholder's value; returning null makes Process fall back to
        /// treating the name as a context variable.
        /// </summary>
        private static class PlaceholderFunctions
        {
            //************************************************************
            //******         Placeholder Functions
            //**********************************************************

            [PlaceholderFunctionAttribute("EnableAudioNotifications")]
            private static object EnableAudioNotifications(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Returns the shared EventContext flag as the text "True" or "False".
                return EventContext.AudioNotificationsEnabled.ToString();
            }

            [PlaceholderFunctionAttribute("Not")]
            private static object Not(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Needs exactly one non-null argument, converts it to bool and returns the negated
                // bool, not a string.
                if (parameters == null || parameters.Length != 1 || parameters[0] == null)
                    throw new ArgumentNullException("Missing parameter for Not");

                return !Helpers.ChangeType<bool>(parameters[0]);
            }

            // Sanitize strings for SQL queries
            // Example [SQLSanitize, value]
            [PlaceholderFunctionAttribute("SQLSanitize")]
            private static object SQLSanitize(IMiriTroEntity entity, Context context, object[] parameters)
            {
                if (parameters == null || parameters.Length != 1 || parameters[0] == null)
                    throw new ArgumentNullException("Missing parameter for SQLSanitize");

                // Doubles each single quote, so it's becomes it''s; no other character is changed.
                return Helpers.ChangeType<string>(parameters[0]).Replace("'", "''");
            }

            // Example [New, JObject], [New, JArray]
            [PlaceholderFunctionAttribute("New")]
            private static object New(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // The type name is trimmed and matched case-insensitively; only JObject and JArray
                // are accepted, and each call returns a new empty instance.
                if (parameters == null || parameters.Length != 1 || string.IsNullOrWhiteSpace(parameters[0].ToString()))
                    throw new IndexOutOfRangeException("Missing object type");

                return parameters[0].ToString().Trim().ToLower() switch
                {
                    "jobject" => new JObject(),
                    "jarray" => new JArray(),
                    _ => throw new NotSupportedException("Can't create object type: " + parameters[0].ToString().Trim()),
                };
            }

            // Set json object function
            // placeholders -> [Set, DataID, Type, DataID, id, string, Data.Comment, TRIGGER, id]
            [PlaceholderFunctionAttribute("Set")]
            private static object JsonSetOp(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // With no arguments this returns null, so "[Set]" alone is looked up as a variable
                // named Set instead.
                return parameters.Length == 0 ? null : new PlaceholderOp(PlaceholderOpTypes.Set, parameters);
            }

            [PlaceholderFunctionAttribute("Remove")]
            private static object JsonRemoveOp(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Like Set, Add, Insert, Clear and SetNull, this only builds a PlaceholderOp
                // holding its type and the expanded arguments; nothing is changed here. Unlike
                // Set, an empty argument list still yields an op.
                return new PlaceholderOp(PlaceholderOpTypes.Remove, parameters);
            }

            [PlaceholderFunctionAttribute("Clear")]
            private static object JsonClearOp(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return new PlaceholderOp(PlaceholderOpTypes.Clear, parameters);
            }

            // Add can be an array or dictionary
            // When used with an array, eg placeholders ->
            //      [Add, DataID, Type, DataID, id, string, Data.Comment, TRIGGER, id]
            [PlaceholderFunctionAttribute("Add")]
            private static object JsonAddOp(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // As the whole text, the caller receives the PlaceholderOp object itself; mixed
                // with other text, it goes through Helpers.ChangeType<string>.
                return new PlaceholderOp(PlaceholderOpTypes.Add, parameters);
            }

            [PlaceholderFunctionAttribute("Insert")]
            private static object JsonInsertOp(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return new PlaceholderOp(PlaceholderOpTypes.Insert, parameters);
            }

            // Example [ItemID], [ItemID,id], [ItemID,Table]
            [PlaceholderFunctionAttribute("ItemID")]
            private static object GetItemID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // An optional first argument chooses the output: "id", "table", or nothing for the
                // ToStringWithTableName text; see GetPlaceholderDataIDValue.
                return GetPlaceholderDataIDValue("ItemID", entity.ItemID, (parameters.FirstOrDefault() ?? "").ToString());
            }

            // Example [Form.ItemID], [Form.ItemID,id], [Form.ItemID,Table]
            [PlaceholderFunctionAttribute("Form.ItemID")]
            private static object GetFormItemID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Same as ItemID but reads the ItemID of the form's members, so entity.MiriTroForm
                // must be set.
                return GetPlaceholderDataIDValue("Form.ItemID", entity.MiriTroForm.MiriTroFormMembers.ItemID, (parameters.FirstOrDefault() ?? "").ToString());
            }

            // Example [Grid.SelectedItemID, GridDefaultMiriTroDropItems], [Grid.SelectedItemID, GridDefaultMiriTroDropItems, id], [Grid.SelectedItemID, GridDefaultMiriTroDropItems, Table]
            [PlaceholderFunctionAttribute("Grid.SelectedItemID")]
            private static object GetGridSelectedItemID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // The first argument names the items view to find from the entity; an optional
                // second chooses id, table or full text.
                if (parameters.Length < 1)
                    throw new Exception("Invalid number of arguments for 'Grid.SelectedItemID', missing object name'");
                if (parameters.Length > 2)
                    throw new Exception("Too many arguments for 'Grid.SelectedItemID'");

                // Anything FindObject returns that is not an IMiriTroItemsView, null included,
                // leads to the exception below.
                var itemsView = Helpers.FindObject(entity, parameters[0].ToString()) as IMiriTroItemsView;

                if (itemsView == null)
                    throw new Exception("Object must be a items view");

                return GetPlaceholderDataIDValue("Grid.SelectedItemID", itemsView.SelectedItemID, (parameters.Skip(1).FirstOrDefault() ?? "").ToString());
            }

            // Example: [SchedulingServiceCenterID]
            [PlaceholderFunctionAttribute("SchedulingServiceCenterID")]
            private static object GetSchedulingServiceCenterID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // This and the other login-session values are read from SessionManager's current
                // session and returned as text.
                return SessionManager.Instance.LoginSession.SchedulingServiceCenterID.ToString();
            }

            // Example: [RentalServiceCenterID]
            [PlaceholderFunctionAttribute("RentalServiceCenterID")]
            private static object GetRentalServiceCenterID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return SessionManager.Instance.LoginSession.RentalServiceCenterID.ToString();
            }

            // Example [ServiceShopID]
            [PlaceholderFunctionAttribute("ServiceShopID")]
            private static object GetServiceShopID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return SessionManager.Instance.LoginSession.ServiceShopID.ToString();
            }

            // Example: [ObjectValue,SearchLeadDetails]
            [PlaceholderFunctionAttribute("ObjectValue")]
            private static object GetObjectValue(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Requires the object name as the first argument; any further arguments are
                // ignored.
                if (parameters.Length < 1)
                    throw new Exception("Missing placeholder argument for 'ObjectValue'");

                // With no form, this returns null, which sends Process to a variable lookup of the
                // name "ObjectValue".
                if (entity.MiriTroForm == null)
                    return null;

                var obj = Helpers.FindObject(entity, parameters[0].ToString());
                if (obj != null)
                {
                    var payloadData = obj.GeneratePayloadData();
                    if (payloadData == null)
                        throw new Exception("No payload data available");

                    // Simple values are returned as strings, anything else as the JSON token. A
                    // picker names its value PropertyValue.
                    var data = payloadData["Data"] ?? payloadData["PropertyValue"];
                    // When neither key is present, data is null, the JValue test fails and null is
                    // returned.
                    if (data is JValue)
                        return data.Value<string>();
                    else
                        return data;
                }
                else
                    throw new Exception("Invalid object named: " + parameters[0]?.ToString());
            }

            // Example: [Exists,MyVariable]
            [PlaceholderFunctionAttribute("Exists")]
            private static object VariableExists(IMiriTroEntity entity, Context context, object[] parameters)
            {
                if (parameters.Length < 1)
                    throw new Exception("Missing placeholder argument for 'Exists'");

                // Returns the strings "True" or "False", not bools; with no context the answer is
                // "False". The argument is expanded first, so "[Exists,MyVariable]" checks the
                // literal name MyVariable.
                if ((context != null) && context.VariableExists(parameters[0].ToString()))
                    return "True";

                return "False";
            }

            // Example: [ObjectProperty,SearchLeadDetails,Value] or [ObjectProperty,SearchLeadDetails,Discipline], etc
            [PlaceholderFunctionAttribute("ObjectProperty")]
            private static object GetObjectProperty(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Needs the object name and then the property name, read through
                // Helpers.GetObjectProperty; as in ObjectValue, no form gives null.
                if (parameters.Length < 2)
                    throw new Exception("Missing placeholder argument for 'ObjectProperty'");

                if (entity.MiriTroForm == null)
                    return null;

                var obj = Helpers.FindObject(entity, parameters[0].ToString());
                if (obj != null)
                    return Helpers.GetObjectProperty(obj, parameters[1].ToString());
                else
                    throw new Exception("Invalid object named: " + parameters[0]?.ToString());
            }

            // Example: [EmployeeID]
            [PlaceholderFunctionAttribute("EmployeeID")]
            private static object GetEmployeeID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return SessionManager.Instance.LoginSession.EmployeeID.ToString();
            }

            // Example: [UserID]
            [PlaceholderFunctionAttribute("UserID")]
            private static object GetUserID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // A user ID with no value becomes the text of int.MinValue.
                return SessionManager.Instance.LoginSession.UserID.GetValueOrDefault(int.MinValue).ToString();
            }

            // Example: [PanelIndex]
            [PlaceholderFunctionAttribute("PanelIndex")]
            private static object GetPanelIndex(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Requires entity.MiriTroForm and returns its active panel index as text.
                return entity.MiriTroForm.ActivePanelIndex.ToString();
            }

            // Example: [RFIDSource]
            [PlaceholderFunctionAttribute("RFIDSource")]
            private static object GetRFIDSource(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // A missing RFID service or no current source gives an empty string. Otherwise the
                // source is serialized with JObject.FromObject, so with a context a field can be
                // read as "[[RFIDSource],SomeProperty]".
                var rfidSvc = DependencyService.Get<IRFIDScannerService>();
                if (rfidSvc == null)
                    return "";

                if (rfidSvc.RFIDSource == null)
                    return "";

                return JObject.FromObject(rfidSvc.RFIDSource);
            }

            // Example: [IsDebug]
            [PlaceholderFunctionAttribute("IsDebug")]
            private static object IsDebug(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return false;
            }

            // Example: [Select,{$[*]},NEW_MESSAGES], Selects a single token
            [PlaceholderFunctionAttribute("Select")]
            private static object JSONSelect(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // The first argument must already be a JToken, which happens only when it is
                // written as a single placeholder, so that Process returns the object instead of a
                // string.
                if (parameters.Length != 2 || parameters[0] == null || parameters[1] == null)
                    throw new Exception("Invalid 'Select' parameter count");

                var jsonData = parameters[0] as JToken;
                if (jsonData == null)
                    throw new Exception("'Select' can only execute on JSON objects");

                // Curly braces in the query become square brackets, because square brackets
                // written directly would be expanded as nested placeholders: "Items{0}.Name"
                // becomes "Items[0].Name". When SelectToken finds no match it returns null, which
                // leads to a variable lookup of the name "Select".
                var query = parameters[1].ToString().Replace('{', '[').Replace('}', ']');
                return jsonData.SelectToken(query);
            }

            // Example: [SelectAll,{$[*]},{Changes.Data.*}], Selects a collection of tokens
            [PlaceholderFunctionAttribute("SelectAll")]
            private static object JSONSelectAll(IMiriTroEntity entity, Context context, object[] parameters)
            {
                if (parameters.Length != 2 || parameters[0] == null || parameters[1] == null)
                    throw new Exception("Invalid 'Select' parameter count");

                var jsonData = parameters[0] as JToken;
                if (jsonData == null)
                    throw new Exception("'Select' can only execute on JSON objects");

                var query = parameters[1].ToString().Replace('{', '[').Replace('}', ']');
                // All matches are gathered into a new JArray, so no match gives an empty array
                // rather than null.
                var selectedTokens = jsonData.SelectTokens(query).ToArray();
                return new JArray(selectedTokens);
            }

            // Example: [NewLine]
            [PlaceholderFunctionAttribute("NewLine")]
            private static object GetNewLine(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return Environment.NewLine;
            }

            // Example: [FormTitle]
            [PlaceholderFunctionAttribute("FormTitle")]
            private static object GetFormTitle(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return entity.MiriTroForm.Title;
            }

            // Example: [HasFormChanged]
            [PlaceholderFunctionAttribute("HasFormChanged")]
            private static object HasFormChanged(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // HasFormChanged and SaveRequired both return FormManager's answer for the
                // entity's form.
                return FormManager.Instance.HasFormChanged(entity.MiriTroForm);
            }

            // Example: [DeviceID]
            [PlaceholderFunctionAttribute("DeviceID")]
            private static object GetDeviceID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return DependencyService.Get<IVersionInfoService>().DeviceId;
            }

            // Example: [LanguageID]
            [PlaceholderFunctionAttribute("LanguageID")]
            private static object GetLanguageID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return SessionManager.Instance.LoginSession.LanguageID;
            }

            // Example: [LanguageName]
            [PlaceholderFunctionAttribute("LanguageName")]
            private static object GetLanguageName(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return SessionManager.Instance.LoginSession.LanguageName;
            }

            // Example: [Now]
            [PlaceholderFunctionAttribute("Now")]
            private static object GetNow(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Now and Today return DateTime objects; a lone placeholder keeps the DateTime for
                // DateAdd, DatePart and DateDiff, while mixed text uses
                // Helpers.ChangeType<string>.
                return DateTime.Now;
            }

            // Example: [Today]
            [PlaceholderFunctionAttribute("Today")]
            private static object GetToday(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return DateTime.Today;
            }

            // Example: [DateAdd,second,10,Today], [DateAdd,minute,10,today], [DateAdd,hour,10,today], [DateAdd,day,10,today], [DateAdd,week,10,today], [DateAdd,month,10,today], [DateAdd,year,10,today]
            [PlaceholderFunctionAttribute("DateAdd")]
            private static object DateAdd(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // The arguments are unit, amount and date; amount and date are converted before
                // the unit is checked, so a bad amount fails before a bad unit.
                if (parameters.Length != 3)
                    throw new Exception("Invalid number of parameters");

                var incVal = Helpers.ChangeType<int>(parameters[1]);
                var incDate = Helpers.ChangeType<DateTime>(parameters[2]);

                // The unit is lowercased, and "week" adds the amount times 7 days, so
                // [DateAdd,week,2,[Today]] moves 14 days ahead. A null unit falls to the error
                // case.
                return parameters[0]?.ToString().ToLower() switch
                {
                    "second" => incDate.AddSeconds(incVal),
                    "minute" => incDate.AddMinutes(incVal),
                    "hour" => incDate.AddHours(incVal),
                    "day" => incDate.AddDays(incVal),
                    "week" => incDate.AddDays(incVal * 7),
                    "month" => incDate.AddMonths(incVal),
                    "year" => incDate.AddYears(incVal),
                    _ => throw new Exception("Invalid datepart: '" + parameters[0]?.ToString().ToUpper() + "'"),
                };
            }

            // Example: [DatePart,second,Now], [DatePart,minute,Now], [DatePart,hour,Now], [DatePart,day,Now], [DatePart,month,Now], [DatePart,year,Now]
            [PlaceholderFunctionAttribute("DatePart")]
            private static object DatePart(IMiriTroEntity entity, Context context, object[] parameters)
            {
                if (parameters.Length != 2)
                    throw new Exception("Invalid number of parameters");

                // A TimeSpan, such as DateDiff's "time" result, yields components as ints or
                // totals as doubles; for 1 day 2 hours, "hour" gives 2 and "totalhour" gives 26.0.
                // Anything else is converted to DateTime.
                if (parameters[1] is TimeSpan)
                {
                    var ts = (TimeSpan)parameters[1];
                    return parameters[0]?.ToString().ToLower() switch
                    {
                        "second" => ts.Seconds,
                        "totalsecond" => ts.TotalSeconds,
                        "minute" => ts.Minutes,
                        "totalminute" => ts.TotalMinutes,
                        "hour" => ts.Hours,
                        "totalhour" => ts.TotalHours,
                        "day" => ts.Days,
                        "totalday" => ts.TotalDays,
                        _ => throw new Exception("Invalid TimeSpan part: '" + parameters[0]?.ToString().ToUpper() + "' (supports: second, totalsecond, minute, totalminute, hour, totalhour, day & totalday)")
                    };
                }
                else
                {
                    // Month and year exist only for DateTime, and the total parts only for
                    // TimeSpan.
                    var dt = Helpers.ChangeType<DateTime>(parameters[1]);
                    return parameters[0]?.ToString().ToLower() switch
                    {
                        "second" => dt.Second,
                        "minute" => dt.Minute,
                        "hour" => dt.Hour,
                        "day" => dt.Day,
                        "month" => dt.Month,
                        "year" => dt.Year,
                        _ => throw new Exception("Invalid DateTime part: '" + parameters[0]?.ToString().ToUpper() + "' (supports: second, minute, hour, day, month & year)")
                    };
                }
            }

            // Example: [DateDiff,second,Now,Today], [DateDiff,minute,Now,Today], [DateDiff,hour,Now,Today], [DateDiff,day,Now,Today]
            [PlaceholderFunctionAttribute("DateDiff")]
            private static object DateDiff(IMiriTroEntity entity, Context context, object[] parameters)
            {
                if (parameters.Length != 3)
                    throw new Exception("Invalid number of parameters");

                // The result is the third argument minus the second, so [DateDiff,hour,A,B] is
                // positive when B is later; from 08:00 to 10:30, "hour" gives 2.5. Every unit
                // except "time" returns a fractional total, and "time" returns the TimeSpan that
                // DatePart accepts.
                var fromDate = Helpers.ChangeType<DateTime>(parameters[1]);
                var toDate = Helpers.ChangeType<DateTime>(parameters[2]);
                var diff = (toDate - fromDate);

                return parameters[0]?.ToString().ToLower() switch
                {
                    "time" => diff,
                    "second" => diff.TotalSeconds,
                    "minute" => diff.TotalMinutes,
                    "hour" => diff.TotalHours,
                    "day" => diff.TotalDays,
                    _ => throw new Exception("Invalid datepart: '" + parameters[0]?.ToString().ToUpper() + "'"),
                };
            }

            // Example: [SmartSearch]
            [PlaceholderFunctionAttribute("SmartSearch")]
            private static object SmartSearch(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Returning null makes Process treat [SmartSearch] as a lookup of a variable with
                // that name.
                return null;
            }

            // Example: [TimezoneID]
            [PlaceholderFunctionAttribute("TimezoneID")]
            private static object GetTimezoneID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return SessionManager.Instance.LoginSession.TimezoneID.ToString();
            }

            // Example [RentalCenterID]
            [PlaceholderFunctionAttribute("RentalCenterID")]
            private static object GetRentalCenterID(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Returns the same session value as RentalServiceCenterID.
                return SessionManager.Instance.LoginSession.RentalServiceCenterID.ToString();
            }

            // Example: [If,x,<>,true,'this','that']
            [PlaceholderFunctionAttribute("If")]
            private static object IfOperator(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // With five arguments, ConditionProcedure evaluates the condition and IIf picks
                // argument 4 or 5; with three, the condition result itself is returned. Both
                // result arguments are already expanded before this runs.
                if (parameters.Length == 5)
                    return TernaryOperator(entity, context, new object[] {
                        ConditionProcedure.Evaluate(parameters[0], parameters[1].ToString(), parameters[2]),
                        parameters[3],
                        parameters[4]
                    });
                else if (parameters.Length == 3)
                    return ConditionProcedure.Evaluate(parameters[0], parameters[1].ToString(), parameters[2]);
                else
                    throw new Exception("'If' conditional operator requires 3 parameters [If, lhs, op, rhs]");
            }

            // Example: [IIf, value, 'this', 'that']
            [PlaceholderFunctionAttribute("IIf")]
            private static object TernaryOperator(IMiriTroEntity entity, Context context, params object[] parameters)
            {
                // Needs exactly three arguments, and the first is converted to bool. Both branches
                // were evaluated by Process beforehand, so an unresolved placeholder in the unused
                // branch still throws when ignoreInvalid is false.
                if (parameters.Length != 3)
                    throw new Exception("'IIf' ternary operator requires 3 parameters [IIf, value, true, false]");

                return Helpers.ChangeType<bool>(parameters[0]) ? parameters[1] : parameters[2];
            }

            // Example: [And,v1,v2]
            [PlaceholderFunctionAttribute("And")]
            private static object AndOperator(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Every argument is expanded before the call; conversion stops at the first false
                // and returns the bool false.
                if (parameters.Length < 2)
                    throw new Exception("'And' operator requires at least 2 parameters [And, v1, v2, v3, etc]");

                foreach (var param in parameters)
                {
                    if (!Helpers.ChangeType<bool>(param))
                        return false;
                }

                return true;
            }

            // Example [Or,v1,v2]
            [PlaceholderFunctionAttribute("Or")]
            private static object OrOperator(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Every argument is expanded before the call; conversion stops at the first true
                // and returns the bool true.
                if (parameters.Length < 2)
                    throw new Exception("'Or' operator requires at least 2 parameters [Or, v1, v2, v3, etc]");

                foreach (var param in parameters)
                {
                    if (Helpers.ChangeType<bool>(param))
                        return true;
                }

                return false;
            }

            // Example: [SaveRequired]
            [PlaceholderFunctionAttribute("SaveRequired")]
            private static object SaveRequired(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return FormManager.Instance.HasFormChanged(entity.MiriTroForm);
            }

            // Example: [WasSaved]
            [PlaceholderFunctionAttribute("WasSaved")]
            private static object WasSaved(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // Requires entity.MiriTroForm and returns its WasSaved value.
                return entity.MiriTroForm.WasSaved;
            }

            // Example: [Parse,int,'1234'], [Parse,ByteSize,size]
            [PlaceholderFunctionAttribute("Parse")]
            private static object ParseValue(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // The first argument is the type name, matched lowercased, and the second is the
                // value; with fewer than two arguments this index fails before the type is
                // checked.
                var value = parameters[1];
                var type = parameters[0]?.ToString()?.ToLower() switch
                {
                    "bytesize" => typeof(ByteSizeLib.ByteSize),
                    "int" => typeof(int),
                    "string" => typeof(string),
                    "decimal" => typeof(decimal),
                    "datetime" => typeof(DateTime),
                    _ => throw new UnsupportedException($"Type '{parameters[0]}' not supported"),
                };
                return Helpers.ChangeType(value, type);
            }

            // Example: [Format,'{0} {1}','val1', 'val2']
            [PlaceholderFunctionAttribute("Format")]
            private static object FormatValue(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // The first argument is the composite format and the rest fill {0}, {1}, and so
                // on; a comma inside the format splits it into separate arguments because
                // GetPlaceholderParts ignores quotes.
                return string.Format(parameters[0].ToString(), parameters.Skip(1).ToArray());
            }

            // Example: [ToString,value], [ToString,value,format]
            [PlaceholderFunctionAttribute("ToString")]
            private static object ToString(IMiriTroEntity entity, Context context, object[] parameters)
            {
                // With a format argument, "{{0:{0}}}" first builds a composite format, so
                // [ToString,[Now],yyyy-MM-dd] is formatted with "{0:yyyy-MM-dd}".
                return parameters.Length switch
                {
                    1 => parameters[0].ToString(),
                    2 => string.Format(string.Format("{{0:{0}}}", parameters[1]), parameters[0]),
                    _ => throw new ArgumentException("ToString only supports 1 or 2 parameters)"),
                };
            }

            // Example: [SetNull, GridDefaultDropdownItems, AssociatedTo]
            [PlaceholderFunctionAttribute("SetNull")]
            private static object SetNull(IMiriTroEntity entity, Context context, object[] parameters)
            {
                return new PlaceholderOp(PlaceholderOpTypes.SetNull, parameters);
            }

            // Util Methods
            private static string GetPlaceholderDataIDValue(string placeholderName, DataID itemID, string part)
            {
                // Throws when the item is null. A null part counts as empty and matching is
                // lowercased: "id" gives the ID as text, "table" the table name, and empty the
                // ToStringWithTableName text; any other value throws.
                if (itemID == null)
                    throw new ArgumentNullException($"Missing ItemID for placeholder '{placeholderName}'");

                return (part ?? "").ToLower() switch
                {
                    "id" => itemID.ID.ToString(),
                    "table" => itemID.Table,
                    "" => itemID.ToStringWithTableName(),
                    _ => throw new ArgumentOutOfRangeException($"Invalid ItemID argument '{part}' for placeholder '{placeholderName}'"),
                };
            }
        }
    }
}
