/*
 * Handles the Assert procedure. It evaluates the condition in parameters 1 to 3 with the shared
 * comparison logic, throws when the condition is false, and otherwise succeeds.
 */
using System;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using System.Threading;

namespace MiriTro.Procedures
{
  [Procedure("Assert")]
  public class AssertProcedure : ConditionProcedure
  {
    public override bool Execute(Interfaces.IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
    {
      // Evaluate
      if (!Evaluate(context, objectProcedure, parameters))
      {
        // The operands are reread as text only to build the message. For example, 5, > and 10 give
        // "Failed: 5 > 10".
        string lhs = parameters.GetParam<string>(1, true);
        string op = parameters.GetParam<string>(2, true);
        string rhs = parameters.GetParam<string>(3, true);

        // Failed
        throw new Exception("Failed: " + lhs + " " + op + " " + rhs);
      }

      // Return
      return true;
    }
  }
}
