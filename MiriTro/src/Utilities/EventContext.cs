/*
 * Extends Context with the state an event procedure needs while it runs: a stack for nested
 * if/else-if/else blocks, an entry point, a pending form-close result and a Result variable.
 * SetVariable treats some names specially. "EnableAudioNotifications" switches on a static flag
 * that Dispose turns back off, and "ItemID" and "FormTitle" also update the sender's form. Callers
 * issue PerformIf, PerformElseIf or PerformElse, and PerformEndIf in order, checking CanExecute
 * before each step.
 */
using System;
using System.Collections.Generic;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.UI;

namespace MiriTro.Utilities
{
    public class EventContext : Context, IDisposable
    {
        /// <summary>
        /// ExecutingBlock runs steps. SkippingBlock skips them, but a later else-if or else can
        /// still take over. SkippingAllBlocks skips until the matching end-if, because a branch
        /// already ran or an enclosing block is being skipped.
        /// </summary>
        private enum IfBlockStatuses
        {
            ExecutingBlock,
            SkippingBlock,
            SkippingAllBlocks
        }

        private bool _revertAudioNotificationsEnabled;

        public IContextVariable Result { get; }

        private readonly Stack<IfBlockStatuses> _ifStatuses = new Stack<IfBlockStatuses>();

        public EventContext(IMiriTroEntity sender, Dictionary<string, object> initVariables = null)
            : base(sender, initVariables)
        {
            Result = new ContextVariable(this, "ResultObject");
        }

        /// <summary>
        /// Only the other context's local variables are copied, so its entry point and any pending
        /// close carry over while the if-stack starts empty.
        /// </summary>
        public EventContext(IMiriTroEntity sender, EventContext eventContext)
            : this(sender, eventContext?.GetVariables())
        {
        }

        public bool CanExecute()
        {
            return GetCurrentIfBlockStatus() == IfBlockStatuses.ExecutingBlock;
        }

        /// <summary>
        /// Inside a skipped block the condition is never evaluated and SkippingAllBlocks is pushed,
        /// so no inner branch can start running. Example: an outer if that is false pushes
        /// SkippingBlock, then an inner if pushes SkippingAllBlocks.
        /// </summary>
        public void PerformIf(Func<bool> evaluateCondition)
        {
            lock (_ifStatuses)
            {
                if (!CanExecute())
                {
                    _ifStatuses.Push(IfBlockStatuses.SkippingAllBlocks);
                }
                else if (evaluateCondition.Invoke())
                {
                    _ifStatuses.Push(IfBlockStatuses.ExecutingBlock);
                }
                else
                {
                    _ifStatuses.Push(IfBlockStatuses.SkippingBlock);
                }
            }
        }

        /// <summary>
        /// Trace: a false if pushes SkippingBlock, a true else-if changes it to ExecutingBlock, and
        /// a following else sees ExecutingBlock and switches to SkippingAllBlocks. In
        /// SkippingAllBlocks nothing changes and the condition is not evaluated.
        /// </summary>
        public void PerformElseIf(Func<bool> evaluateCondition)
        {
            lock (_ifStatuses)
            {
                var ifBlockStatus = GetCurrentIfBlockStatus();
                switch (ifBlockStatus)
                {
                    case IfBlockStatuses.ExecutingBlock:
                        ChangeIfBlockStatus(IfBlockStatuses.SkippingAllBlocks);
                        break;
                    case IfBlockStatuses.SkippingBlock:
                        if (evaluateCondition.Invoke())
                        {
                            ChangeIfBlockStatus(IfBlockStatuses.ExecutingBlock);
                        }
                        break;
                }
            }
        }

        public void PerformElse()
        {
            // An always-true else-if, so it runs only when no earlier branch ran.
            PerformElseIf(() => true);
        }

        public void PerformEndIf()
        {
            lock (_ifStatuses)
            {
                if (_ifStatuses.Count > 0)
                {
                    _ifStatuses.Pop();
                }
            }
        }

        /// <summary>
        /// With no open if block, every step executes.
        /// </summary>
        private IfBlockStatuses GetCurrentIfBlockStatus()
        {
            if (_ifStatuses.Count == 0)
            {
                return IfBlockStatuses.ExecutingBlock;
            }
            else
            {
                return _ifStatuses.Peek();
            }
        }

        /// <summary>
        /// Replaces the top entry; with an empty stack it just pushes.
        /// </summary>
        private void ChangeIfBlockStatus(IfBlockStatuses ifBlockStatus)
        {
            if (_ifStatuses.Count > 0)
            {
                _ifStatuses.Pop();
            }
            _ifStatuses.Push(ifBlockStatus);
        }

        public string EntryPoint
        {
            get
            {
                return TryGetVariable("EntryPoint", out var value) ? value?.ToString() : null;
            }
        }

        /// <summary>
        /// Only the context that switched audio notifications on turns them off again, and only
        /// once.
        /// </summary>
        public void Dispose()
        {
            if (_revertAudioNotificationsEnabled)
            {
                _revertAudioNotificationsEnabled = false;
                AudioNotificationsEnabled = false;
            }
            GC.SuppressFinalize(this);
        }

        public void SetEventEntryPoint(EventTypes eventType)
        {
            SetEntryPoint(eventType.ToString());
        }

        public void SetHandlerEntryPoint(string handlerName)
        {
            SetEntryPoint(handlerName);
        }

        /// <summary>
        /// The first writer wins, so an entry point already present, for instance one copied from
        /// another context, is kept.
        /// </summary>
        private void SetEntryPoint(string name)
        {
            if (VariableExists("EntryPoint"))
            {
                return;
            }
            SetVariable("EntryPoint", name);
        }

        public void EnqueueCloseForm(object resultObject)
        {
            this.SetVariable("CloseFormProcedure", resultObject);
        }

        /// <summary>
        /// Pending means the variable exists, even when the stored result is null.
        /// </summary>
        public bool IsCloseFormPending()
        {
            return TryGetVariable("CloseFormProcedure", out var resultObject);
        }

        public bool TryGetCloseFormPendingResultObject(out object resultObject)
        {
            return TryGetVariable("CloseFormProcedure", out resultObject);
        }

        public void ClearCloseFormPending()
        {
            this.RemoveVariable("CloseFormProcedure");
        }

        /// <summary>
        /// Static, so one flag is shared by all contexts.
        /// </summary>
        public static bool AudioNotificationsEnabled { get; private set;  } = false;

        public void SetVariable(string name, object value)
        {
            lock (VariableLock)
            {
                // The value is ignored and nothing is stored. Any write to this name turns
                // notifications on and, if they were off, marks this context to revert them in
                // Dispose.
                if ("EnableAudioNotifications".Equals(name ?? "", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!AudioNotificationsEnabled)
                    {
                        AudioNotificationsEnabled = true;
                        _revertAudioNotificationsEnabled = true;
                    }
                    return;
                }
                // ItemID and FormTitle fall through after updating the form, so the value is also
                // stored as a variable. A null FormTitle becomes an empty title.
                if ("ItemID".Equals(name ?? "", StringComparison.CurrentCultureIgnoreCase))
                {
                    var itemId = Helpers.ChangeType<int>(value);
                    Sender.MiriTroForm.MiriTroFormMembers.ItemID = new DataID(Sender.MiriTroForm.MiriTroFormMembers.Table_Name, itemId);
                }
                if ("FormTitle".Equals(name ?? "", StringComparison.CurrentCultureIgnoreCase))
                {
                    Sender.MiriTroForm.Title = (value ?? "").ToString();
                }
                GetVariableScope(name)[name] = value;
            }
        }

        /// <summary>
        /// Binds IContextVariable to one variable name of an EventContext, so Result is read and
        /// written through the context's locks and special-name handling.
        /// </summary>
        private class ContextVariable : IContextVariable
        {
            private readonly EventContext _context;
            public readonly string _variableName;

            public ContextVariable(EventContext context, string variableName)
            {
                this._context = context;
                this._variableName = variableName;
            }

            public void Set(object resultObject)
            {
                _context.SetVariable(_variableName, resultObject);
            }

            public object Get()
            {
                // Throws if the variable is unset, as GetVariable does.
                return _context.GetVariable(_variableName);
            }

            public T Get<T>(T defaultValue)
            {
                return _context.GetVariable<T>(_variableName, defaultValue);
            }

            public void Clear()
            {
                _context.RemoveVariable(_variableName);
            }

            public bool HasValue => _context.VariableExists(_variableName);

            public override string ToString()
            {
                // Returns null when the variable is unset.
                return this.Get<string>(null)?.ToString();
            }

            public bool TryGet(out object value)
            {
                return _context.TryGetVariable(_variableName, out value);
            }

            public bool TryGet<T>(out T value)
            {
                return _context.TryGetVariable<T>(_variableName, out value);
            }
        }
    }
}
