/*
 * Provides the comparison used by condition procedures such as Assert, reading the left operand,
 * operator and right operand from parameters 1 to 3. Both operands are turned into trimmed text,
 * and the first reading that fits both sides decides the order: integer, then decimal, then date
 * and time, then case-insensitive text. Every comparer returns a reversed sign, positive when the
 * left side is smaller, zero when the sides are equal, and negative when it is larger.
 * EvaluateCompare maps the operator onto that sign.
 */
using MiriTro.Utilities;
using System;

namespace MiriTro.Procedures
{
  public abstract class ConditionProcedure : Procedure
  {
    protected bool Evaluate(EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters)
    {
      // Validate
      if (parameters.GetParameterIndices().Length < 3)
        throw new Exception("Invalid number of parameter for '" + objectProcedure.Procedure_Name + "'");

      // Get the parameters
      object lhs = parameters.GetParam<object>(1, true);
      string op = parameters.GetParam<string>(2, true);
      object rhs = parameters.GetParam<object>(3, true);

      // Evaluate
      return ConditionProcedure.Evaluate(lhs, op, rhs);
    }

    public static bool Evaluate(object lhs, string op, object rhs)
    {
      return EvaluateCompare(op, Compare(lhs, rhs));
    }

    private static int Compare(object lhs2, object rhs2)
    {
      // Null operands become empty strings before any parsing.
      string lhs = Helpers.ChangeType<string>(lhs2)?.Trim() ?? string.Empty;
      string rhs = Helpers.ChangeType<string>(rhs2)?.Trim() ?? string.Empty;

      int compareResult = 0;
      if (TryCompareInt(lhs, rhs, out compareResult))
        return compareResult;
      if (TryCompareDecimal(lhs, rhs, out compareResult))
        return compareResult;
      if (TryCompareDateTime(lhs, rhs, out compareResult))
        return compareResult;

      // Text falls back to a case-insensitive compare with its sign flipped. So "abc" against
      // "ABD" gives a positive result, and "<" is true.
      return string.Compare(lhs, rhs, true) * -1;
    }

    private static bool TryCompareInt(string lhs, string rhs, out int compareResult)
    {
      // True and false, also written as t or f in any case, are read as 1 and 0 here and in the
      // decimal step. So "TRUE" equals "1" under "=".
      lhs = lhs?.Trim()?.ToLower() switch
      {
        "t" or "true" => "1",
        "f" or "false" => "0",
        _ => lhs,
      };
      rhs = rhs?.Trim()?.ToLower() switch
      {
        "t" or "true" => "1",
        "f" or "false" => "0",
        _ => rhs,
      };

      int valLhs, valRhs;
      bool parseSuccessLhs = Int32.TryParse(lhs, out valLhs);
      bool parseSuccessRhs = Int32.TryParse(rhs, out valRhs);
      if (parseSuccessLhs && parseSuccessRhs)
      {
        // Right minus left keeps the reversed sign. A left of 5 and a right of 10 give 5, so "<"
        // holds.
        compareResult = valRhs - valLhs;
        return true;
      }

      if (Helpers.TryChangeType(lhs, out valLhs) && Helpers.TryChangeType(rhs, out valRhs))
      {
        compareResult = valRhs - valLhs;
        return true;
      }

      compareResult = 0;
      return false;
    }

    private static bool TryCompareDecimal(string lhs, string rhs, out int compareResult)
    {
      lhs = lhs?.Trim()?.ToLower() switch
      {
        "t" or "true" => "1",
        "f" or "false" => "0",
        _ => lhs,
      };
      rhs = rhs?.Trim()?.ToLower() switch
      {
        "t" or "true" => "1",
        "f" or "false" => "0",
        _ => rhs,
      };

      decimal valLhs, valRhs;
      bool parseSuccessLhs = Decimal.TryParse(lhs, out valLhs);
      bool parseSuccessRhs = Decimal.TryParse(rhs, out valRhs);
      if (parseSuccessLhs && parseSuccessRhs)
      {
        // Decimal.Compare is negated to keep the same reversed sign. For example, 2.5 against 2.50
        // gives 0.
        compareResult = Decimal.Compare(valLhs, valRhs) * -1;
        return true;
      }

      if (Helpers.TryChangeType(lhs, out valLhs) && Helpers.TryChangeType(rhs, out valRhs))
      {
        compareResult = Decimal.Compare(valLhs, valRhs) * -1;
        return true;
      }

      compareResult = 0;
      return false;
    }

    private static bool TryCompareDateTime(string lhs, string rhs, out int compareResult)
    {
      bool parseSuccessLhs = DateTime.TryParse(lhs, out DateTime dateTimeLhs);
      bool parseSuccessRhs = DateTime.TryParse(rhs, out DateTime dateTimeRhs);
      if (!parseSuccessLhs || !parseSuccessRhs)
      {
        compareResult = 0;
        return false;
      }

      compareResult = DateTime.Compare(dateTimeLhs, dateTimeRhs) * -1;
      return true;
    }

    private static bool EvaluateCompare(string op, int compareResult)
    {
      // Because the sign is reversed, ">" needs a negative result and "<" a positive one. Any
      // other operator, including null, throws NotSupportedException.
      return op?.Trim() switch
      {
        "=" => compareResult == 0,
        "<>" => compareResult != 0,
        ">" => compareResult < 0,
        ">=" => compareResult <= 0,
        "<" => compareResult > 0,
        "<=" => compareResult >= 0,
        _ => throw new NotSupportedException("Condition operator '" + op + "' not supported"),
      };
    }
  }
}
