using Microsoft.Win32;

namespace Ixtelin.Evnelia.Model.System
{
	public static class SystemInfo
	{
		/// <summary>
		/// True on the Edge tablet, told by the product name its BIOS reports.
		/// </summary>
		public static readonly bool IsEdge = ((Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", null) as string) ?? string.Empty).Contains("Edge");
	}
}
