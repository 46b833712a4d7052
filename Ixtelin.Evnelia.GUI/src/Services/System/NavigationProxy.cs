using System.Windows;
using System.Windows.Input;

namespace Ixtelin.Evnelia.Services.System
{
	public static class NavigationProxy
	{
		/// <summary>
		/// Moves the keyboard focus to the target when asked to focus it.
		/// </summary>
		public static void Navigate(IInputElement target, bool focus)
		{
			if (focus)
			{
				Keyboard.Focus(target);
			}
		}
	}
}
