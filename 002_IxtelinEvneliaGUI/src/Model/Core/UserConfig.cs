using System;
using System.IO;
using System.Xml.Serialization;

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
		private static readonly string ConfigFile = string.Format(@"{0}\Ixtelin\Evnelia\UserConfig.xml", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

		public bool FullScreenMode { get; set; }

		public bool GameDesktopEnable { get; set; }

		public LanguageType Language { get; set; }

		public static UserConfig Load()
		{
			if (!File.Exists(ConfigFile))
			{
				return new UserConfig();
			}
			using (FileStream stream = File.OpenRead(ConfigFile))
			{
				return (UserConfig)new XmlSerializer(typeof(UserConfig)).Deserialize(stream);
			}
		}
	}
}
