/*
 * Holds a procedure's parameters by index, as raw strings alongside their resolved values, and
 * gives typed access to them. The server-model constructor can resolve each raw value through
 * PlaceholderManager once at construction, so later reads use the stored result. The tuple
 * constructor stores each given value in both forms. Both dictionaries are filled with the same
 * keys, so any index present in one is present in the other.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    public class ProcedureParameters
    {
        private readonly SortedDictionary<int, string> _parameterValues = new SortedDictionary<int, string>();
        private readonly SortedDictionary<int, object> _resolvedParameterValues = new SortedDictionary<int, object>();

        public ProcedureParameters(params (int Index, object Value)[] values)
        {
            foreach (var value in values)
            {
                // Adding an index that already exists throws an ArgumentException, so indices must
                // be unique.
                _parameterValues.Add(value.Index, value.Value.ToString());
                _resolvedParameterValues.Add(value.Index, value.Value);
            }
        }

        public ProcedureParameters(IMiriTroEntity sender, EventContext context, Object_Event_Procedure_Parameters[] parameters, bool resolve)
        {
            // A null parameter array leaves both dictionaries empty, so every GetParam call then
            // throws.
            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    _parameterValues.Add(param.Parameter_Index, param.Value);
                }

                // The sorted dictionary is iterated in ascending index order, so placeholders are
                // resolved in that order.
                foreach (var param in _parameterValues)
                {
                    _resolvedParameterValues.Add(param.Key,
                        resolve ? PlaceholderManager.Resolve(sender, context, param.Value, false) : param.Value);
                }
            }
        }

        public int[] GetParameterIndices()
        {
            // Keys come back ascending, for example [0, 1, 3] when index 2 was never supplied.
            return _parameterValues.Keys.OrderBy(x => x).ToArray();
        }

        public T GetParam<T>(int parameterIndex, bool resolve = true)
        {
            if (_parameterValues == null)
                throw new System.Exception("Invalid number of parameters");
            // A missing index throws the same message as too few parameters, even when higher
            // indices exist.
            if (!_parameterValues.ContainsKey(parameterIndex))
                throw new System.Exception("Invalid number of parameters");

            var resultObject = resolve ? _resolvedParameterValues[parameterIndex] : _parameterValues[parameterIndex];

            // A null value becomes "" before conversion, so GetParam<string> never returns null
            // for a present index.
            if (resultObject == null) resultObject = "";

            return Helpers.ChangeType<T>(resultObject);
        }

        public T GetParamWithDefault<T>(int parameterIndex, T defaultValue, bool resolve = true)
        {
            if (_parameterValues == null)
                return defaultValue;
            if (!_parameterValues.ContainsKey(parameterIndex))
                return defaultValue;

            // Unlike GetParam, a null stored value is passed to ChangeType as is.
            return Helpers.ChangeType<T>(resolve ? _resolvedParameterValues[parameterIndex] : _parameterValues[parameterIndex]);
        }

        public string ToString(int parameterIndex)
        {
            var result = _parameterValues[parameterIndex];
            var resolvedValue = "";

            if (_resolvedParameterValues[parameterIndex] != null)
            {
                // JToken and PlaceholderOp values use their own ToString rather than ChangeType.
                if (_resolvedParameterValues[parameterIndex] is Newtonsoft.Json.Linq.JToken || _resolvedParameterValues[parameterIndex] is PlaceholderOp)
                {
                    resolvedValue = _resolvedParameterValues[parameterIndex].ToString();
                }
                else
                {
                    resolvedValue = Helpers.ChangeType<string>(_resolvedParameterValues[parameterIndex] ?? "");
                }
            }

            // A raw "[Name]" that resolved to "Bob" prints as "[Name] = Bob". An unchanged value
            // prints only once.
            if (result != resolvedValue) result += $" = {resolvedValue}";

            return result;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var key in _parameterValues.Keys)
            {
                if (sb.Length > 0) sb.Append(", ");

                sb.Append(ToString(key));
            }

            return sb.ToString();
        }

        public string[] ToArray()
        {
            // Returns the raw, unresolved strings in ascending index order.
            return _parameterValues.Values.ToArray();
        }
    }
}
