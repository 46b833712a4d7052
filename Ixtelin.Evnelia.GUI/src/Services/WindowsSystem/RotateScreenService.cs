/*
 * Turns the display through the Win32 display-settings calls and switches auto-rotation through a
 * registry value. RotateScreen reads the current mode into a DEVMODE. When the orientation
 * differs, it swaps width and height for a quarter turn and writes the mode back.
 * GetAutoRotationState and SetAutoRotation share the Enable value under the AutoRotation key. The
 * preference methods tell Windows which orientation this process prefers.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Ixtelin.Evnelia.Services.WindowsSystem
{
	/// <summary>
	/// The values match DEVMODE's dmDisplayOrientation codes, so RotateScreen casts between them
	/// directly.
	/// </summary>
	public enum ScreenOrientation
	{
		Angle0 = 0,
		Angle90 = 1,
		Angle180 = 2,
		Angle270 = 3,
	}

	/// <summary>
	/// Turns the primary display and switches the Windows auto-rotation (rotation lock) on and off.
	/// </summary>
	public static class RotateScreenService
	{
		private const string AutoRotationKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\AutoRotation";
		private const int EnumCurrentSettings = -1;
		private const int OrientationPreferenceNone = 0;
		private const int OrientationPreferenceLandscape = 1;

		/// <summary>
		/// The fields follow the native wide-character DEVMODE in order and size, because
		/// EnumDisplaySettings fills this struct in place. dmPositionX through dmDisplayFixedOutput
		/// are the display side of the native union.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DEVMODE
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmDeviceName;
			public short dmSpecVersion;
			public short dmDriverVersion;
			public short dmSize;
			public short dmDriverExtra;
			public int dmFields;
			public int dmPositionX;
			public int dmPositionY;
			public int dmDisplayOrientation;
			public int dmDisplayFixedOutput;
			public short dmColor;
			public short dmDuplex;
			public short dmYResolution;
			public short dmTTOption;
			public short dmCollate;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmFormName;
			public short dmLogPixels;
			public int dmBitsPerPel;
			public int dmPelsWidth;
			public int dmPelsHeight;
			public int dmDisplayFlags;
			public int dmDisplayFrequency;
			public int dmICMMethod;
			public int dmICMIntent;
			public int dmMediaType;
			public int dmDitherType;
			public int dmReserved1;
			public int dmReserved2;
			public int dmPanningWidth;
			public int dmPanningHeight;
		}

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

		[DllImport("user32.dll")]
		private static extern bool SetDisplayAutoRotationPreferences(int orientation);

		public static void RotateScreen(ScreenOrientation orientation)
		{
			DEVMODE mode = new DEVMODE();
			// The API reads dmSize to learn the structure's size, so it has to be set before the
			// call.
			mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
			if (!EnumDisplaySettings(null, EnumCurrentSettings, ref mode) || mode.dmDisplayOrientation == (int)orientation)
			{
				return;
			}
			// An odd sum means a quarter turn. Angle0 to Angle90 gives 1, so 1920x1080 becomes
			// 1080x1920. Angle90 to Angle270 gives 4, so nothing is swapped.
			if ((mode.dmDisplayOrientation + (int)orientation) % 2 == 1)
			{
				int width = mode.dmPelsWidth;
				mode.dmPelsWidth = mode.dmPelsHeight;
				mode.dmPelsHeight = width;
			}
			mode.dmDisplayOrientation = (int)orientation;
			// Flags 0 changes the mode dynamically for the current session without storing it.
			ChangeDisplaySettings(ref mode, 0);
		}

		/// <summary>
		/// True while Windows turns the screen with the device (rotation not locked).
		/// </summary>
		public static bool GetAutoRotationState()
		{
			// A missing key yields null and a missing value yields the default 1, so both read as
			// on.
			return (Registry.GetValue(AutoRotationKey, "Enable", 1) as int?) != 0;
		}

		/// <summary>
		/// Switches auto-rotation: locks it when on, unlocks it when locked.
		/// </summary>
		public static void SetAutoRotation()
		{
			// Writes the opposite of the current state: on becomes 0 (locked) and locked becomes
			// 1.
			Registry.SetValue(AutoRotationKey, "Enable", GetAutoRotationState() ? 0 : 1, RegistryValueKind.DWord);
		}

		public static void SetAutoRotationPreferences()
		{
			SetDisplayAutoRotationPreferences(OrientationPreferenceLandscape);
		}

		public static void ClearAutoRotationPreferences()
		{
			SetDisplayAutoRotationPreferences(OrientationPreferenceNone);
		}
	}
}
