/*
 * Drives a multi-page onboarding carousel. A list of progress markers, one per content page, holds
 * the current position. Selecting a marker selects the content page at the same index. Back and
 * Next move the selection one step, and Next on the last page closes the window. Position exists
 * only as IsSelected flags, so the current index is found by searching the list each time it is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using BrinoNex.Common.Mvvm;

namespace BrinoNex.ViewModels
{
    public class CarouselViewModel : ChildWindowViewModelBase
    {
        #region Properties

        /// <summary>
        /// Returns -1 when no marker is selected. The setter deselects the old marker before
        /// selecting the new one. During the deselect the change handler sees index -1 and skips
        /// SetContent; the select then fires SetContent with the new index. If nothing is selected
        /// when the setter runs, pre is -1 and the indexer throws.
        /// </summary>
        private int SelectedItemIndex {
            get { return ProgressItems.IndexOf(ProgressItems.FirstOrDefault(pi => pi.IsSelected)); }
            set
            {
                int pre = SelectedItemIndex;
                ProgressItems[pre].IsSelected = false;
                ProgressItems[value].IsSelected = true;
            }
        }
        public ICommand BackCommand { get; }
        public ICommand NextCommand { get;  }

        #endregion

        #region Binding Properties

        public override string Title => "EvdaBex Onboarding";
        /// <summary>
        /// With 11 pages, index 10 is the last one, so the button text changes from "Next &gt;" to
        /// the finishing text there.
        /// </summary>
        public string NextButtonText => SelectedItemIndex >= (ProgressItems.Count - 1) ? "Let’s do this! >" : "Next >";

        public List<CarouselProgressItemViewModel> ProgressItems { get;  }
        public List<SelectableListBoxItemBase> ContentItems { get; }

        #endregion

        #region Constructors

        public CarouselViewModel()
        {
            // Back cannot execute at index 0, which keeps Back from setting the index to -1. Next
            // has no CanExecute and checks its own bounds.
            BackCommand = new Command(ex =>
            {
                Back();
            }, ce => SelectedItemIndex > 0);
            NextCommand = new Command(ex =>
            {
                Next();
            });

            // Page 1 starts selected because SetContent needs an existing selection to clear;
            // otherwise its lookup would return -1 and throw.
            ContentItems = new List<SelectableListBoxItemBase>()
            {
                new CarouselContentItem1ViewModel() { IsSelected = true},
                new CarouselContentItem2ViewModel(),
                new CarouselContentItem3ViewModel(),
                new CarouselContentItem4ViewModel(),
                new CarouselContentItem5ViewModel(),
                new CarouselContentItem6ViewModel(),
                new CarouselContentItem7ViewModel(),
                new CarouselContentItem8ViewModel(),
                new CarouselContentItem9ViewModel(),
                new CarouselContentItem10ViewModel(),
                new CarouselContentItem11ViewModel()
            };

            ProgressItems = new List<CarouselProgressItemViewModel>();
            // One marker per content item keeps the two lists index-aligned, which SetContent
            // relies on.
            for (int i = 0; i < ContentItems.Count; i++)
            {
                CarouselProgressItemViewModel progressItem = new CarouselProgressItemViewModel();
                ProgressItems.Add(progressItem);
                progressItem.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(CarouselProgressItemViewModel.IsSelected))
                    {
                        RaisePropertyChanged(nameof(NextButtonText));
                        if (SelectedItemIndex >= 0)
                        {
                            SetContent(SelectedItemIndex);
                        }
                    }
                };
            }
            // This fires the handler just attached, which runs SetContent(0) and raises
            // NextButtonText for the first page.
            ProgressItems[0].IsSelected = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses the same deselect-then-select pattern on the content list. At least one content
        /// item must already be selected, and index must be within ContentItems.
        /// </summary>
        private void SetContent(int index)
        {
            int pre = ContentItems.IndexOf(ContentItems.FirstOrDefault(ci => ci.IsSelected));
            ContentItems[pre].IsSelected = false;
            ContentItems[index].IsSelected = true;
        }
        private void Back()
        {
            SelectedItemIndex--;
        }
        /// <summary>
        /// With 11 markers, index 9 moves to 10, and at index 10 the window closes instead.
        /// </summary>
        private void Next()
        {
            if (SelectedItemIndex < ProgressItems.Count - 1)
            {
                SelectedItemIndex++;
            }
            else
            {
                //finish it
                Close();
            }

        }

        #endregion
    }
}
