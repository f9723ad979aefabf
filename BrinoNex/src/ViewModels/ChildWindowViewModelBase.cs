/*
 * Base for child-window view models. It holds window chrome state as change-notifying properties:
 * whether dragging is enabled (default on), a control mode (default NoResize) and a dialog result
 * (default false). It derives minimize, maximize and close button visibility from the mode each
 * time those properties are read. Setting ControlMode raises a change notice only for ControlMode
 * itself.
 */
using BrinoNex.Common.Mvvm;
using System.Windows;

namespace BrinoNex.ViewModels
{
    public abstract class ChildWindowViewModelBase : ViewModelBase
    {
        #region Fields
        private bool _windowDrag = true;
        private WindowControlMode _mode = WindowControlMode.NoResize;
        private bool _dialogResult;
        #endregion

        #region Binding Properties

        /// <summary>
        /// Without an override this returns null, because the auto-property has no initializer.
        /// </summary>
        public virtual string Title { get; }

        public bool EnableWindowDrag
        {
            get { return _windowDrag; }
            set
            {
                // Each setter here raises PropertyChanged only when the value actually changes.
                if (_windowDrag != value)
                {
                    _windowDrag = value;
                    RaisePropertyChanged(nameof(EnableWindowDrag));
                }
            }
        }

        public WindowControlMode ControlMode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    RaisePropertyChanged(nameof(ControlMode));
                }
            }
        }

        /// <summary>
        /// CanMinimize or CanResize shows this button, and any other mode hides it.
        /// </summary>
        public Visibility MinimizeVisibility
        {
            get
            {
                if (ControlMode == WindowControlMode.CanMinimize || ControlMode == WindowControlMode.CanResize)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only CanResize shows maximize.
        /// </summary>
        public Visibility MaximizeVisibility
        {
            get
            {
                if (ControlMode == WindowControlMode.CanResize)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only NoButtons hides close, so the default NoResize mode shows close alone.
        /// </summary>
        public Visibility CloseVisibility
        {
            get
            {
                switch (ControlMode)
                {
                    case (WindowControlMode.NoButtons):
                    {
                        return Visibility.Collapsed;
                    }
                    default:
                    {
                        return Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// MessageBoxViewModel sets this to true to mark the affirmative button.
        /// </summary>
        public bool DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if(_dialogResult != value)
                {
                    _dialogResult = value;
                    RaisePropertyChanged(nameof(DialogResult));
                }
            }
        }

        #endregion
    }
}
