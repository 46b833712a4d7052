// Stand-in for the gamepad device and the input proxies that drive the mouse and keyboard from it:
// no gamepad can be had here, so starting them does nothing and the booster is used with mouse and keyboard.
namespace Ixtelin.Evnelia.Services.System
{
	public static class Gamepad
	{
		public static void Initialize()
		{
		}
	}

	public static class MouseProxy
	{
		public static void Initialize()
		{
		}
	}

	public static class KeyboardProxy
	{
		public static void Initialize()
		{
		}
	}
}
