/*
 * InitRFID handler: turns on RFID scanning for the sender's form and returns at once, so the work
 * is done in the callback. For each tag code not seen before, it writes the EPC and RSSI into the
 * context's Result and raises ValueChanged on the target. The target is the sender's object unless
 * argument 0 names another object. A one-slot semaphore makes the tags run one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Handlers.RFID
{
    [Handler("InitRFID")]
    public class InitRFIDHandler : Handler
    {
        public override ValueTask Execute(IMiriTroEntity sender, EventContext context, object[] resolvedHandlerArguments)
        {
            IRFIDScannerService rfidScannerService = DependencyService.Get<IRFIDScannerService>();

            // Without the service or its RFID source, nothing is activated.
            if (rfidScannerService?.RFIDSource == null)
                return new ValueTask();

            IMiriTroObject miriTroObject = sender.MiriTroObject;

            if (resolvedHandlerArguments.Length > 0 && !string.IsNullOrWhiteSpace(resolvedHandlerArguments[0].ToString()))
                miriTroObject = Helpers.FindObject(sender, resolvedHandlerArguments[0].ToString());

            // Shared by every callback of this activation; 'ab' and 'AB' count as one code.
            HashSet<string> codes = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            SemaphoreSlim updateLock = new SemaphoreSlim(1);

            rfidScannerService.Activate(sender.MiriTroForm, async e =>
            {
                // Check and add under one lock, so two callbacks with the same code can't both
                // pass.
                lock (codes)
                {
                    if (codes.Contains(e.EPC))
                        return;

                    codes.Add(e.EPC);
                }

                await updateLock.WaitAsync();

                await Helpers.InvokeOnMainThread(async () =>
                {
                    IMiriTroForm form = sender.MiriTroForm;

                    await Helpers.InvokeUIAction(form, async () =>
                    {
                        try
                        {
                            context.Result.Set(new JObject
                            {
                                ["EPC"] = e.EPC,
                                ["RSSI"] = e.RSSI
                            });

                            await miriTroObject.MiriTroObjectMembers.InvokeEvent(sender, context, EventTypes.ValueChanged);
                        }
                        finally
                        {
                            // Released here, so an event that throws still lets the next tag in.
                            updateLock.Release();
                        }
                    }, ProgressTypes.Delayed, false, false);
                });
            });

            return new ValueTask();
        }
    }
}
