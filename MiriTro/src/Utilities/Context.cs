/*
 * Holds named variables for an entity's scripts in three scopes: a static global scope shared by
 * all contexts, the sender form's scope, and a per-instance local scope. GetVariableScope(string)
 * routes each name by its prefix. "Global:X" and "Form:X" reach the shared scopes, anything else
 * reaches the local one, and the prefix stays part of the stored key. Reads, writes and removals
 * take VariableLock. Typed accessors convert through Helpers.ChangeType, and placeholder
 * resolution passes this context to PlaceholderManager.
 */
using System;
using System.Collections.Generic;
using MiriTro.Interfaces;
using MiriTro.Managers;

namespace MiriTro.Utilities
{
    public abstract class Context
    {
        /// <summary>
        /// Static, so every Context instance and subclass reads and writes the same global
        /// variables.
        /// </summary>
        private static readonly VariableScope _globalVariables = new VariableScope();

        private readonly VariableScope _variables;

        public IMiriTroEntity Sender { get; private set; }

        /// <summary>
        /// Subclasses override this to true to let CaptureVariable store values; otherwise capture
        /// calls do nothing.
        /// </summary>
        public virtual bool CaptureVariables => false;

        /// <summary>
        /// Monitor locks are reentrant, so the generic accessors can hold this lock and still call
        /// TryGetVariable, which takes it again.
        /// </summary>
        protected readonly object VariableLock = new object();

        public Context(IMiriTroEntity sender, Dictionary<string, object> initVariables = null)
        {
            Sender = sender;
            this._variables = new VariableScope(initVariables);
        }

        public bool TryGetVariable(string name, out object value)
        {
            lock (VariableLock)
            {
                value = "";
                if (GetVariableScope(name).TryGetValue(name, out var v))
                {
                    value = v;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so a missing name throws KeyNotFoundException rather than
        /// returning null; use TryGetVariable when the name may be absent.
        /// </summary>
        public object GetVariable(string name)
        {
            lock (VariableLock)
            {
                return GetVariableScope(name)[name];
            }
        }

        /// <summary>
        /// Always writes into the local scope and ignores any "Global:" or "Form:" prefix, which
        /// then simply stays in the local key.
        /// </summary>
        public void CaptureVariable(string name, object value)
        {
            if (!CaptureVariables)
            {
                return;
            }
            lock (VariableLock)
            {
                GetVariableScope(VariableScopes.Local)[name] = value;
            }
        }

        /// <summary>
        /// Conversion is applied only when the variable exists; a missing name returns defaultValue
        /// as given.
        /// </summary>
        public T GetVariable<T>(string name, T defaultValue)
        {
            lock (VariableLock)
            {
                if (TryGetVariable(name, out var value))
                {
                    return Helpers.ChangeType<T>(value);
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        public bool TryGetVariable<T>(string name, out T value)
        {
            lock (VariableLock)
            {
                value = default;
                object resultObject;
                if (!TryGetVariable(name, out resultObject))
                {
                    return false;
                }
                value = Helpers.ChangeType<T>(resultObject);
                return true;
            }
        }

        public string ResolvePlaceholders(string value, bool ignoreInvalid)
        {
            return PlaceholderManager.Resolve(Sender, this, value, ignoreInvalid)?.ToString();
        }

        public T ResolvePlaceholders<T>(string value, bool ignoreInvalid)
        {
            return PlaceholderManager.Resolve<T>(Sender, this, value, ignoreInvalid);
        }

        public bool VariableExists(string name)
        {
            lock (VariableLock)
            {
                return GetVariableScope(name).ContainsKey(name);
            }
        }

        public bool RemoveVariable(string name)
        {
            lock (VariableLock)
            {
                return GetVariableScope(name).Remove(name);
            }
        }

        /// <summary>
        /// Copies only the local scope, leaving out global and form variables; changes to the
        /// returned dictionary do not affect this context.
        /// </summary>
        public Dictionary<string, object> GetVariables()
        {
            lock (VariableLock)
            {
                return new Dictionary<string, object>(_variables);
            }
        }

        /// <summary>
        /// Null values become an empty string before conversion, so every local name gets a string
        /// entry.
        /// </summary>
        public Dictionary<string, string> GetStringVariables()
        {
            lock (VariableLock)
            {
                var results = new Dictionary<string, string>();
                foreach (var variable in _variables)
                {
                    results.Add(variable.Key, Helpers.ChangeType<string>(variable.Value ?? ""));
                }
                return results;
            }
        }

        protected VariableScope GetVariableScope(VariableScopes scope)
        {
            return scope switch
            {
                VariableScopes.Global => _globalVariables,
                VariableScopes.Form => Sender.MiriTroForm.Variables,
                _ => _variables
            };
        }

        /// <summary>
        /// Prefixes match case-insensitively under the current culture, so "form:Total" goes to the
        /// form scope. A form-scoped name needs Sender and its MiriTroForm to be set.
        /// </summary>
        protected VariableScope GetVariableScope(string name)
        {
            if (name.StartsWith($"{VariableScopes.Global}:", StringComparison.CurrentCultureIgnoreCase))
            {
                return GetVariableScope(VariableScopes.Global);
            }
            if (name.StartsWith($"{VariableScopes.Form}:", StringComparison.CurrentCultureIgnoreCase))
            {
                return GetVariableScope(VariableScopes.Form);
            }
            return GetVariableScope(VariableScopes.Local);
        }
    }
}
