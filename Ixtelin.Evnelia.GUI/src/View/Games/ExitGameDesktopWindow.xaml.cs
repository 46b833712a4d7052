/*
 * A window whose restore button calls Restore on the GameBoostService shared through
 * ServiceLocator.
 */
namespace Ixtelin.Evnelia.View.Games
{
	using Ixtelin.Evnelia.Services;
	using System.Windows;

	public partial class ExitGameDesktopWindow : Window
	{
		public ExitGameDesktopWindow()
		{
			this.InitializeComponent();
		}

		private void RestoreButton_Click(object sender, RoutedEventArgs e)
		{
			ServiceLocator.GameBoostService.Restore();
		}
	}
}
