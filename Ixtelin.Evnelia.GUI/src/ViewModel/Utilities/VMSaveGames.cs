/*
 * Save-game view model: setting SyncState to a new value broadcasts it through Messenger.Default,
 * and setting the same value sends nothing.
 */
using Ixtelin.Evnelia.Model.Games;
using Ixtelin.WPF.Library.MVVM.Messaging;

namespace Ixtelin.Evnelia.ViewModel.Utilities
{
	public class VMSaveGames
	{
		private GameSaveSyncState _syncState;

		public GameSaveSyncState SyncState
		{
			get { return _syncState; }
			set
			{
				if (_syncState != value)
				{
					_syncState = value;
					Messenger.Default.Send(new NotificationMessage<GameSaveSyncState>(value));
				}
			}
		}
	}
}
