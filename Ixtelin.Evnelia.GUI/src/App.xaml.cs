/*
 * Starts the app by showing MainWindow, and keeps it alive after unhandled UI-thread exceptions.
 */
namespace Ixtelin.Evnelia.GUI
{
	using System.Windows;
	using System.Windows.Threading;

	public partial class App : Application
	{
		public static bool UserExit { get; private set; }

		public static void ShutdownApp()
		{
			// Set before Shutdown, so it reads true from then on.
			UserExit = true;
			Current.Shutdown();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			new MainWindow().Show();
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking the exception handled stops WPF from ending the process before the modal
			// window appears.
			e.Handled = true;
			new ExceptionHandleWindow().ShowDialog();
		}
	}
}
