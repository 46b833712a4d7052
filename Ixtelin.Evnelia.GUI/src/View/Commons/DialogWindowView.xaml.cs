/*
 * Code-behind for the dialog view: its confirm and cancel buttons close the VMDialogWindow in
 * DataContext with OK or Cancel.
 */
namespace Ixtelin.Evnelia.View.Commons
{
	using Ixtelin.Evnelia.ViewModel.Commons;
	using System.Windows;
	using System.Windows.Controls;

	public partial class DialogWindowView : UserControl
	{
		public DialogWindowView()
		{
			this.InitializeComponent();
		}

		private void ConfirmButton_Click(object sender, RoutedEventArgs e)
		{
			((VMDialogWindow)DataContext).Close(DialogResult.OK);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			((VMDialogWindow)DataContext).Close(DialogResult.Cancel);
		}
	}
}
