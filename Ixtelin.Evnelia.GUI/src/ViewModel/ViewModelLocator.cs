/*
 * The main window and share-tip view models are single shared instances. DialogWindowVM returns a
 * new dialog on each read.
 */
using Ixtelin.Evnelia.ViewModel.Commons;
using Ixtelin.Evnelia.ViewModel.Community;

namespace Ixtelin.Evnelia.ViewModel
{
	public static class ViewModelLocator
	{
		public static VMMainWindow MainWindowVM { get; } = new VMMainWindow();

		public static VMShareFileBalloonTip ShareFileBalloonTipVM { get; } = new VMShareFileBalloonTip();

		public static VMDialogWindow DialogWindowVM
		{
			get { return new VMDialogWindow(); }
		}
	}
}
