// Replacement server: remote procedures (InvokeObjectProcedure), run as the client sends them, and
// the handler dialogue (InvokeHandler), whose scripts in app.json answer each step from the
// handler's arguments, the user's responses and the database.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    public partial class LanveRix
    {
        private object InvokeObjectProcedure(Call call)
        {
            var id = call.Body.Value<int>("ObjectEventProcedureID");
            var procedure = _app.Procedures.GetValueOrDefault(id) ?? throw new Fault("GenericFault", $"Unknown procedure {id}");
            var p = (call.Body["Parameters"] as JArray ?? new JArray()).Select(t => t.Type == JTokenType.Null ? null : Crypto.DecryptText(t.Value<string>())).ToArray();
            string P(int i) => i < p.Length ? p[i] : throw new Fault("GenericFault", $"{procedure.Value<string>("Procedure_Name")} needs parameter {i}");
            var args = p.Skip(1).Select((value, i) => ("p" + (i + 1), ClientValue(value, call.Culture))).ToArray();
            switch (procedure.Value<string>("Procedure_Name"))
            {
                case "ExecuteSQLStatement":
                    return _store.Execute(P(0), Store.Args(args)).ToString(CultureInfo.InvariantCulture);
                case "ExecuteSQLStatementReturnResultObject":
                    var row = _store.Row(P(0), Store.Args(args));
                    return row == null ? "" : JObject.FromObject(row).ToString(Formatting.None);
                case "ExecuteSQLStatementReturnDataTable":
                    var (columns, rows) = _store.Query(P(0), Store.Args(args));
                    var table = new JArray(rows.Select(r => new JObject(columns.Select((c, i) => new JProperty(c, r[i] == null ? null : JToken.FromObject(r[i]))))));
                    return Convert.ToBase64String(Crypto.Encrypt(Crypto.Compress(Encoding.UTF8.GetBytes(table.ToString(Formatting.None)))));
                case "ExecuteStoredProcedure":
                    var statement = _app.Statements.GetValueOrDefault(P(0)) ?? throw new Fault("GenericFault", $"Unknown stored procedure {P(0)}");
                    return statement.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)
                        ? Convert.ToString(_store.Scalar(statement, Store.Args(args)), call.Culture)
                        : _store.Execute(statement, Store.Args(args)).ToString(CultureInfo.InvariantCulture);
                case "ShowPicker":
                    var (pickColumns, pickRows) = _store.Query(P(0), Store.Args(args));
                    return new JArray(pickRows.Select(r => new JObject(pickColumns.Select((c, i) => new JProperty(c, r[i] == null ? null : JToken.FromObject(r[i])))))).ToString(Formatting.None);
                case "GetSettingValue":
                    return _store.Scalar("SELECT Value FROM Settings WHERE Key = @key", Store.Args(("key", P(0))))?.ToString() ?? "";
                case "DownloadEDocument":
                    var document = Document(P(1));
                    return new JObject { ["FileName"] = document.FileName, ["FileContent"] = Convert.ToBase64String(document.Data) }.ToString(Formatting.None);
                case "GenerateReport":
                    return Convert.ToBase64String(Report(P(0), p.Length > 1 ? p[1] : P(0)));
                default:
                    throw new Fault("UnsupportedFault", $"{procedure.Value<string>("Procedure_Name")} does not run on the server");
            }
        }

        /// <summary>Where each handler session stands: the next step, and the values gathered so far.</summary>
        private readonly ConcurrentDictionary<string, (int Step, Dictionary<string, string> Values)> _handlerSessions = new();

        private static readonly HashSet<string> ContinueActions = new() { "HandlerActionMessageBox", "HandlerActionLanveRixDialog", "HandlerActionInputBoxText", "HandlerActionInputBoxNumeric", "HandlerActionOpenItemDetailsForm", "HandlerActionRaiseHandler", "HandlerActionSave", "HandlerActionReportProgress" };

        /// <summary>
        /// Runs the handler's steps from where its session stands: Sql steps run with the values as
        /// parameters (Into keeps a result), If steps test a value, Action steps answer the client.
        /// Actions that need an answer (with a Key), and progress reports, end the round; the client
        /// calls again with its response. Success or Error ends the handler.
        /// </summary>
        private JObject InvokeHandler(Call call)
        {
            var session = (JObject)call.Body["HandlerSession"];
            var id = session.Value<string>("ID") ?? Guid.NewGuid().ToString();
            var name = session.Value<string>("HandlerName");
            var steps = _app.Handlers.GetValueOrDefault(name ?? "");
            var (step, values) = _handlerSessions.GetValueOrDefault(id, (0, null));
            if (values == null)
            {
                values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Argument"] = session.Value<string>("HandlerArgument"),
                    ["Argument2"] = session.Value<string>("HandlerArgument2"),
                    ["ItemID"] = session["ItemID"] is JObject item && item.HasValues ? $"{item.Value<string>("Table")}:{item.Value<string>("ID")}" : null,
                    ["ItemID.id"] = (session["ItemID"] as JObject)?.Value<string>("ID"),
                    ["FormID"] = session.Value<string>("FormID"),
                    ["UserName"] = call.UserName
                };
                foreach (var (argument, i) in (session["HandlerArguments"] as JArray ?? new JArray()).Select((a, i) => (a, i)))
                    values["Argument" + i] = argument.Value<string>();
            }
            foreach (var response in session["Responses"] as JArray ?? new JArray())
                values[response.Value<string>("Key")] = response["DialogResult"] is JToken result && response["Value"] == null ? result.ToString()
                    : response["Value"] is JToken value ? (response.Value<bool?>("DialogResult") == false ? null : value.ToString())
                    : response.Value<string>("ResultObject");

            var actions = new JArray();
            JObject Answer(JToken resultAction, bool done)
            {
                if (done)
                    _handlerSessions.TryRemove(id, out _);
                else
                    _handlerSessions[id] = (step, values);
                session["ID"] = id;
                session["Responses"] = new JArray();
                session["ResultAction"] = actions.Count == 0 ? resultAction : new JObject { ["HandlerActionType"] = "HandlerActionCollection", ["Key"] = null, ["Actions"] = new JArray(actions.Append(resultAction)) };
                session["SelectedItemIDs"] = new JObject(values.Where(v => v.Key.StartsWith("Selected:")).Select(v => new JProperty(v.Key.Substring(9), v.Value)));
                session["ItemID"] ??= null;
                return session;
            }

            if (steps == null)
                return Answer(new JObject { ["HandlerActionType"] = "HandlerActionError", ["Title"] = "Handler", ["Message"] = $"Unknown handler '{name}'" }, true);

            while (step < steps.Count)
            {
                var current = steps[step++];
                if (current["Sql"] is JToken sql)
                {
                    var (text, args) = Template(sql.Value<string>(), values, call.Culture);
                    if (current.Value<string>("Into") is string into)
                        values[into] = Convert.ToString(_store.Scalar(text, args), call.Culture);
                    else
                        _store.Execute(text, args);
                }
                else if (current["If"] is JObject condition)
                {
                    var actual = values.GetValueOrDefault(condition.Value<string>("Value"));
                    var holds = condition.ContainsKey("IsNot")
                        ? !string.Equals(actual, condition.Value<string>("IsNot"), StringComparison.OrdinalIgnoreCase)
                        : string.Equals(actual, condition.Value<string>("Is"), StringComparison.OrdinalIgnoreCase);
                    if (!holds)
                        return Answer(Fill(current["Else"], values), true);
                }
                else if (current["Action"] is JObject action)
                {
                    var filled = (JObject)Fill(action, values);
                    var type = filled.Value<string>("HandlerActionType");
                    if (type is "HandlerActionSuccess" or "HandlerActionError")
                        return Answer(filled, true);
                    // The client goes on after a progress report by calling again, so it ends the round too.
                    if (ContinueActions.Contains(type) && (filled.Value<string>("Key") != null || type == "HandlerActionReportProgress"))
                        return Answer(filled, false);
                    actions.Add(filled);
                }
            }
            return Answer(new JObject { ["HandlerActionType"] = "HandlerActionSuccess", ["Key"] = null, ["ResultObject"] = "", ["ResultType"] = "String" }, true);
        }

        private static readonly Regex TemplateValue = new(@"\{([^{}]+)\}");

        /// <summary>An action with {name} replaced by the handler's values.</summary>
        private static JToken Fill(JToken token, Dictionary<string, string> values) => token switch
        {
            JObject o => new JObject(o.Properties().Select(p => new JProperty(p.Name, Fill(p.Value, values)))),
            JArray a => new JArray(a.Select(t => Fill(t, values))),
            JValue { Type: JTokenType.String } s => TemplateValue.Replace(s.Value<string>(), m => values.GetValueOrDefault(m.Groups[1].Value) ?? ""),
            _ => token?.DeepClone()
        };

        /// <summary>SQL of a handler step with {name} turned into parameters holding the values.</summary>
        private static (string Sql, Dictionary<string, object> Args) Template(string sql, Dictionary<string, string> values, CultureInfo culture)
        {
            var args = new Dictionary<string, object>();
            var text = TemplateValue.Replace(sql, m =>
            {
                var parameter = "@t" + args.Count;
                args[parameter] = ClientValue(values.GetValueOrDefault(m.Groups[1].Value), culture);
                return parameter;
            });
            return (text, args);
        }
    }
}
