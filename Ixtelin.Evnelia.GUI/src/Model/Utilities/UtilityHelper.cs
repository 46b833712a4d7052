/*
 * Fetches a string resource through Application.Current.
 */
using System.Windows;

namespace Ixtelin.Evnelia.Model.Utilities
{
	public static class UtilityHelper
	{
		public static string GetStringResources(string key)
		{
			// Gives null when the key is absent or the resource is not a string.
			return Application.Current.TryFindResource(key) as string;
		}
	}
}
