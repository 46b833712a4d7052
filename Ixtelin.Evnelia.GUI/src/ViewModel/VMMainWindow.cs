/*
 * Main window view model holding the tray icon image, the boost-button flag and the panel that
 * hosts modal dialogs; the two property setters raise PropertyChanged. StartApplication loads the
 * user config and stores it with a new VMSaveGames in DataRepository. It then merges the string
 * dictionary for the configured language and queues a language message on the dispatcher.
 */
using Ixtelin.Evnelia.Model;
using Ixtelin.Evnelia.Model.Core;
using Ixtelin.Evnelia.ViewModel.Utilities;
using Ixtelin.WPF.Library.MVVM.Messaging;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ixtelin.Evnelia.ViewModel
{
	public class VMMainWindow : INotifyPropertyChanged
	{
		private BitmapImage _notifyIconImageSource;
		/// <summary>
		/// Starts true, so the boost button shows until it is set otherwise.
		/// </summary>
		private bool _isShowBoostButton = true;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Must be set before any VMDialogWindow.Show, which adds its view to this panel.
		/// </summary>
		public Panel ModalWindowsHost { get; set; }

		public BitmapImage NotifyIconImageSource
		{
			get { return _notifyIconImageSource; }
			set
			{
				_notifyIconImageSource = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NotifyIconImageSource)));
			}
		}

		public bool IsShowBoostButton
		{
			get { return _isShowBoostButton; }
			set
			{
				_isShowBoostButton = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsShowBoostButton)));
			}
		}

		public void StartApplication()
		{
			NotifyIconImageSource = Application.Current.Resources["normal_tray_icon"] as BitmapImage;
			UserConfig config = UserConfig.Load();
			DataRepository.Default["UserConfig"] = config;
			DataRepository.Default["SaveGamesVM"] = new VMSaveGames();
			Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
			{
				Source = new Uri(string.Format("pack://application:,,,/src/Resources/Strings/{0}.xaml", config.Language)),
			});
			// Sent once the window that started the application has registered for it.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				Messenger.Default.Send(new NotificationMessage<LanguageType>(config.Language));
			}));
		}

		/// <summary>
		/// Drops every Messenger registration held for this object.
		/// </summary>
		public void Cleanup()
		{
			Messenger.Default.Unregister(this);
		}
	}
}
