/*
 * Runs the list of procedures attached to a form event and wraps failures with context for
 * diagnosis. InvokeEvent walks the event's procedures in order and calls InvokeProcedure for each.
 * InvokeProcedure builds an instance by name through CreateProcedure, and CanExecute decides
 * whether that instance runs under the context's if/else state. The loop stops at the first
 * procedure that returns false. Once the loop ends, a close of the form requested through the
 * context is carried out. A procedure failure is wrapped in MiriTroProcedureException, and
 * InvokeEvent wraps any failure again in MiriTroEventException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Procedures;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Managers
{
    /// <summary>
    /// Its message names the event and, when the sender's form data can be reached, the matching
    /// object, the panel holding it and the form.
    /// </summary>
    public class MiriTroEventException : MiriTroWrapingException
    {
        public int ObjectEventID { get; }

        public string EventName { get; }

        public MiriTroEventException(IMiriTroEntity sender, Object_Events objEvent, Exception ex)
            : base(GenerateMessage(sender, objEvent, ex), ex)
        {
            this.ObjectEventID = objEvent.Object_Event_ID;
            this.EventName = objEvent.Event_Name;
        }

        /// <summary>
        /// Returns the first panel and object whose Object_ID matches, scanning panels in order. It
        /// gives (null, null) when nothing matches or the walk throws.
        /// </summary>
        private static (Panels panel, Objects obj) Find(Forms form, int objectID)
        {
            try
            {
                foreach (var panel in form.Panels)
                {
                    foreach (var obj in panel.Objects)
                    {
                        if (obj.Object_ID == objectID)
                            return (panel, obj);
                    }
                }
            }
            catch { } // Silent Failure not important to rest of the code
            return (null, null);
        }

        private static string GenerateMessage(IMiriTroEntity sender, Object_Events objEvent, Exception ex)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // For example, an event named Click with ID 7 gives "Failed invoking MiriTro Event:
            // 'Click' [Object_Event_ID=7]". A null event shows -1 as the ID.
            builder.Append($"Failed invoking MiriTro Event: '{objEvent?.Event_Name}' [Object_Event_ID={objEvent?.Object_Event_ID ?? -1}]");

            var form = sender?.MiriTroForm?.MiriTroFormMembers?.FormData?.Forms;
            if( form != null)
            {
                var (panel, obj) = Find(form, objEvent.Object_ID);

                if (obj != null)
                {
                    builder.AppendLine();
                    builder.Append($" for Object: '{obj.Object_Name}' [Object_ID={obj.Object_ID}]");
                }

                if (panel != null)
                {
                    builder.AppendLine();
                    builder.Append($" for Panel: '{panel.Panel_Name}' [Panel_ID={panel.Panel_ID}]");
                }

                // The form line is added whenever form data exists, even if the object was not
                // found.
                builder.AppendLine();
                builder.Append($" for Form: '{form.Display_Name}' [Form_ID={form.Form_ID}]");
            }

            if (ex?.Message != null)
            {
                builder.AppendLine();
                builder.AppendLine(ex.Message);
            }
            builder.AppendLine();

            return builder.ToString();
        }
    }

    /// <summary>
    /// Carries the failing procedure's ID and name. Its message puts the inner exception's message
    /// on a second line.
    /// </summary>
    public class MiriTroProcedureException : MiriTroWrapingException
    {
        public int ObjectEventProcedureID { get; }

        public string ProcedureName { get; }

        public MiriTroProcedureException(Object_Event_Procedures procedure, Exception ex)
            : base(GenerateMessage(procedure, ex), ex)
        {
            this.ObjectEventProcedureID = procedure.Object_Event_Procedure_ID;
            this.ProcedureName = procedure.Procedure_Name;
        }

        private static string GenerateMessage(Object_Event_Procedures procedure, Exception ex)
        {
            return $"Failed invoking MiriTro Procedure: {procedure.Object_Event_Procedure_ID} [{procedure.Procedure_Name}]\r\n{ex.Message}";
        }
    }

    public class ProcedureManager
    {
        private class ProcedureInfo
        {
            public TypeInfo TypeInfo { get; set; }

            public ProcedureAttribute Attribute { get; set; }
        }

        /// <summary>
        /// Shared by all instances and filled once on first use. It maps each procedure name,
        /// ignoring case under the current culture, to the class that declares it.
        /// </summary>
        private static Dictionary<string, ProcedureInfo> _procedureTypes;

        /// <summary>
        /// Returns null for an unknown name. The caller turns that null into an exception.
        /// </summary>
        private IProcedure CreateProcedure(string procedureName)
        {
            if(_procedureTypes == null)
            {
                var dic = new Dictionary<string, ProcedureInfo>(StringComparer.CurrentCultureIgnoreCase);
                var intfType = typeof(IProcedure);
                var assembly = intfType.GetTypeInfo().Assembly;
                foreach (var t in assembly.DefinedTypes)
                {
                    if (!t.IsClass || t.IsAbstract) continue;
                    // Only concrete classes from the assembly that defines IProcedure,
                    // implementing it and carrying at least one ProcedureAttribute, are
                    // registered.
                    if (!intfType.IsAssignableFrom(t)) continue; // wearent interested in this type since it does not support this interface. inheritance implies implementation.
                    var attributes = t.GetCustomAttributes<ProcedureAttribute>(false).ToArray();
                    if (attributes == null || attributes.Length == 0) continue; // wearent interested in this type since it does not support this.
                    // A class can register under several names, one per attribute. Two attributes
                    // with the same name make Add throw, and the cache then stays unset.
                    foreach (var a in attributes)
                        dic.Add(a.ProcedureName, new ProcedureInfo { TypeInfo = t, Attribute = a });
                }
                _procedureTypes = dic;
            }

            if (_procedureTypes.TryGetValue(procedureName, out var handlerInfo))
            {
                // Each call creates a new instance through the parameterless constructor, so
                // procedures share no instance state between invocations.
                return Activator.CreateInstance(handlerInfo.TypeInfo.AsType()) as IProcedure;
            }

            return null;
        }

        /// <summary>
        /// A null event is logged as a warning and skipped. Other failures reach the caller as
        /// MiriTroEventException.
        /// </summary>
        public async ValueTask InvokeEvent(IMiriTroEntity sender, EventContext context, Object_Events objEvent)
        {
            if (objEvent == null)
            {
                LogManager.Warning("InvokeEvent::NULL Object_Events", true);
                return;
            }

            try
            {
                // Trace logging reads deep sender members. The surrounding empty catch keeps a
                // logging failure from stopping the event.
                if (LogManager.LogLevel >= 4000)
                {
                    var message = $"Invoking Event: {objEvent.Event_Name} Form(ID: {sender.MiriTroForm.MiriTroFormMembers.FormID}, ItemID: {sender.MiriTroForm.MiriTroFormMembers.ItemID.ToStringWithTableName()}, InstanceID: {sender.MiriTroForm.InstanceID})";
                    if (sender.MiriTroForm.MiriTroPanel != null && sender.MiriTroForm.MiriTroPanel.MiriTroPanelMembers != null && sender.MiriTroForm.MiriTroPanel.MiriTroPanelMembers.Panel != null)
                    {
                        message += $" Panel(ID: {sender.MiriTroForm.MiriTroPanel.MiriTroPanelMembers.Panel.Panel_ID}, Name: {sender.MiriTroForm.MiriTroPanel.MiriTroPanelMembers.Panel.Panel_Name})";
                    }
                    if (sender.MiriTroForm.MiriTroObject != null && sender.MiriTroForm.MiriTroObject.MiriTroObjectMembers != null)
                    {
                        message += $" Object(ID: {sender.MiriTroForm.MiriTroObject.MiriTroObjectMembers.ObjectId}, Name: {sender.MiriTroForm.MiriTroObject.MiriTroObjectMembers.Name})";
                    }

                    LogManager.Trace(message, true);
                }
            }
            catch { }

            try
            {
                foreach (var proc in objEvent.Object_Event_Procedures)
                {
                    // A procedure returning false stops the rest of the list, but the pending
                    // close below still runs.
                    if (!await InvokeProcedure(sender, context, proc))
                        break;
                }

                // Runs after all procedures so a procedure requesting a close does not cut off the
                // ones after it. It is awaited, so its failures are caught by the handler below.
                await ProcessPendingCloseForm(context);
            }
            catch(Exception ex)
            {
                // A procedure failure arrives here already wrapped, so the event exception's inner
                // exception is the MiriTroProcedureException.
                throw new MiriTroEventException(sender, objEvent, ex);
            }
        }

        /// <summary>
        /// The close is requested with raiseEvent set to false. The pending flag is cleared only
        /// after CloseAsync completes, so a throwing close leaves it set.
        /// </summary>
        private async Task ProcessPendingCloseForm(EventContext context)
        {
            if (context.TryGetCloseFormPendingResultObject(out object result))
            {
                await context.Sender.MiriTroForm.CloseAsync(context, result, raiseEvent: false);
                context.ClearCloseFormPending();
            }
        }

        private async ValueTask<bool> InvokeProcedure(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure)
        {
            // Entries that are null, blank, or just "'" or "--" are treated as no-ops, and the
            // list continues past them.
            if (objectProcedure == null || string.IsNullOrWhiteSpace(objectProcedure.Procedure_Name) 
                || objectProcedure.Procedure_Name.Trim() == "'" || objectProcedure.Procedure_Name.Trim() == "--")
                return true; // Execute Next

            // An unknown procedure name throws, and that exception is wrapped into an
            // MiriTroEventException by InvokeEvent.
            var procedure = CreateProcedure(objectProcedure.Procedure_Name) ?? throw new Exception($"Invalid Procedure '{objectProcedure.Procedure_Name}' [{objectProcedure.Procedure_ID}] ");
            if (!CanExecute(context, procedure))
                return true;

            // The context's execute state is captured into the parameters before the procedure
            // runs. An Else If is evaluated while its block is being skipped, so its condition is
            // resolved then too.
            var parameters = new ProcedureParameters(sender, context, objectProcedure.Object_Event_Procedure_Parameters, context.CanExecute() || procedure is ElseIfProcedure);
            try
            {
                if (LogManager.LogLevel >= 4000)
                {
                    var message = "Invoking Procedure: " + objectProcedure.Procedure_Name;
                    foreach (var index in parameters.GetParameterIndices())
                    {
                        message += " " + parameters.ToString(index);
                    }
                    LogManager.Trace(message, true);
                }
            }
            catch { }

            try
            {
                // Synchronous and asynchronous procedures are both supported. The bool they return
                // decides whether InvokeEvent goes on to the next procedure.
                if (procedure is Procedure normalProcedure)
                    return normalProcedure.Execute(sender, context, objectProcedure, parameters);
                else if (procedure is AsyncProcedure asyncProcedure)
                    return await asyncProcedure.ExecuteAsync(sender, context, objectProcedure, parameters);
                else
                    throw new InvalidOperationException("Invalid procedure type");
            }
            catch(Exception ex)
            {
                throw new MiriTroProcedureException(objectProcedure, ex);
            }
        }

        /// <summary>
        /// The four if/else markers always run so they can update the context's branch state. Every
        /// other procedure runs only while the context allows execution.
        /// </summary>
        public bool CanExecute(EventContext context, IProcedure procedure)
        {
            if (procedure is IfProcedure)
                return true; // The if procedure is in control of the logic deciding if others should be executed
            if (procedure is ElseProcedure)
                return true; // The Else procedure is in control of the logic deciding if others should be executed
            if (procedure is ElseIfProcedure)
                return true; // The ElseIf procedure is in control of the logic deciding if others should be executed
            if (procedure is EndIfProcedure)
                return true; // The EndIfProcedure procedure is in control of the logic deciding if others should be executed

            return context.CanExecute();
        }
    }
}
