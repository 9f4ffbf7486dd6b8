/*
 * Delivers RFID tag reads, each an EPC string and a signal strength, to the callback of the form
 * on top of a stack of form/callback pairs. Activate pushes unless the form is already on top, and
 * Deactivate pops only when the given form is on top. A read is used only while FormManager's
 * current form is that top form, and tags whose EPC fails IsValidEPC are dropped. Delivery is
 * queued onto the main thread, where each tag is checked again against the stack top before its
 * callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MiriTro.Interfaces;
using MiriTro.Utilities;
using Xamarin.Forms.Internals;

namespace MiriTro.Managers
{
    internal class RFIDDispatcher
    {
        /// <summary>
        /// Only the top pair is read or popped; access goes through a lock on this stack.
        /// </summary>
        private readonly Stack<CallbackInfo> _callbacks = new Stack<CallbackInfo>();

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Deactivate(IMiriTroPage form)
        {
            lock (_callbacks)
            {
                if (IsActive(form))
                {
                    _callbacks?.Pop();
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeactivateAll()
        {
            lock (_callbacks)
            {
                _callbacks.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Activate(IMiriTroPage form, Action<RFIDEventArgs> callback)
        {
            // A null form or callback throws before anything is pushed; a form already on top is
            // not pushed twice.
            lock (_callbacks)
            {
                if (form == null)
                {
                    throw new NullReferenceException("Can't init RFID, null form");
                }

                if (callback == null)
                {
                    throw new NullReferenceException("Can't init RFID, null callback");
                }

                if (!IsActive(form))
                {
                    _callbacks.Push(new CallbackInfo(form, callback));
                }
            }
        }

        public bool IsActive(IMiriTroPage form)
        {
            lock (_callbacks)
            {
                return _callbacks.Count > 0 && _callbacks.Peek().Form == form;
            }
        }

        public bool IsCurrentFormActive()
        {
            return IsActive(FormManager.Instance.CurrentForm);
        }

        /// <summary>
        /// An exception while finding the current form is logged and counts as false, so reads
        /// arriving then are ignored.
        /// </summary>
        public bool CanDispatch()
        {
            try
            {
                if (IsCurrentFormActive())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, nameof(CanDispatch));
            }

            return false;
        }

        /// <summary>
        /// The target is chosen once for the whole batch, and the filtered tags are copied to an
        /// array before posting, so one posted action delivers them in order: three tags with one
        /// invalid EPC give two callbacks.
        /// </summary>
        public void DispatchRFID(IEnumerable<(string epc, double rssi)> tags)
        {
            try
            {
                var info = TopCallback();
                if (info == null)
                {
                    return;
                }

                var validTags = tags.Where(t => IsValidEPC(t.epc)).ToArray();
                if (!validTags.Any())
                {
                    return;
                }

                Helpers.SafeBeginInvokeOnMainThread(() =>
                {
                    validTags.ForEach(i =>
                    {
                        DispatchRFIDInternal(info, i.epc, i.rssi);
                    });
                }, "");
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, nameof(DispatchRFID));
            }
        }

        /// <summary>
        /// Single-tag path: the same target choice and EPC check, with one posted action per tag.
        /// </summary>
        public void DispatchRFID(string epc, double rssi)
        {
            var info = TopCallback();
            if (info == null)
            {
                return;
            }

            if (!IsValidEPC(epc))
            {
                return;
            }

            Helpers.SafeBeginInvokeOnMainThread(() =>
            {
                DispatchRFIDInternal(info, epc, rssi);
            }, "");
        }

        /// <summary>
        /// The top entry while the current form is on top, else null; taken when the tags arrive.
        /// </summary>
        private CallbackInfo TopCallback()
        {
            // CanDispatch runs inside the lock so the Peek cannot meet a stack emptied between
            // check and read.
            lock (_callbacks)
            {
                return CanDispatch() ? _callbacks.Peek() : null;
            }
        }

        private void DispatchRFIDInternal(CallbackInfo info, string epc, double rssi)
        {
            // A tag goes to the form that was on top when it arrived, and only while that form is
            // still on top when the posted action runs.
            if (IsActive(info.Form))
            {
                info.Callback(new RFIDEventArgs(epc, rssi));
            }
        }

        private bool IsValidEPC(string epc)
        {
            return epc.IsNOTNullOrWhiteSpace();
        }

        private class CallbackInfo
        {
            public CallbackInfo(IMiriTroPage form, Action<RFIDEventArgs> callback)
            {
                Form = form;
                Callback = callback;
            }

            public IMiriTroPage Form { get; private set; }

            public Action<RFIDEventArgs> Callback { get; private set; }
        }
    }
}
