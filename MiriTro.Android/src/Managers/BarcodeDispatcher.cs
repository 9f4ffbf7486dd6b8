/*
 * Routes scanned barcodes either into the entry that has focus or to the callback of the form on
 * top of a stack of form/callback pairs. Forms register with Activate and unregister with
 * Deactivate, but only the top pair is ever matched, so pages have to deactivate in the reverse
 * order of activating. A focused entry always wins over a registered callback. Every stack access
 * locks the stack itself, and delivery is posted to the activity's UI thread, where the target
 * form is checked again.
 */
using System;
using System.Collections.Generic;
using Android.App;
using MiriTro.Interfaces;
using MiriTro.UI;
using MiriTro.UI.Objects;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    internal class BarcodeDispatcher
    {
        /// <summary>
        /// Its UI thread runs every delivery.
        /// </summary>
        private readonly Activity _activity;
        /// <summary>
        /// Only the top pair is ever read or popped.
        /// </summary>
        private readonly Stack<CallbackInfo> _callbacks = new Stack<CallbackInfo>();

        public BarcodeDispatcher(Activity activity)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            _activity = activity;
        }
        /// <summary>
        /// A form already on top is not pushed twice, but a form lower down gets a second entry:
        /// activating A, B, then A leaves A, B, A.
        /// </summary>
        public void Activate(IMiriTroPage form, Action<string> callback)
        {
            if (form == null)
            {
                throw new NullReferenceException("Can't start barcode scanner, null form");
            }

            if (callback == null)
            {
                throw new NullReferenceException("Can't start barcode scanner, null callback");
            }

            lock (_callbacks)
            {
                if (!IsActive(form))
                {
                    _callbacks.Push(new CallbackInfo(form, callback));
                }
            };
        }

        /// <summary>
        /// Pops only when the given form is on top; for a null or buried form nothing happens.
        /// </summary>
        public void Deactivate(IMiriTroPage form)
        {
            lock (_callbacks)
            {
                if (IsActive(form))
                {
                    _callbacks?.Pop();
                }
            };
        }

        public void DeactivateAll()
        {
            lock (_callbacks)
            {
                _callbacks.Clear();
            };
        }

        /// <summary>
        /// True only when the form FormManager reports as current is the one on top of the stack.
        /// </summary>
        public bool IsCurrentFormActive()
        {
            return IsActive(FormManager.Instance.CurrentForm);
        }

        public bool IsActive(IMiriTroPage form)
        {
            lock (_callbacks)
            {
                return _callbacks.Count > 0 && _callbacks.Peek().Form == form;
            }
        }

        /// <summary>
        /// A focused entry allows dispatch even when no form is registered.
        /// </summary>
        public bool CanDispatch()
        {
            if (MiriTroEntry.FocusedEntry != null)
            {
                return true;
            }

            if (IsCurrentFormActive())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blank barcodes are dropped; while an entry has focus, the registered callback gets
        /// nothing.
        /// </summary>
        public void DispatchBarcode(string barcode)
        {
            if (!CanDispatch())
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(barcode))
            {
                return;
            }

            if (MiriTroEntry.FocusedEntry != null)
            {
                DispatchBarcodeToFocusedTextBox(barcode);
            }
            else if (IsCurrentFormActive())
            {
                DispatchBarcodeToCallback(barcode);
            }
        }

        private void DispatchBarcodeToFocusedTextBox(string barcode)
        {
            // Captured here, so the entry focused when the barcode arrived gets the text even if
            // focus moves before the posted action runs.
            var focusedEditText = MiriTroEntry.FocusedEntry;
            if (focusedEditText == null)
            {
                return;
            }

            _activity.RunOnUiThread(() =>
            {
                focusedEditText.Text = barcode;
                focusedEditText.SelectAll();
                focusedEditText.RaiseCompleted();
            });
        }

        private void DispatchBarcodeToCallback(string barcode)
        {
            CallbackInfo info;
            // The check and the Peek share one lock, so another thread cannot empty the stack
            // between them; the nested lock taken by IsActive is re-entrant.
            lock (_callbacks)
            {
                if (!IsCurrentFormActive())
                {
                    return;
                }

                info = _callbacks.Peek();
            }

            _activity.RunOnUiThread(() =>
            {
                // The stack top is captured when the barcode arrived and is used only if that form
                // is still on top when the posted action runs on the UI thread.
                if (IsActive(info.Form))
                {
                    info.Callback(barcode);
                }
            });
        }

        private class CallbackInfo
        {
            public CallbackInfo(IMiriTroPage form, Action<string> callback)
            {
                Form = form;
                Callback = callback;
            }

            public IMiriTroPage Form { get; private set; }
            public Action<string> Callback { get; private set; }
        }
    }
}
