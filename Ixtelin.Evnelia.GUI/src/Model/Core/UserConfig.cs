/*
 * Reads the user's settings from XML. Missing files fall back to defaults.
 */
using Ixtelin.WPF.Library.Helper;
using System;
using System.IO;

namespace Ixtelin.Evnelia.Model.Core
{
	public enum LanguageType
	{
		English,
	}

	/// <summary>
	/// The user's settings, read from UserConfig.xml in the application data folder.
	/// </summary>
	public class UserConfig
	{
		/// <summary>
		/// Built from the roaming application data folder when the type is first used.
		/// </summary>
		private static readonly string ConfigFile = string.Format(@"{0}\Ixtelin\Evnelia\UserConfig.xml", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

		public bool FullScreenMode { get; set; }

		public bool GameDesktopEnable { get; set; }

		public LanguageType Language { get; set; }

		public static UserConfig Load()
		{
			// Without the file, every flag is false and Language is English, the enum's only and
			// zero value.
			return File.Exists(ConfigFile) ? XmlHelper.DeserializeFromFile<UserConfig>(ConfigFile) : new UserConfig();
		}
	}
}
