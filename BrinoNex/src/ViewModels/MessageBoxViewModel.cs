/*
 * Backs a two-button message box. The title, message and button texts are fixed at construction.
 * Each button is hidden when its text is null or blank. Each button command either sets
 * DialogResult to true or leaves it unchanged, then closes the window.
 */
using System.Windows.Input;
using BrinoNex.Common.Mvvm;

namespace BrinoNex.ViewModels
{
    public class MessageBoxViewModel : ChildWindowViewModelBase
    {
        #region Properties

        public override string Title { get; }
        public string Message { get; }

        public string LeftButtonText { get; }
        public string RightButtonText { get; }

        public ICommand LeftButtonCommand { get; }
        public ICommand RightButtonCommand { get; }

        #endregion

        #region Binding Properties

        /// <summary>
        /// Passing "" or whitespace for a button's text hides that button.
        /// </summary>
        public bool LeftButtonVisible => !string.IsNullOrWhiteSpace(LeftButtonText);
        public bool RightButtonVisible => !string.IsNullOrWhiteSpace(RightButtonText);

        #endregion

        #region Constructors

        public MessageBoxViewModel(string title, string message,
            string leftButtonText = "OK", string rightButtonText = "Cancel", bool leftButtonCancel = false)
        {
            Title = title;
            Message = message;
            LeftButtonText = leftButtonText;
            RightButtonText = rightButtonText;
            // By default the left button sets DialogResult to true and the right leaves it false.
            // With leftButtonCancel true the roles swap, and the right button sets it to true.
            LeftButtonCommand = new Command(ex =>
            {
                if (!leftButtonCancel)
                {
                    DialogResult = true;
                }
                Close();
            });
            RightButtonCommand = new Command(ex =>
            {
                if (leftButtonCancel)
                {
                    DialogResult = true;
                }
                Close();
            });
        }

        #endregion
    }
}
