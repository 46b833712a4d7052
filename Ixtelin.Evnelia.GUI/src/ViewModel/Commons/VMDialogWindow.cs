/*
 * Dialog view model. Show creates a DialogWindowView bound to this object and adds it to the main
 * window's ModalWindowsHost. The view's buttons call Close, which removes the view and raises
 * Closed with the chosen result.
 */
using Ixtelin.Evnelia.View.Commons;
using System;

namespace Ixtelin.Evnelia.ViewModel.Commons
{
	public enum DialogResult
	{
		OK,
		Cancel,
	}

	public class DialogWindowClosedEventArgs : EventArgs
	{
		public DialogWindowClosedEventArgs(DialogResult result)
		{
			Result = result;
		}

		public DialogResult Result { get; private set; }
	}

	/// <summary>
	/// A dialog shown over the main window, in its ModalWindowsHost.
	/// </summary>
	public class VMDialogWindow
	{
		private DialogWindowView _view;

		public event EventHandler<DialogWindowClosedEventArgs> Closed;

		public string Caption { get; set; }

		public string Content { get; set; }

		public string CancelButtonContent { get; set; }

		public string ConfirmButtonContent { get; set; }

		public bool ShowCancelButton { get; set; }

		public void Show()
		{
			// A second Show while the dialog is open adds nothing; after Close, Show builds a new
			// view.
			if (_view == null)
			{
				_view = new DialogWindowView() { DataContext = this };
				ViewModelLocator.MainWindowVM.ModalWindowsHost.Children.Add(_view);
			}
		}

		public void Close(DialogResult result)
		{
			ViewModelLocator.MainWindowVM.ModalWindowsHost.Children.Remove(_view);
			_view = null;
			Closed?.Invoke(this, new DialogWindowClosedEventArgs(result));
		}
	}
}
