// Replacement server: Data/app.json, the server's own configuration and content in the client's
// schema: server settings, languages, menus, forms (FormData), handler scripts, named statements
// and reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    public class AppData
    {
        public JObject Server { get; private set; }
        public JArray Languages { get; private set; }
        public JArray Menus { get; private set; }
        public Dictionary<string, JObject> Forms { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, JArray> Handlers { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Statements { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Reports { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Every event procedure of every form, by its id: what InvokeObjectProcedure names.</summary>
        public Dictionary<int, JObject> Procedures { get; } = new();

        public static AppData Load(string file)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            var data = new AppData
            {
                Server = (JObject)json["Server"],
                Languages = (JArray)json["Languages"],
                Menus = (JArray)json["Menus"]
            };
            foreach (var form in json["Forms"].Children<JObject>())
            {
                data.Forms[form["Forms"].Value<string>("Form_Name")] = form;
                foreach (var procedure in form.SelectTokens("Forms.Panels[*].Objects[*].Object_Events[*].Object_Event_Procedures[*]").OfType<JObject>())
                    data.Procedures[procedure.Value<int>("Object_Event_Procedure_ID")] = procedure;
            }
            foreach (var (name, steps) in (JObject)json["Handlers"])
                data.Handlers[name] = (JArray)steps;
            foreach (var (name, sql) in (JObject)json["Statements"])
                data.Statements[name] = sql.Value<string>();
            foreach (var (name, sql) in (JObject)json["Reports"])
                data.Reports[name] = sql.Value<string>();
            return data;
        }

        public JObject FormByID(int formID) => Forms.Values.FirstOrDefault(f => f["Forms"].Value<int>("Form_ID") == formID)
            ?? throw new Fault("GenericFault", $"Unknown form {formID}");

        /// <summary>The value of an object's property of the given type; the last one wins, as in the client.</summary>
        public static string Property(JToken obj, int propertyType) =>
            obj["Object_Properties"]?.Where(p => p.Value<int>("Property_Type_ID") == propertyType).Select(p => p.Value<string>("Property_Value")).LastOrDefault();
    }
}
