/*
 * GotItCommand first raises OnClose so the owner can close its window, then invokes the action
 * given to the constructor. A null action throws when the command runs.
 */
using System;
using System.Windows.Input;
using BrinoNex.Common.Mvvm;

namespace BrinoNex.ViewModels
{
    public class GotItViewModel : PropertyChangedBase
    {
        #region Events

        public event Action OnClose;

        #endregion

        #region Properties

        public ICommand GotItCommand { get; }

        #endregion

        #region Constructors

        public GotItViewModel(Action button)
        {
            GotItCommand = new Command(o =>
            {
                OnClose?.Invoke();
                button.Invoke();
            });
        }

        #endregion
    }
}
