/*
 * Declares the window commands the GUI routes: close, close with a tip, minimize, maximize and
 * restore.
 */
namespace Ixtelin.Evnelia.GUI
{
	using System.Windows.Input;

	public static class AppCommands
	{
		/// <summary>
		/// A RoutedCommand does no work itself. A CommandBinding on the element tree must handle
		/// it.
		/// </summary>
		public static readonly RoutedCommand Close = new RoutedCommand("Close", typeof(AppCommands));
		public static readonly RoutedCommand CloseWithTip = new RoutedCommand("CloseWithTip", typeof(AppCommands));
		public static readonly RoutedCommand Minimize = new RoutedCommand("Minimize", typeof(AppCommands));
		public static readonly RoutedCommand Maximized = new RoutedCommand("Maximized", typeof(AppCommands));
		public static readonly RoutedCommand Normal = new RoutedCommand("Normal", typeof(AppCommands));
	}
}
