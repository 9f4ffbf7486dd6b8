/*
 * Wraps the Alien barcode reader so that hardware scans reach whichever page the barcode
 * dispatcher has active. Init must run first: it creates the dispatcher and the reader once for
 * this instance. BeginRead starts the reader with this object as its callback, so each scanned
 * barcode arrives in OnBarcodeRead and is handed to the dispatcher, and EndRead stops it. Activate
 * and Deactivate pass page registration straight to the dispatcher.
 */
using System;

using Android.App;
using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Views;

using Java.Lang;


using Com.Alien.Barcode;
using MiriTro.Interfaces;
using MiriTro.Managers;
using BarcodeReader = Com.Alien.Barcode.BarcodeReader;

namespace MiriTro.Alien
{
    class AlienBarcodeScannerService : Java.Lang.Object, IBarcodeCallback, IBarcodeScannerService
    {
        private Activity               _activity;
        private BarcodeReader          _reader         = null;
        private BarcodeDispatcher      _barcodeDispatcher = null;

        public void Init(Activity activity)
        {
            // A second Init is ignored, so the first activity's reader and dispatcher stay in use.
            if (_activity != null)
                return;
            _activity   = activity ?? throw new System.ArgumentNullException(nameof(activity));
            _barcodeDispatcher = new BarcodeDispatcher(activity);

            _reader = new BarcodeReader(activity);
        }

        public void BeginRead()
        {
            if (_reader.IsRunning)
                return;
            // The reader is not started when the dispatcher reports it cannot dispatch.
            if (!_barcodeDispatcher.CanDispatch()) 
                return;
            _reader.Start(this);
        }

        public void EndRead()
        {
            if (!_reader.IsRunning)
                return;
            _reader.Stop();
        }

        /// <summary>
        /// The reader calls this for each scan after Start(this).
        /// </summary>
        void IBarcodeCallback.OnBarcodeRead(string barcode)
        {
            _barcodeDispatcher.DispatchBarcode(barcode);
        }

        public void Activate(IMiriTroPage form, Action<string> callback) => _barcodeDispatcher.Activate(form, callback);
        public void Deactivate(IMiriTroPage form) => _barcodeDispatcher.Deactivate(form);
    }

}
