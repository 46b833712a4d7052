/*
 * Extends H.NotifyIcon's TaskbarIcon. A custom balloon is shown with one call and closed only
 * while it still holds the given element.
 */
using H.NotifyIcon;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ixtelin.WPF.Library.Controls
{
	/// <summary>
	/// The tray icon, on the H.NotifyIcon.Wpf TaskbarIcon.
	/// </summary>
	public class NotifyIcon : TaskbarIcon
	{
		public void ShowCustomBalloonTip(UIElement element, PopupAnimation animation, int? timeout = null)
		{
			ShowCustomBalloon(element, animation, timeout);
		}

		public void CloseCustomBalloonTip(UIElement element)
		{
			if (CustomBalloon != null && CustomBalloon.Child == element)
			{
				CloseBalloon();
			}
		}
	}
}
