using System.Windows;
using BrinoNex.Common.Mvvm;
using BrinoNex.Views;

namespace BrinoNex.ViewModels
{
	public abstract class ViewModelBase : PropertyChangedBase
	{
		protected ChildWindowView ChildWindowView;

		/// <summary>
		/// Close the view associated with this viewmodel.
		/// </summary>
		/// <returns>
		/// true if succeeded, false if the view didn't exist
		/// </returns>
		public bool Close()
		{
			bool ret = false;
			if (ChildWindowView != null)
			{
				ChildWindowView.Close();
				ChildWindowView = null;
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// Sends this viewmodel to the child window view for display. If the child view doesn't exist, one is created.
		/// </summary>
		/// <param name="viewModel">The viewmodel to send to the view.</param>
		/// <param name="isModal">If set to <c>true</c>, the view is modal.</param>
		/// <param name="location">The startup location for the view (default to center of owner window).</param>
		public void Show(ViewModelBase viewModel, bool isModal = true, WindowStartupLocation location = WindowStartupLocation.CenterOwner)
		{
			// The new window is attached to the passed viewmodel, not to this one, so Close and
			// BringChildToFront only reach it when called on that viewmodel.
			viewModel.ChildWindowView = new ChildWindowView
			{
				WindowStartupLocation = location,
				DataContext = viewModel
			};

			if (isModal)
			{
				viewModel.ChildWindowView.ShowInTaskbar = false;

				Window window = null;
				// The owner is the last active window in the list. If no window is active,
				// MainWindow is used once it is loaded; otherwise the dialog has no owner.
				foreach (Window o in Application.Current.Windows)
				{
					if (o.IsActive)
						window = o;
				}

				if (window == null && Application.Current.MainWindow.IsLoaded)
				{
					window = Application.Current.MainWindow;
				}

				viewModel.ChildWindowView.Owner = window;
				// ShowDialog blocks until the dialog closes.
				viewModel.ChildWindowView.ShowDialog();
			}
			else
			{
				viewModel.ChildWindowView.Show();
			}
		}


		/// <summary>
		/// Brings the child window to the top.
		/// </summary>
		public void BringChildToFront()
		{
			if (ChildWindowView != null)
			{
				// Setting Topmost on and then off lifts the window above the others without
				// keeping it pinned there.
				ChildWindowView.Topmost = true;
				ChildWindowView.Topmost = false;
			}
		}
	}
}
