/*
 * Supplies a selection flag that raises a change notice only when its value actually changes. The
 * carousel relies on these notices to keep pages and progress markers in step.
 */
using BrinoNex.Common.Mvvm;

namespace BrinoNex.ViewModels
{
    public abstract class SelectableListBoxItemBase : PropertyChangedBase
    {
        #region Fields

        private bool _isSelected;

        #endregion

        #region Properties

        public bool IsSelected { 
            get { return _isSelected;  }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }
        
        #endregion
    }
}
