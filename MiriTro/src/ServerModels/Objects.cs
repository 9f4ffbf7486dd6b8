/*
 * Models the server's description of form objects as a tree. Each object has events and typed
 * string properties, each event has procedures that carry an Order_Number, and each procedure has
 * indexed parameter values. A procedure's Procedure_Name is the name that ConditionProcedure
 * reports in its parameter-count error.
 */
using System.Diagnostics;
using MiriTro.Enumerations;

namespace MiriTro.ServerModels
{
  [DebuggerDisplay("{ToString()}")]
  public class Objects
  {
    /// <summary>
    /// Shows the type as its ObjectTypes name, or as the number when the enum has no such member,
    /// followed by the quoted name and the ID. DebuggerDisplay uses this text in the debugger.
    /// </summary>
    public override string ToString()
    {
      return $"{(ObjectTypes)Object_Type_ID} \"{Object_Name}\" ({Object_ID})";
    }

    public Object_Events[] Object_Events { get; set; }
    public int Object_ID { get; set; }
    public string Object_Name { get; set; }
    public Object_Properties[] Object_Properties { get; set; }
    public int Object_Type_ID { get; set; }
    public int Order_Num { get; set; }
    public int Panel_ID { get; set; }
    public ObjectPermissions? Permission { get; set; }
  }

  public class Object_Events
  {
    public bool Create_History_Pending { get; set; }
    public int Event_ID { get; set; }
    public string Event_Name { get; set; }
    public int Object_Event_ID { get; set; }
    public Object_Event_Procedures[] Object_Event_Procedures { get; set; }
    public int Object_ID { get; set; }
  }

  public class Object_Event_Procedures
  {
    public string Comments { get; set; }
    public int Object_Event_ID { get; set; }
    public int Object_Event_Procedure_ID { get; set; }
    public Object_Event_Procedure_Parameters[] Object_Event_Procedure_Parameters { get; set; }
    public int Order_Number { get; set; }
    public int Procedure_ID { get; set; }
    public string Procedure_Name { get; set; }
    public string Updated_By { get; set; }
    public System.DateTime Updated_Date { get; set; }
  }

  public class Object_Event_Procedure_Parameters
  {
    public int Object_Event_Procedure_ID { get; set; }
    public int Object_Event_Procedure_Parameter_ID { get; set; }
    public int Parameter_Index { get; set; }
    public string Value { get; set; }
  }

  public class Object_Properties
  {
    public int Object_ID { get; set; }
    public int Object_Property_ID { get; set; }
    public int Property_Type_ID { get; set; }
    public string Property_Value { get; set; }
  }
}
