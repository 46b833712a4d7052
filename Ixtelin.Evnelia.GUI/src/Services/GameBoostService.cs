/*
 * Runs powercfg in a hidden process with its output captured. Boost records the active plan's
 * GUID, then activates SCHEME_MIN. Restore reactivates the recorded GUID. Each sends a starting
 * message before the work and a finished message after it, so subscribers always see a matched
 * pair.
 */
using Ixtelin.Evnelia.Model;
using Ixtelin.Evnelia.Model.Core;
using Ixtelin.Evnelia.Model.Games;
using Ixtelin.WPF.Library.MVVM.Messaging;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Ixtelin.Evnelia.Services
{
	/// <summary>
	/// Boosts by switching Windows to the High performance power plan and restores the plan that was active before.
	/// </summary>
	public class GameBoostService
	{
		/// <summary>
		/// Null until Boost has run, and empty when no GUID was found in powercfg's output. Restore
		/// skips the powercfg call in both cases.
		/// </summary>
		private string _savedPowerScheme;

		public bool CheckGameDesktopEnable()
		{
			UserConfig config = DataRepository.Default["UserConfig"] as UserConfig;
			return config != null && config.GameDesktopEnable;
		}

		public async void Boost()
		{
			Messenger.Default.Send(new GameBoostAndRestoreNotifyMessage(BoostOrRestoreState.Boosting));
			await Task.Run(() =>
			{
				// Picks the first GUID-shaped match in the /getactivescheme output. Regex Value is
				// empty when nothing matches.
				_savedPowerScheme = Regex.Match(RunPowerCfg("/getactivescheme"), @"[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}").Value;
				RunPowerCfg("/setactive SCHEME_MIN");
			});
			Messenger.Default.Send(new GameBoostAndRestoreNotifyMessage(BoostOrRestoreState.Boosted));
		}

		public async void Restore()
		{
			Messenger.Default.Send(new GameBoostAndRestoreNotifyMessage(BoostOrRestoreState.Restoring));
			// Restored is still sent when nothing was saved, so the Restoring message is always
			// followed.
			if (!string.IsNullOrEmpty(_savedPowerScheme))
			{
				await Task.Run(() => RunPowerCfg("/setactive " + _savedPowerScheme));
			}
			Messenger.Default.Send(new GameBoostAndRestoreNotifyMessage(BoostOrRestoreState.Restored));
		}

		private static string RunPowerCfg(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("powercfg", arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
			};
			using (Process process = Process.Start(info))
			{
				// Reading all output before WaitForExit keeps a full stdout pipe from blocking the
				// child while we wait on it.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
