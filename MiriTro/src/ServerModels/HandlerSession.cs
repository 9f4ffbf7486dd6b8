/*
 * Rebuilds a handler session from a JSON object. Scalar fields are filled directly, while the
 * polymorphic ResultAction and Responses entries become concrete classes. Each such entry names
 * its class in a type field, which is resolved by prefixing TYPE_NAMESPACE, and action collections
 * are rebuilt recursively. The parameterless constructor sets nothing beyond a fresh ID.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MiriTro.ServerModels
{
  public class HandlerSession
  {
    private const string TYPE_NAMESPACE = "MiriTro.ServerModels.";

    public Guid? ID { get; set; } = Guid.NewGuid();

    public int? FormID { get; set; }

    public string HandlerArgument { get; set; }

    public string HandlerArgument2 { get; set; }

    public string[] HandlerArguments { get; set; }

    public string HandlerName { get; set; }

    public DataID ItemID { get; set; }

    public List<HandlerActionResponse> Responses { get; set; }

    public HandlerAction ResultAction { get; set; }

    public Dictionary<string, string> SelectedItemIDs { get; set; }

    public HandlerSession()
    {
    }

    /// <summary>
    /// Returns null for a missing or empty token. A HandlerActionCollection recurses over its
    /// Actions array, so collections can nest. Any other type name must match a class in this
    /// namespace, or an exception is thrown.
    /// </summary>
    private HandlerAction GetHandlerAction(JToken jObject)
    {
      if (jObject == null || !jObject.HasValues)
        return null;

      string handlerActionType = jObject.Value<string>("HandlerActionType");
      if (handlerActionType == "HandlerActionCollection")
      {
        var actions = new List<HandlerAction>();
        foreach (var jactionObject in jObject.Value<JArray>("Actions"))
          actions.Add(GetHandlerAction(jactionObject));

        return new HandlerActionCollection
        {
          Key = jObject.Value<string>("Key"),
          Actions = actions.ToArray(),
        };
      }

      Type type = Type.GetType(TYPE_NAMESPACE + handlerActionType);
      if (type == null)
        throw new Exception($"Failed to find type '{TYPE_NAMESPACE}{handlerActionType}'");

      return jObject.ToObject(type) as HandlerAction;
    }

    public HandlerSession(JObject jObject)
    {
      // ID keeps the freshly generated GUID unless the JSON carries a non-empty ID, which must
      // then parse as a GUID.
      if (jObject.ContainsKey("ID"))
      {
        var idString = jObject.Value<string>("ID");
        if (idString?.Length > 0)
        {
          this.ID = Guid.Parse(jObject.Value<string>("ID"));
        }
      }
      this.HandlerName = jObject.Value<string>("HandlerName");
      this.HandlerArgument = jObject.Value<string>("HandlerArgument");
      this.HandlerArgument2 = jObject.Value<string>("HandlerArgument2");
      this.HandlerArguments = (jObject["HandlerArguments"] as JArray)?.ToObject<string[]>();
      // ItemID and SelectedItemIDs must be present in the JSON, because their tokens are converted
      // without a null check.
      this.ItemID = jObject["ItemID"].ToObject<DataID>();
      this.ResultAction = GetHandlerAction(jObject["ResultAction"]);

      this.Responses = new List<HandlerActionResponse>();
      if (jObject["Responses"]?.HasValues == true)
      {
        foreach (var jresponseObject in jObject.Value<JArray>("Responses"))
        {
          HandlerActionResponse response = null;
          // Responses without a type name are still added, as null entries, so the list keeps the
          // same positions as the JSON array.
          string handlerActionResponseType = jresponseObject?.Value<string>("HandlerActionResponseType") ?? "";
          if (!string.IsNullOrWhiteSpace(handlerActionResponseType))
          {
            response = jresponseObject.ToObject(Type.GetType($"{TYPE_NAMESPACE}{handlerActionResponseType}")) as HandlerActionResponse;
          }
          this.Responses.Add(response);
        }
      }

      this.SelectedItemIDs = jObject["SelectedItemIDs"].ToObject<Dictionary<string, string>>();

      this.FormID = jObject.Value<int?>("FormID");
    }
  }
}
