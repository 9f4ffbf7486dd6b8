// Replacement server: language, menus, badges and forms from app.json; payloads computed from each
// object's bound field and its FROM / WHERE / SQL properties, with the client's variables bound as
// parameters; saves and aborted new items written to the database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    public partial class LanveRix
    {
        private const int DisplayText = 1, DisplayFieldName = 3, TableName = 4, Where = 10, FkFieldName = 25, From = 33, Sql = 54, RowsPerPage = 67, EnablePaging = 68, ColumnObjectType = 133;

        private object Forms(string call, Call c) => call switch
        {
            "GetLanguage" => GetLanguage(c),
            "GetMenuGroups" => GetMenuGroups(c),
            "GetFormBadges" => GetFormBadges(c),
            "GetFormByName" => GetFormByName(c),
            "GetFormPayload" => GetFormPayload(c),
            "GetObjectPayload" => GetObjectPayload(c),
            "SaveFormItemDetails" => SaveFormItemDetails(c),
            "AbortNewItemForm" => AbortNewItemForm(c),
            "InvokeObjectProcedure" => InvokeObjectProcedure(c),
            "InvokeHandler" => InvokeHandler(c),
            "InvokeHandlerStreamed" => new StreamedResult(InvokeHandler(c)),
            "UploadEDocument" => UploadEDocument(c),
            "UploadEDocument_Start" => UploadEDocumentStart(c),
            "UploadEDocument_Append" => UploadEDocumentAppend(c),
            "UploadEDocument_Abort" => UploadEDocumentAbort(c),
            "GetGraphic" => Graphic(c.String("GraphicName")),
            "GetEntityPicture" => EntityPicture(c.String("ID")),
            _ => throw new Fault("UnsupportedFault", $"Unknown call {call}")
        };

        private static JToken GetLanguage(Call call) => call.Language;

        private int Count(string sql, Call call) => Convert.ToInt32(_store.Scalar(sql, Store.Args(("UserName", call.UserName))));

        /// <summary>The menus, with each option's badge counted from the data (the server-only BadgeSql).</summary>
        private JArray GetMenuGroups(Call call)
        {
            var menus = (JArray)_app.Menus.DeepClone();
            foreach (var option in menus.SelectTokens("[*].MenuOptions[*]").OfType<JObject>())
            {
                if (option["BadgeSql"] is JToken sql)
                    option["BadgeValue"] = Count(sql.Value<string>(), call);
                option.Remove("BadgeSql");
            }
            return menus;
        }

        private JObject GetFormBadges(Call call)
        {
            var badges = new JObject();
            foreach (var option in _app.Menus.SelectTokens("[*].MenuOptions[*]").Where(o => o["BadgeSql"] != null && o.Value<string>("FormName") != null))
                badges[option.Value<string>("FormName")] = Count(option.Value<string>("BadgeSql"), call);
            return badges;
        }

        /// <summary>The form in the shape the flags ask for: FormData, gzip bytes, or those with the user's object permissions.</summary>
        private object GetFormByName(Call call)
        {
            if (!_app.Forms.TryGetValue(call.String("FormName") ?? "", out var form))
                throw new Fault("GenericFault", $"Unknown form {call.String("FormName")}", new JObject { ["Title"] = "Form", ["Message"] = $"The form '{call.String("FormName")}' does not exist" });
            form = (JObject)form.DeepClone();
            var permissions = (JObject)_app.Server["UserPermissions"]?[call.UserName] ?? new JObject();
            var compress = call.Body.Value<bool?>("Compress") == true;
            if (!compress || call.Body.Value<bool?>("Permissions") != true)
                foreach (var obj in form.SelectTokens("Forms.Panels[*].Objects[*]").OfType<JObject>())
                    if (permissions[obj.Value<string>("Object_ID")] is JToken permission)
                        obj["Permission"] = permission;
            if (!compress)
                return form;
            var compressed = Crypto.Compress(Encoding.UTF8.GetBytes(form.ToString(Formatting.None)));
            if (call.Body.Value<bool?>("Permissions") != true)
                return compressed;
            return new JObject { ["CompressedData"] = Convert.ToBase64String(compressed), ["Permissions"] = permissions };
        }

        /// <summary>Where a payload request stands: the form, its item, and the client's variables.</summary>
        private class PayloadRequest
        {
            public JObject Form;
            public string ItemTable;
            public int? ItemID;
            public JObject Variables;
            public JObject PanelVariables;
            public string UserName;
            public CultureInfo Culture;

            public string Value(JToken panel, string name)
            {
                var panelVariables = PanelVariables?[panel.Value<string>("Panel_ID")] as JObject;
                return panelVariables?.Value<string>(name) ?? Variables?.Value<string>(name);
            }
        }

        private PayloadRequest ReadPayloadRequest(Call call, JObject form)
        {
            var item = call.String("ItemID") ?? "";
            var colon = item.LastIndexOf(':');
            return new PayloadRequest
            {
                Form = form,
                ItemTable = colon > 0 ? item.Substring(0, colon) : null,
                ItemID = int.TryParse(colon >= 0 ? item.Substring(colon + 1) : item, out var id) && id > 0 ? id : null,
                Variables = call.Body["Variables"] as JObject,
                PanelVariables = call.Body["PanelVariables"] as JObject,
                UserName = call.UserName,
                Culture = call.Culture
            };
        }

        private object GetFormPayload(Call call)
        {
            var form = _app.FormByID(call.Body.Value<int>("FormID"));
            var request = ReadPayloadRequest(call, form);
            var panels = form["Forms"]["Panels"].ToList();
            var indices = call.Body["PanelIndices"] is JArray list && list.Count > 0 ? list.Select(i => i.Value<int>()).ToList() : Enumerable.Range(0, panels.Count).ToList();
            var objects = new JArray();
            var panelData = new JArray();
            for (var i = 0; i < panels.Count; i++)
            {
                var panel = panels[i];
                if (indices.Contains(i))
                    foreach (var (obj, data) in PanelObjects(request, panel))
                        objects.Add(new JObject { ["Object_ID"] = obj["Object_ID"], ["Data"] = data });
                if ((indices.Contains(i) || call.Body.Value<bool?>("UpdateRowCount") == true) && panel.Value<bool>("Show_RecordCount"))
                    panelData.Add(new JObject { ["Panel_ID"] = panel["Panel_ID"], ["Data"] = new JObject { ["RowCount"] = RowCount(request, panel) } });
            }
            var payload = new JObject { ["PanelsPayloadData"] = panelData, ["ObjectsPayloadData"] = objects };
            if (request.ItemID is int itemID)
                payload["FormPayloadData"] = new JObject { ["ID"] = new JObject { ["ID"] = itemID, ["Table"] = request.ItemTable ?? form["Forms"].Value<string>("Table_Name") } };
            return PayloadInfo(payload);
        }

        private object GetObjectPayload(Call call)
        {
            var ids = (call.String("ObjectID") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToHashSet();
            var form = _app.Forms.Values.FirstOrDefault(f => f.SelectTokens("Forms.Panels[*].Objects[*].Object_ID").Any(id => ids.Contains(id.Value<int>())))
                ?? throw new Fault("GenericFault", $"Unknown object {call.String("ObjectID")}");
            var request = ReadPayloadRequest(call, form);
            var objects = new JArray();
            foreach (var panel in form["Forms"]["Panels"])
                foreach (var (obj, data) in PanelObjects(request, panel, ids))
                    objects.Add(new JObject { ["Object_ID"] = obj["Object_ID"], ["Data"] = data });
            return PayloadInfo(new JObject { ["ObjectsPayloadData"] = objects });
        }

        private object PayloadInfo(JObject payload)
        {
            var data = Encoding.UTF8.GetBytes(payload.ToString(Formatting.None));
            var compressed = _app.Server.Value<bool?>("CompressPayloads") == true;
            var encrypted = _app.Server.Value<bool?>("EncryptPayloads") == true;
            if (compressed)
                data = Crypto.Compress(data);
            if (encrypted)
                data = Crypto.Encrypt(data);
            return new JObject { ["Compressed"] = compressed, ["Encrypted"] = encrypted, ["Data"] = Convert.ToBase64String(data) };
        }

        private static string PanelTable(PayloadRequest request, JToken panel) =>
            panel.Value<string>("Table_Name") ?? request.Form["Forms"].Value<string>("Table_Name");

        /// <summary>The form item's row in the panel's table, which bound objects show.</summary>
        private Dictionary<string, object> Record(PayloadRequest request, JToken panel)
        {
            var table = PanelTable(request, panel);
            return request.ItemID == null || table == null ? null
                : _store.Row($"SELECT * FROM {Store.Name(table)} WHERE ID = @id", Store.Args(("id", request.ItemID)));
        }

        /// <summary>
        /// Replaces each [placeholder] of a FROM / WHERE / SQL property by a parameter holding the
        /// value the client resolved for it (the text inside the brackets is its name).
        /// </summary>
        private static (string Sql, Dictionary<string, object> Args) Bind(string text, Func<string, object> value)
        {
            var sql = new StringBuilder();
            var args = new Dictionary<string, object>();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] != '[')
                {
                    sql.Append(text[i]);
                    continue;
                }
                var depth = 1;
                var end = i + 1;
                for (; end < text.Length && depth > 0; end++)
                    depth += text[end] == '[' ? 1 : text[end] == ']' ? -1 : 0;
                var name = text.Substring(i + 1, end - i - 2);
                var parameter = "@v" + args.Count;
                args[parameter] = value(name);
                sql.Append(parameter);
                i = end - 1;
            }
            return (sql.ToString(), args);
        }

        /// <summary>The rows an object shows: its SQL, else its FROM (or table) with WHERE, and the foreign key to the form item.</summary>
        private (List<string> Columns, List<object[]> Rows) Rows(PayloadRequest request, JToken panel, JToken obj, string extraWhere = null, object extraValue = null)
        {
            object Lookup(string name) => ClientValue(request.Value(panel, name) ?? name switch
            {
                _ when name.StartsWith("ItemID") => request.ItemID?.ToString(),
                "UserName" => request.UserName,
                _ => null
            }, request.Culture);
            string sql;
            if (AppData.Property(obj, Sql) is string query)
                sql = query;
            else
            {
                var conditions = new List<string>();
                if (AppData.Property(obj, Where) is string where)
                    conditions.Add("(" + where + ")");
                if (AppData.Property(obj, FkFieldName) is string fk)
                    conditions.Add($"{Store.Name(fk)} = [ItemID,id]");
                var from = AppData.Property(obj, From) ?? Store.Name(AppData.Property(obj, TableName) ?? PanelTable(request, panel));
                sql = $"SELECT * FROM {from}" + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
            }
            var (bound, args) = Bind(sql, Lookup);
            if (extraWhere != null)
            {
                bound = $"SELECT * FROM ({bound}) WHERE {extraWhere} = @extra";
                args["@extra"] = extraValue;
            }
            return _store.Query(bound, args);
        }

        private static object Column(List<string> columns, object[] row, string name)
        {
            var index = columns.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? null : row[index];
        }

        private string RowTable(PayloadRequest request, JToken panel, JToken obj) =>
            AppData.Property(obj, TableName) ?? PanelTable(request, panel);

        private int RowCount(PayloadRequest request, JToken panel)
        {
            var list = panel["Objects"].FirstOrDefault(o => o.Value<int>("Object_Type_ID") is 25 or 36);
            return list == null ? 0 : Rows(request, panel, list).Rows.Count;
        }

        /// <summary>The data of each object of the panel (or of the named ones), in the shape its type reads.</summary>
        private IEnumerable<(JToken Object, JToken Data)> PanelObjects(PayloadRequest request, JToken panel, ISet<int> only = null)
        {
            var objects = panel["Objects"].ToList();
            var record = new Lazy<Dictionary<string, object>>(() => Record(request, panel));
            for (var i = 0; i < objects.Count; i++)
            {
                var obj = objects[i];
                if (only != null && !only.Contains(obj.Value<int>("Object_ID")))
                    continue;
                var type = obj.Value<int>("Object_Type_ID");
                var field = AppData.Property(obj, DisplayFieldName);
                var value = field != null && record.Value != null && record.Value.TryGetValue(field, out var v) ? v : null;
                JToken data = type switch
                {
                    25 => GridData(request, panel, obj, objects.Skip(i + 1).TakeWhile(o => o.Value<int>("Object_Type_ID") is 6 or 88).ToList()),
                    36 => ListData(request, panel, obj),
                    10 or 44 => PickerData(request, panel, obj, value),
                    35 => TreeData(request, panel, objects.Skip(i + 1).FirstOrDefault(o => o.Value<int>("Object_Type_ID") == 17), "0"),
                    17 => TreeData(request, panel, obj, request.Value(panel, "ParentNodeItemID") ?? "0"),
                    20 when field != null => Convert.ToInt64(value ?? 0L) != 0 ? "1" : "0",
                    30 when field != null => value == null ? null : $"{PanelTable(request, panel)}:{request.ItemID}",
                    _ when field != null => value == null ? JValue.CreateNull() : Convert.ToString(value, request.Culture),
                    1 or 2 or 26 or 27 or 32 or 38 or 57 or 89 when AppData.Property(obj, Sql) != null => Scalar(Rows(request, panel, obj), request.Culture),
                    _ => null
                };
                if (data != null)
                    yield return (obj, data);
            }
        }

        private static string Scalar((List<string> Columns, List<object[]> Rows) result, CultureInfo culture) =>
            result.Rows.Count == 0 ? "" : Convert.ToString(result.Rows[0][0], culture);

        /// <summary>
        /// A grid's rows, one value a column by the column's name; the columns after a grouping
        /// object make the group rows, which the rows come sorted by, each group with its own id.
        /// </summary>
        private JObject GridData(PayloadRequest request, JToken panel, JToken grid, List<JToken> following)
        {
            bool IsValueColumn(JToken o) => o.Value<int>("Object_Type_ID") == 6 && AppData.Property(o, ColumnObjectType) is not ("Header" or "RowFormat");
            var grouping = following.FindIndex(o => o.Value<int>("Object_Type_ID") == 88);
            var columns = following.Take(grouping < 0 ? following.Count : grouping).Where(IsValueColumn).ToList();
            var groupColumns = grouping < 0 ? new List<JToken>() : following.Skip(grouping + 1).Where(IsValueColumn).ToList();

            var refreshRow = request.Value(panel, "RefreshGridRowItemID");
            var (queryColumns, rows) = int.TryParse(refreshRow?.Split(':').Last(), out var rowID) && rowID > 0
                ? Rows(request, panel, grid, "ID", rowID)
                : Rows(request, panel, grid);
            if (groupColumns.Count > 0)
                rows = rows.OrderBy(r => string.Join("\u0001", groupColumns.Select(c => Convert.ToString(Column(queryColumns, r, c.Value<string>("Object_Name")), CultureInfo.InvariantCulture)))).ToList();
            var total = rows.Count;
            var offset = int.TryParse(request.Value(panel, "GridOffset"), out var o) ? o : 0;
            if (AppData.Property(grid, EnablePaging) == "true" && int.TryParse(AppData.Property(grid, RowsPerPage), out var pageSize))
                rows = rows.Skip(offset).Take(pageSize).ToList();
            var table = RowTable(request, panel, grid);
            var names = new List<string> { "GRID_ROW_ID" };
            names.AddRange(columns.Select(c => c.Value<string>("Object_Name")));
            if (groupColumns.Count > 0)
                names.Add("GRID_GROUPING_ROW_ID");
            names.AddRange(groupColumns.Select(c => c.Value<string>("Object_Name")).Where(n => !names.Contains(n)));
            var groups = new List<string>();
            var data = new JObject
            {
                ["Columns"] = new JArray(names),
                ["Rows"] = new JArray(rows.Select(row =>
                {
                    var group = string.Join("\u0001", groupColumns.Select(c => Convert.ToString(Column(queryColumns, row, c.Value<string>("Object_Name")), CultureInfo.InvariantCulture)));
                    if (groups.LastOrDefault() != group)
                        groups.Add(group);
                    return new JArray(names.Select(n => n switch
                    {
                        "GRID_ROW_ID" => $"{table}:{Column(queryColumns, row, "ID")}",
                        "GRID_GROUPING_ROW_ID" => $"Groups:{groups.Count}",
                        _ => Column(queryColumns, row, n)
                    }));
                })),
                ["TotalRowCount"] = total,
                ["GridOffset"] = offset
            };
            if (rowID > 0)
                data["RefreshGridRowItemID"] = rowID;
            return data;
        }

        /// <summary>A list's rows: ID as "Table:ID", Data from a Data column or the query's other columns a line each.</summary>
        private JObject ListData(PayloadRequest request, JToken panel, JToken list)
        {
            var (columns, rows) = Rows(request, panel, list);
            var table = RowTable(request, panel, list);
            var extra = columns.Where(c => !string.Equals(c, "ID", StringComparison.OrdinalIgnoreCase) && !string.Equals(c, "Data", StringComparison.OrdinalIgnoreCase)).ToList();
            var hasData = columns.Any(c => string.Equals(c, "Data", StringComparison.OrdinalIgnoreCase));
            var known = new[] { "ImageName", "Image", "ThumbnailID", "ThumbnailFileName", "BackColor", "TextColor", "Selected", "IsStrikeThrough", "IsBold", "IsUnderline", "ShowSelectButton", "BoundData" };
            var lines = extra.Where(c => !known.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
            var passed = extra.Where(c => known.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
            return new JObject
            {
                ["Columns"] = new JArray(new[] { "ID", "Data" }.Concat(passed)),
                ["Rows"] = new JArray(rows.Select(row => new JArray(new object[]
                    {
                        $"{table}:{Column(columns, row, "ID")}",
                        hasData ? Column(columns, row, "Data") : string.Join("\n", lines.Select(l => Convert.ToString(Column(columns, row, l), request.Culture)))
                    }.Concat(passed.Select(p => Column(columns, row, p)))))),
                ["TotalRowCount"] = rows.Count,
                ["GridOffset"] = 0
            };
        }

        /// <summary>A picker's choices [[id, text, flag]]: flag 1 marks the one the record holds.</summary>
        private JArray PickerData(PayloadRequest request, JToken panel, JToken picker, object selected)
        {
            var (_, rows) = Rows(request, panel, picker);
            var current = request.Value(panel, "PickerItemID") ?? Convert.ToString(selected, CultureInfo.InvariantCulture);
            return new JArray(rows.Select(r => new JArray(Convert.ToInt32(r[0]), Convert.ToString(r[1], CultureInfo.InvariantCulture),
                Convert.ToString(r[0], CultureInfo.InvariantCulture) == current ? 1 : 0)));
        }

        /// <summary>One level of a tree: the rows of the node's SQL under the parent row, each with its child count.</summary>
        private JObject TreeData(PayloadRequest request, JToken panel, JToken node, string parent)
        {
            if (node == null)
                return null;
            request.PanelVariables ??= new JObject();
            var panelVariables = (JObject)(request.PanelVariables[panel.Value<string>("Panel_ID")] ??= new JObject());
            panelVariables["ParentNodeItemID"] = parent;
            var (columns, rows) = Rows(request, panel, node);
            var childSql = AppData.Property(node, 119);
            return new JObject
            {
                ["NodeObjectID"] = node["Object_ID"],
                ["ParentNodeItemID"] = parent,
                ["Rows"] = new JArray(rows.Select(row => new JObject
                {
                    ["ItemID"] = Convert.ToInt32(Column(columns, row, "ItemID") ?? Column(columns, row, "ID")),
                    ["Text"] = Convert.ToString(Column(columns, row, "Text"), request.Culture),
                    ["ChildCount"] = Convert.ToInt32(Column(columns, row, "ChildCount") ?? 0)
                }))
            };
        }

        /// <summary>Writes a panel's changed objects into the columns they are bound to.</summary>
        private object SaveFormItemDetails(Call call)
        {
            var payload = JObject.Parse(call.String("Payload"));
            var panelID = payload.Value<int>("PanelID");
            var (form, panel) = _app.Forms.Values.SelectMany(f => f["Forms"]["Panels"].Select(p => (f, p))).FirstOrDefault(fp => fp.p.Value<int>("Panel_ID") == panelID);
            if (panel == null)
                throw new Fault("GenericFault", $"Unknown panel {panelID}");
            var table = panel.Value<string>("Table_Name") ?? form["Forms"].Value<string>("Table_Name");
            var itemID = payload.Value<int>("ItemID");
            var objects = panel["Objects"].ToDictionary(o => o.Value<int>("Object_ID"));
            foreach (var entry in payload["Data"])
            {
                var obj = objects.GetValueOrDefault(entry.Value<int?>("ID") ?? entry.Value<int>("PropertyID"));
                if (obj == null)
                    continue;
                if (entry["Rows"] is JArray gridRows)
                {
                    var gridTable = AppData.Property(obj, TableName) ?? table;
                    foreach (var row in gridRows)
                        foreach (var (columnID, value) in (JObject)row["Values"])
                            if (objects.GetValueOrDefault(int.Parse(columnID)) is JToken column)
                                Update(gridTable, row.Value<int>("ID"), column.Value<string>("Object_Name"), ((JValue)value).Value);
                    continue;
                }
                var field = AppData.Property(obj, DisplayFieldName);
                if (field == null)
                    continue;
                object data = obj.Value<int>("Object_Type_ID") switch
                {
                    10 or 44 => entry.Value<string>("PropertyValue") is var id && id != "-1" ? int.Parse(id) : null,
                    20 => entry.Value<string>("Data") == "1" ? 1 : 0,
                    30 => entry.Value<string>("Data") is string picture ? Convert.FromBase64String(picture) : null,
                    32 or 89 => ClientValue(entry.Value<string>("Data"), call.Culture),
                    _ => ((JValue)entry["Data"])?.Value
                };
                Update(table, itemID, field, data);
            }
            return null;
        }

        private void Update(string table, int id, string column, object value) =>
            _store.Execute($"UPDATE {Store.Name(table)} SET {Store.Name(column)} = @value WHERE ID = @id", Store.Args(("value", value), ("id", id)));

        private object AbortNewItemForm(Call call)
        {
            var added = call.String("AddedItemID") ?? "";
            var colon = added.LastIndexOf(':');
            if (colon > 0 && int.TryParse(added.Substring(colon + 1), out var id))
                _store.Execute($"DELETE FROM {Store.Name(added.Substring(0, colon))} WHERE ID = @id", Store.Args(("id", id)));
            return null;
        }
    }
}
