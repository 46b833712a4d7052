/*
 * Code-behind for the share-file tip: its close button calls Close on the VMShareFileBalloonTip in
 * DataContext.
 */
namespace Ixtelin.Evnelia.View.Community
{
	using Ixtelin.Evnelia.ViewModel.Community;
	using System.Windows;
	using System.Windows.Controls;

	public partial class ShareFileBalloonTipView : UserControl
	{
		public ShareFileBalloonTipView()
		{
			this.InitializeComponent();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			((VMShareFileBalloonTip)DataContext).Close();
		}
	}
}
