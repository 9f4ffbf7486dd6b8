/*
 * Tracks whether one object has a pending save and refuses the mark for objects that cannot be
 * saved. CanBeSaved is checked both when marking and when reading. A mark set earlier therefore
 * reads as false once the object turns read-only, gets DoNotSave, or the status is disposed.
 * Disposal drops the object reference, after which every check fails.
 */
using System;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro
{
    public class MiriTroObjectSaveStatus : IMiriTroObjectSaveStatus, IDisposable
    {
        private IMiriTroObject _miriTroObject;
        private bool          _shouldSave;

        private readonly Disposer _disposer = new Disposer();

        public MiriTroObjectSaveStatus(IMiriTroObject miriTroObject)
        {
            _miriTroObject = miriTroObject;
        }

        /// <summary>
        /// Rejects a missing object or members, DoNotSave, any type listed below, and read-only
        /// permission. A DatePicker counts only when it has a non-blank DisplayFieldName.
        /// </summary>
        private bool CanBeSaved()
        {
            if (_miriTroObject == null)
                return false;

            if (_miriTroObject.MiriTroObjectMembers == null)
                return false;

            if (_miriTroObject.MiriTroObjectMembers.DoNotSave)
                return false;

            switch ((ObjectTypes)_miriTroObject.MiriTroObjectMembers.ObjectTypeId)
            {
                case ObjectTypes.TextBoxUnbounded:
                case ObjectTypes.TextBoxBoundReadOnly:
                case ObjectTypes.ComboBox:
                case ObjectTypes.TimePicker:
                case ObjectTypes.NumericEditTextBoxUnbounded:
                    return false;

                case ObjectTypes.DatePicker:
                    if (string.IsNullOrWhiteSpace(_miriTroObject.MiriTroObjectMembers.DisplayFieldName))
                        return false;
                    break;
            }

            if (_miriTroObject.IsPermissionReadOnly())
                return false;

            return true;
        }

        public virtual bool IsMarkToSave()
        {
            if (!CanBeSaved())
                return false;

            return _shouldSave;
        }

        public void MarkToSave()
        {
            if (CanBeSaved())
            {
                _shouldSave = true;
            }
            else
            {
                // Clearing here means that trying to mark a non-saveable object also drops any
                // earlier mark.
                ClearMarkToSave();
            }
        }

        public virtual void ClearMarkToSave()
        {
            _shouldSave = false;
        }

        public void Dispose()
        {
            if (!_disposer.Dispose(this))
                return;

            OnDisposed();
            // With the reference gone, CanBeSaved returns false, so IsMarkToSave reports false
            // from now on.
            _miriTroObject = null;
        }

        protected virtual void OnDisposed()
        {
        }
    }
}
