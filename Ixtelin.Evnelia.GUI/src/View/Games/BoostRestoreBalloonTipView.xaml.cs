/*
 * Code-behind for the boost-restore tip that only loads its XAML.
 */
namespace Ixtelin.Evnelia.View.Games
{
	using System.Windows.Controls;

	public partial class BoostRestoreBalloonTipView : UserControl
	{
		public BoostRestoreBalloonTipView()
		{
			this.InitializeComponent();
		}
	}
}
