/*
 * Applies one edit to a JSON value held as a named variable of an EventContext. Apply first
 * handles SetNull by deleting the variable, then reads the variable's value and hands a Json.NET
 * JObject or JArray to its matching helper. Any other value type makes it throw. The meaning of
 * Parameters depends on OpType and target: for an object, index 0 is the property name and index 1
 * the value. For an array, Add takes its value at index 0, Insert and Set take an index at 0 and a
 * value at 1, and Remove takes an index at 0. Unsupported pairs of operation and target throw
 * NotSupportedException.
 */
using System;
using MiriTro.Utilities;

namespace MiriTro.Managers
{
    public class PlaceholderOp
    {
        public PlaceholderOp(PlaceholderOpTypes opType, object[] parameters)
        {
            this.OpType = opType;
            this.Parameters = parameters;
        }

        public PlaceholderOpTypes OpType { get; private set; }

        public object[] Parameters { get; private set; }

        /// <summary>
        /// A null context or a blank name ends the call without change. The JSON value is edited in
        /// place, so the variable keeps the same object and sees the change.
        /// </summary>
        public void Apply(EventContext context, string name)
        {
            if (context == null || String.IsNullOrWhiteSpace(name)) return;

            // SetNull deletes the variable instead of storing null, whatever its current value is.
            if (this.OpType == PlaceholderOpTypes.SetNull)
            {
                context.RemoveVariable(name);
                return;
            }

            object input;
            if (!context.TryGetVariable(name, out input) && input != null)
                return; // Object is not a variable or placeholder, nothing to do here.
            // Reaching this line with null, from a failed lookup or a stored null, leaves the
            // variable untouched.
            if (input == null)
                return; // We are done, nothing to operate with

            // Only JObject and JArray can be edited. A plain string or number stored in the
            // variable throws here.
            if (input is Newtonsoft.Json.Linq.JObject)
                ApplyJObjectOp(input as Newtonsoft.Json.Linq.JObject);
            else if (input is Newtonsoft.Json.Linq.JArray)
                ApplyJArrayOp(input as Newtonsoft.Json.Linq.JArray);
            else
                throw new NotSupportedException("Object type not supported for action");
        }

        private void ApplyJObjectOp(Newtonsoft.Json.Linq.JObject jObject)
        {
            switch (OpType)
            {
                case PlaceholderOpTypes.Set:
                case PlaceholderOpTypes.Add:
                    Newtonsoft.Json.Linq.JToken jValue;
                    // A JToken argument is stored as it is. Any other value is wrapped in a
                    // JValue, so a plain 5 becomes the JSON number 5.
                    if (Parameters[1] is Newtonsoft.Json.Linq.JToken)
                        jValue = Parameters[1] as Newtonsoft.Json.Linq.JToken;
                    else
                        jValue = new Newtonsoft.Json.Linq.JValue(Parameters[1]);
                    // Set and Add both assign by key, so an existing property is replaced and a
                    // missing one is created. For example, Parameters {"qty", 5} gives {"qty": 5}.
                    jObject[Parameters[0].ToString()] = jValue;
                    break;

                case PlaceholderOpTypes.Remove:
                    jObject.Remove(Parameters[0].ToString());
                    break;

                case PlaceholderOpTypes.Clear:
                    jObject.RemoveAll();
                    break;

                default:
                    throw new NotSupportedException("Action not supported for object type");
            }
        }

        private void ApplyJArrayOp(Newtonsoft.Json.Linq.JArray jArray)
        {
            Newtonsoft.Json.Linq.JToken value;
            switch (OpType)
            {
                case PlaceholderOpTypes.Add:
                    // On an array, Add takes its value from index 0 and appends it at the end.
                    if (Parameters[0] is Newtonsoft.Json.Linq.JToken)
                        value = Parameters[0] as Newtonsoft.Json.Linq.JToken;
                    else
                        value = new Newtonsoft.Json.Linq.JValue(Parameters[0]);
                    jArray.Add(value);
                    break;
                    
                case PlaceholderOpTypes.Clear:
                    jArray.RemoveAll();
                    break;

                case PlaceholderOpTypes.Insert:
                    if (Parameters[1] is Newtonsoft.Json.Linq.JToken)
                        value = Parameters[1] as Newtonsoft.Json.Linq.JToken;
                    else
                        value = new Newtonsoft.Json.Linq.JValue(Parameters[1]);
                    // The position is converted to int through Helpers.ChangeType. For example,
                    // inserting x at 2 into [a,b,c] gives [a,b,x,c].
                    jArray.Insert(Helpers.ChangeType<int>(Parameters[0]), value);
                    break;

                case PlaceholderOpTypes.Remove:
                    jArray.RemoveAt(Helpers.ChangeType<int>(Parameters[0]));
                    break;

                case PlaceholderOpTypes.Set:
                    if (Parameters[1] is Newtonsoft.Json.Linq.JToken)
                        value = Parameters[1] as Newtonsoft.Json.Linq.JToken;
                    else
                        value = new Newtonsoft.Json.Linq.JValue(Parameters[1]);
                    // Set replaces the item at an existing position and does not grow the array.
                    jArray[Helpers.ChangeType<int>(Parameters[0])] = value;
                    break;

                default:
                    throw new NotSupportedException("Action not supported for object type");
            }
        }
    }
}
