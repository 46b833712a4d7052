/*
 * Carries boost and restore progress, plus two launch flags, to message subscribers.
 */
namespace Ixtelin.Evnelia.Model.Games
{
	public enum BoostOrRestoreState
	{
		Boosting,
		Boosted,
		Restoring,
		Restored,
	}

	public enum GameSaveSyncState
	{
		None,
		Syncing,
	}

	public class GameBoostAndRestoreNotifyMessage
	{
		/// <summary>
		/// State can only be given here. The two flags are set afterwards.
		/// </summary>
		public GameBoostAndRestoreNotifyMessage(BoostOrRestoreState state)
		{
			State = state;
		}

		public BoostOrRestoreState State { get; private set; }

		public bool IsStartingWithWindows { get; set; }

		public bool IsStartFromLauncher { get; set; }
	}
}
