/*
 * ProcessNotificationAction handler: forwards the sender's form and its first argument, as text,
 * to the push-notification manager.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.Handlers
{
    [Handler("ProcessNotificationAction")]
    public class NotificationHandler : Handler
    {
        public override async ValueTask Execute(IMiriTroEntity sender, EventContext context, object[] resolvedHandlerArguments)
        {
            // Throws if no argument is given or if argument 0 is null.
            await PushNotificationManager.Instance.ProcessAction(sender.MiriTroForm, resolvedHandlerArguments[0].ToString());
        }
    }
}
