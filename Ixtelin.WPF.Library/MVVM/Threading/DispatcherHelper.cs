using System;
using System.Windows;
using System.Windows.Threading;

namespace Ixtelin.WPF.Library.MVVM.Threading
{
	/// <summary>
	/// Runs actions on the application's UI thread: at once when called there, else through its dispatcher.
	/// </summary>
	public static class DispatcherHelper
	{
		private static Dispatcher UIDispatcher
		{
			get { return Application.Current.Dispatcher; }
		}

		public static void Invoke(Action action)
		{
			// Dispatcher.Invoke runs the action at once when called on the UI thread.
			UIDispatcher.Invoke(action);
		}

		public static void CheckBeginInvokeOnUI(Action action)
		{
			if (UIDispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				UIDispatcher.BeginInvoke(action);
			}
		}
	}
}
