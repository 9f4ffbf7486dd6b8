/*
 * Reads a named property from an object found on the sender and stores the value in the event
 * context result.
 */
using MiriTro.Attributes;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
    [Procedure("GetMobileObjectProperty")]
    public class GetMobileObjectPropertyProcedure : Procedure
    {
        /// <inheritdoc />
        public override bool Execute(Interfaces.IMiriTroEntity sender, Utilities.EventContext context, ServerModels.Object_Event_Procedures objectProcedure,
            ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
        {
            var targetObjectName = parameters.GetParam<string>(0);
            var property = parameters.GetParam<string>(1);
            var obj = sender.FindObject(targetObjectName);

            // A name that matches no object throws, and the message names that object.
            if (obj == null)
                throw new System.Exception($"GetMobileObjectProperty - Invalid object '{targetObjectName}'");

            context.Result.Set(obj.GetObjectProperty(property));

            return true;
        }
    }
}
