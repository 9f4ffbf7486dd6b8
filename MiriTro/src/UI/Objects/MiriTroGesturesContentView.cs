/*
 * Wraps content in a view that reports single and long presses through a TouchEffect, attached
 * only while at least one press action is set. SetSinglePressed and SetLongPressed store the
 * actions and call UpdateEffect, which creates the effect and its commands, or removes them when
 * both actions are null. The view keeps its own copy of the background color, hands it to the
 * effect as the normal color and reapplies it before each press callback. Dispose releases the
 * actions, commands and effect and then calls the OnDisposed hook.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using MiriTro.Managers;
using MiriTro.XCT.Effects;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public class MiriTroGesturesContentView : ContentView, IDisposable
    {
        #region Fields

        Action<object> _singlePressed;
        Action<object> _longPressed;
        TouchEffect _effect;
        ICommand _singlePressedCommand;
        ICommand _longPressedCommand;
        /// <summary>
        /// Remembered background color, which the touch effect receives as its normal color and
        /// Reset puts back on the view.
        /// </summary>
        Color _backgroundColor;

        #endregion Fields

        #region Properties

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set 
            {
                _backgroundColor = value;
                base.BackgroundColor = value;
                if (_effect != null)
                {
                    TouchEffect.SetNormalBackgroundColor(this, value);
                }
            }
        }

        public bool HasGestures { get { return _singlePressed != null || _longPressed != null; } }
        protected bool IsDisposed { get { return _disposer.IsDisposed; } }

        #endregion Properties

        #region Methods

        public MiriTroGesturesContentView()
        {
            BackgroundColor = Color.Transparent;
            AccessibilityManager.Accessibility(this)?.Exclude();
        }

        void OnLongPressedExecuted()
        {
            // The long press command stays bound after the long action is cleared while a single
            // action remains, so a long press then falls back to the single action.
            if (_longPressed == null)
            {
                OnSinglePressedExecuted();
                return;
            }
            Reset();
            _longPressed?.Invoke(this);
        }

        void OnSinglePressedExecuted()
        {
            Reset();
            _singlePressed?.Invoke(this);
        }

        /// <summary>
        /// Both press handlers call this before invoking their action.
        /// </summary>
        void Reset()
        {
            base.BackgroundColor = _backgroundColor;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Colors set through XAML, styles, bindings or a base-type reference skip the hidden
            // setter, so they are remembered here as well.
            if (propertyName == BackgroundColorProperty.PropertyName && _backgroundColor != base.BackgroundColor)
            {
                // The hidden setter writes the same value to base.BackgroundColor, so the change
                // event it raises fails the inequality check and does not recurse.
                BackgroundColor = base.BackgroundColor;
            }
        }

        void UpdateEffect()
        {
            if (_singlePressed != null || _longPressed != null)
            {
                if (_effect == null)
                {
                    _effect = new TouchEffect();
                }

                if (!Effects.Contains(_effect))
                {
                    Effects.Add(_effect);
                }

                // The single press command is bound even when only a long action is set; a tap
                // then only resets the color, since _singlePressed is null.
                if (_singlePressedCommand == null)
                {
                    _singlePressedCommand = new Command(OnSinglePressedExecuted);
                }

                TouchEffect.SetNormalBackgroundColor(this, _backgroundColor);
                TouchEffect.SetCommand(this, _singlePressedCommand);
                TouchEffect.SetNativeAnimation(this, true);

                if (_longPressed != null)
                {
                    if (_longPressedCommand == null)
                    {
                        _longPressedCommand = new Command(OnLongPressedExecuted);
                    }

                    TouchEffect.SetLongPressCommand(this, _longPressedCommand);
                    // This runs only with a long action set, so the duration is always the
                    // effect's default value.
                    TouchEffect.SetLongPressDuration(this, _longPressed == null ? -1 : (int)TouchEffect.LongPressDurationProperty.DefaultValue);
                }
            }
            else
            {
                RemoveEffect();
            }
        }

        void RemoveEffect()
        {
            Helpers.Release(ref _singlePressed);
            Helpers.Release(ref _longPressed);
            Helpers.Release(ref _singlePressedCommand);
            Helpers.Release(ref _longPressedCommand);

            ClearValue(TouchEffect.CommandProperty);
            ClearValue(TouchEffect.LongPressCommandProperty);
            ClearValue(TouchEffect.NormalBackgroundColorProperty);
            ClearValue(TouchEffect.NativeAnimationProperty);
            ClearValue(TouchEffect.LongPressDurationProperty);
            if (_effect != null)
            {
                Effects.Remove(_effect);
                _effect = null;
            }
        }

        #region IDisposable

        readonly Disposer _disposer = new Disposer();
        
        public void Dispose()
        {
            // Continues only when _disposer.Dispose(this) returns true, so calls the disposer
            // rejects do nothing.
            if (!_disposer.Dispose(this))
            {
                return;
            }

            Helpers.Release(ref _singlePressed);
            Helpers.Release(ref _longPressed);
            Helpers.Release(ref _effect);
            Helpers.Release(ref _singlePressedCommand);
            Helpers.Release(ref _longPressedCommand);

            RemoveEffect();

            OnDisposed();
        }

        #endregion IDisposable

        #region Public Interface

        /// <summary>
        /// Assigning the same delegate again returns early, and passing null for both actions
        /// detaches the effect.
        /// </summary>
        public void SetSinglePressed(Action<object> action)
        {
            if (_singlePressed == action) { return; }
            _singlePressed = action;
            UpdateEffect();
        }

        public void SetLongPressed(Action<object> action)
        {
            if (_longPressed == action) { return; }
            _longPressed = action;
            UpdateEffect();
        }

        #endregion Public Interface

        #region Protected Methods

        /// <summary>
        /// Called last in Dispose, after the effect and actions are released, so derived types can
        /// clean up their own state.
        /// </summary>
        protected virtual void OnDisposed()
        {
        }

        #endregion Protected Methods

        #endregion Methods
    }
}
