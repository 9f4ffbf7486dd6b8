/*
 * Runs a server-side procedure registered under several procedure names. Each parameter is
 * encrypted, the list is sent to the web form services with the step's ID, and the reply is stored
 * in the context result. The procedure name selects two special cases. GetSettingValue builds an
 * event name from its parameters. The data-table variant decrypts, decompresses and parses the
 * reply as a JSON array.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Managers.Web;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    [Procedure("ExecuteStoredProcedure")]
    [Procedure("GetSettingValue")]
    [Procedure("ExecuteSQLStatement")]
    [Procedure("ExecuteSQLStatementReturnResultObject")]
    [Procedure("ExecuteSQLStatementReturnDataTable")]
    public class ExecuteRemoteProcedure : AsyncProcedure
    {
        public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context,
            ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters,
            CancellationToken cancellationToken = default)
        {
            string eventName = null;

            // For example, parameters "A" and "B" give the event name "GetSettingValue_A_B". All
            // other procedure names send a null event name.
            if (objectProcedure.Procedure_Name == "GetSettingValue")
            {
                eventName = "GetSettingValue";

                foreach (int index in parameters.GetParameterIndices())
                {
                    eventName += $"_{parameters.GetParam<string>(index)}";
                }
            }

            var procParameters = new List<string>();

            foreach (int index in parameters.GetParameterIndices())
            {
                // Parameters are encrypted one by one in ascending index order, so the server
                // receives them in that order.
                procParameters.Add(parameters.GetParam<string>(index).Encrypt());
            }

            string returnValue = await WebFormServicesManager.Instance.InvokeObjectProcedure(objectProcedure.Object_Event_Procedure_ID, procParameters.ToArray(), eventName, cancellationToken);
            object resultObject = null;

            if (objectProcedure.Procedure_Name == "ExecuteSQLStatementReturnDataTable")
            {
                // An empty or whitespace reply leaves resultObject null, so the context result is
                // set to null.
                if (!string.IsNullOrWhiteSpace(returnValue))
                    resultObject = returnValue.Decrypt().Decompress().ParseJSON<JArray>();
            }
            else
            {
                // Other names store the raw reply string. Subclasses such as GenerateReport and
                // DownloadEDocument read it from context.Result after calling this method.
                resultObject = returnValue;
            }

            context.Result.Set(resultObject);

            return true;
        }
    }
}
