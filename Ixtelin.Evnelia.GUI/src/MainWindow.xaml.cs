/*
 * Drives the application's main window: the resize grips of its custom border, the tray icon and
 * its menu, and the window commands. Thumbs from the template resize the window; the right and
 * bottom edges add each drag delta, while the left and top edges measure the cursor against a
 * rectangle saved when the drag starts. On load the window binds the main view model, starts the
 * application and subscribes to messenger notifications that switch the tray icon and show or
 * close tray balloons. Close, Alt+F4 and Minimize hide the window to the tray unless App.UserExit
 * is set. On Edge devices a timer keeps the screen at Angle0 until the window closes.
 */
using Ixtelin.Evnelia.Model;
using Ixtelin.Evnelia.Model.Community;
using Ixtelin.Evnelia.Model.Core;
using Ixtelin.Evnelia.Model.Games;
using Ixtelin.Evnelia.Model.System;
using Ixtelin.Evnelia.Model.Utilities;
using Ixtelin.Evnelia.Services;
using Ixtelin.Evnelia.Services.System;
using Ixtelin.Evnelia.Services.WindowsSystem;
using Ixtelin.Evnelia.Toolkit.Converters;
using Ixtelin.Evnelia.View.Community;
using Ixtelin.Evnelia.View.Games;
using Ixtelin.Evnelia.ViewModel;
using Ixtelin.Evnelia.ViewModel.Commons;
using Ixtelin.Evnelia.ViewModel.Community;
using Ixtelin.Evnelia.ViewModel.Utilities;
using Ixtelin.WPF.Library.Controls;
using Ixtelin.WPF.Library.MVVM.Messaging;
using Ixtelin.WPF.Library.MVVM.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Ixtelin.Evnelia.GUI
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Template part names looked up in OnApplyTemplate. The template must supply each one as a
		/// Thumb, because the DragDelta handlers are attached without a null check.
		/// </summary>
		private const string TopResizerName = "PART_TopResizer";
		private const string LeftResizerName = "PART_LeftResizer";
		private const string RightResizerName = "PART_RightResizer";
		private const string BottomResizerName = "PART_BottomResizer";
		private const string BottomRightResizerName = "PART_BottomRightResizer";
		private const string TopRightResizerName = "PART_TopRightResizer";
		private const string TopLeftResizerName = "PART_TopLeftResizer";
		private const string BottomLeftResizerName = "PART_BottomLeftResizer";

		private Thumb topResizer;
		private Thumb leftResizer;
		private Thumb rightResizer;
		private Thumb bottomResizer;
		private Thumb bottomRightResizer;
		private Thumb topRightResizer;
		private Thumb topLeftResizer;
		private Thumb bottomLeftResizer;
		/// <summary>
		/// Window bounds saved when any resize drag starts. ResizeLeft and ResizeTop measure from
		/// its Right and Bottom so the opposite edge stays put for the whole drag.
		/// </summary>
		private Rect _windowsRect;

		/// <summary>
		/// Created only on Edge devices by SetScreenRotation, and stopped in OnClosed.
		/// </summary>
		private DispatcherTimer _screenRotationDetectTimer;
		/// <summary>
		/// Balloon view shared by the boosting and restoring states. It is created lazily, reused
		/// while shown and set back to null once it is closed.
		/// </summary>
		private BoostRestoreBalloonTipView _boostRestoreBalloonTipView;
		/// <summary>
		/// The handler currently attached to the share-file view model's CloseTip. It is kept so it
		/// can be detached before the next tip attaches its own.
		/// </summary>
		private EventHandler _closeShareFileTip;
		private ExitGameDesktopWindow _exitGameDesktopWindow;
		/// <summary>
		/// Exit confirmation dialog, cached while it is open so repeated requests show the same
		/// dialog. Its Closed handler clears it.
		/// </summary>
		private VMDialogWindow _exitAppTipDialogWnd;
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			topResizer = GetTemplateChild<Thumb>(TopResizerName);
			topResizer.DragDelta += new DragDeltaEventHandler(ResizeTop);

			leftResizer = GetTemplateChild<Thumb>(LeftResizerName);
			leftResizer.DragDelta += new DragDeltaEventHandler(ResizeLeft);

			rightResizer = GetTemplateChild<Thumb>(RightResizerName);
			rightResizer.DragDelta += new DragDeltaEventHandler(ResizeRight);

			bottomResizer = GetTemplateChild<Thumb>(BottomResizerName);
			bottomResizer.DragDelta += new DragDeltaEventHandler(ResizeBottom);

			bottomRightResizer = GetTemplateChild<Thumb>(BottomRightResizerName);
			bottomRightResizer.DragDelta += new DragDeltaEventHandler(ResizeBottomRight);

			topRightResizer = GetTemplateChild<Thumb>(TopRightResizerName);
			topRightResizer.DragDelta += new DragDeltaEventHandler(ResizeTopRight);

			topLeftResizer = GetTemplateChild<Thumb>(TopLeftResizerName);
			topLeftResizer.DragDelta += new DragDeltaEventHandler(ResizeTopLeft);

			bottomLeftResizer = GetTemplateChild<Thumb>(BottomLeftResizerName);
			bottomLeftResizer.DragDelta += new DragDeltaEventHandler(ResizeBottomLeft);

			// DragStarted bubbles up from whichever thumb inside ResizePanel is grabbed, so one
			// handler takes the snapshot for all eight grips.
			Panel resizePanel = GetTemplateChild<Panel>("ResizePanel");
			resizePanel.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler((s, e) =>
			{
				_windowsRect = new Rect(Left, Top, ActualWidth, ActualHeight);
			}));
		}
		/// <summary>
		/// Returns null when the part is missing or is not a T, since the cast uses 'as'.
		/// </summary>
		private T GetTemplateChild<T>(string childName) where T : FrameworkElement
		{
			return this.GetTemplateChild(childName) as T;
		}
		/// <summary>
		/// Corner grips apply the two edge handlers in turn. The left and top edges depend on the
		/// cursor and the saved rectangle, not on the drag delta.
		/// </summary>
		private void ResizeBottomLeft(object sender, DragDeltaEventArgs e)
		{
			ResizeLeft(sender, e);
			ResizeBottom(sender, e);
		}
		private void ResizeTopLeft(object sender, DragDeltaEventArgs e)
		{
			ResizeTop(sender, e);
			ResizeLeft(sender, e);
		}
		private void ResizeTopRight(object sender, DragDeltaEventArgs e)
		{
			ResizeRight(sender, e);
			ResizeTop(sender, e);
		}
		private void ResizeBottomRight(object sender, DragDeltaEventArgs e)
		{
			ResizeBottom(sender, e);
			ResizeRight(sender, e);
		}
		/// <summary>
		/// Example: ActualHeight 600 and VerticalChange 25 give Height 625. A drag that would
		/// shrink the window further is ignored once ActualHeight has reached MinHeight.
		/// </summary>
		private void ResizeBottom(object sender, DragDeltaEventArgs e)
		{
			if (ActualHeight <= MinHeight && e.VerticalChange < 0)
			{
				return;
			}
			// An auto-sized window reports NaN for Height, so it is first pinned to its rendered
			// height.
			if (double.IsNaN(Height))
			{
				Height = ActualHeight;
			}
			Height = ActualHeight + e.VerticalChange;
		}
		private void ResizeRight(object sender, DragDeltaEventArgs e)
		{
			if (ActualWidth <= MinWidth && e.HorizontalChange < 0)
			{
				return;
			}
			Width = ActualWidth + e.HorizontalChange;
		}
		private Point GetCursorPostionInScreen()
		{
			return PointToScreen(Mouse.GetPosition(this));
		}
		/// <summary>
		/// Takes the new left edge from the cursor's screen X and keeps the right edge fixed.
		/// Example: saved Right 1100 and cursor at 300 give Left 300 and Width 800. With the cursor
		/// at 900 and MinWidth 400, the width would be 200, so it is clamped to 400 and Left
		/// becomes 700.
		/// </summary>
		private void ResizeLeft(object sender, DragDeltaEventArgs e)
		{
			double mouseLocation = GetCursorPostionInScreen().X;
			double newWidth = _windowsRect.Right - mouseLocation;
			if (newWidth < MinWidth)
			{
				newWidth = MinWidth;
				mouseLocation = _windowsRect.Right - MinWidth;
			}
			Left = mouseLocation;
			Width = newWidth;
		}
		/// <summary>
		/// Same as ResizeLeft but vertical: the saved Bottom stays fixed and the height is clamped
		/// to MinHeight.
		/// </summary>
		private void ResizeTop(object sender, DragDeltaEventArgs e)
		{
			double mouseLocation = GetCursorPostionInScreen().Y;
			double newHeight = _windowsRect.Bottom - mouseLocation;
			if (newHeight < MinHeight)
			{
				newHeight = MinHeight;
				mouseLocation = _windowsRect.Bottom - MinHeight;
			}
			Top = mouseLocation;
			Height = newHeight;
		}

		/// <summary>
		/// Runs only on Edge devices. The screen is turned to Angle0 once, then checked again on
		/// every tick.
		/// </summary>
		private void SetScreenRotation()
		{
			if (!SystemInfo.IsEdge)
			{
				return;
			}
			RotateScreenService.SetAutoRotationPreferences();
			RotateScreenService.RotateScreen(ScreenOrientation.Angle0);
			_screenRotationDetectTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
			// The TimeSpan(long) constructor counts ticks, so this interval is 1000 ticks (0.1
			// ms). Because of ApplicationIdle priority, ticks run only when the dispatcher has
			// nothing more urgent.
			_screenRotationDetectTimer.Interval = new TimeSpan(1000);
			_screenRotationDetectTimer.Tick += new EventHandler(ScreenRotationDetectTimer_Tick);
			_screenRotationDetectTimer.Start();
		}
		private void ScreenRotationDetectTimer_Tick(object sender, EventArgs e)
		{
			// A minimized window is skipped, so the screen is left as it is while the app sits in
			// the tray.
			if (WindowState != WindowState.Minimized && RotateScreenService.GetAutoRotationState())
			{
				RotateScreenService.RotateScreen(ScreenOrientation.Angle0);
				RotateScreenService.SetAutoRotation();
			}
		}
		/// <summary>
		/// On minimize, if auto-rotation reports off on an Edge device, SetAutoRotation is called.
		/// </summary>
		private void MainWindow_StateChanged(object sender, EventArgs e)
		{
			if (SystemInfo.IsEdge && WindowState == WindowState.Minimized && !RotateScreenService.GetAutoRotationState())
			{
				RotateScreenService.SetAutoRotation();
			}
		}
		/// <summary>
		/// Attached with handledEventsToo set to true, so the highlight follows focus even when a
		/// control has already handled the focus events. Focus landing on the window itself is
		/// ignored.
		/// </summary>
		private void HandleFocusEffects()
		{
			RoutedEventHandler handleGotFocus = (s, e) =>
			{
				if (e.OriginalSource == this)
				{
					return;
				}
				AddFocusedEffect();
				e.Handled = true;
			};
			AddHandler(Keyboard.GotKeyboardFocusEvent, handleGotFocus, true);

			RoutedEventHandler handleLostFocus = (s, e) =>
			{
				if (e.OriginalSource == this)
				{
					return;
				}
				RemoveFocusedEffect(e.OriginalSource);
				e.Handled = true;
			};
			AddHandler(Keyboard.LostKeyboardFocusEvent, handleLostFocus, true);
		}
		private static List<object> _focusedElements = new List<object>();
		/// <summary>
		/// UIElements get a yellow drop shadow. Anything else is treated as a TextElement and gets
		/// a white background.
		/// </summary>
		private static void AddFocusedEffect()
		{
			IInputElement focusedElement = Keyboard.FocusedElement;

			if (focusedElement is UIElement)
			{
				(focusedElement as UIElement).Effect = new DropShadowEffect() { Color = Colors.Yellow };
			}
			else
			{
				(focusedElement as TextElement).Background = new SolidColorBrush(Colors.White);
			}
		}
		private static void RemoveFocusedEffect(object obj)
		{
			if (obj is UIElement)
			{
				(obj as FrameworkElement).Effect = null;
			}
			else
			{
				(obj as TextElement).Background = null;
			}
		}
		public MainWindow()
		{
			InitializeComponent();
			InitWindowStateCommandBinding();
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Loaded += new RoutedEventHandler(MainWindow_Loaded);
			// A left-button press within the top 90 units of the window drags the window. DragMove
			// throws if the button is no longer down, and that exception is swallowed.
			// NavigationProxy.Navigate is called on every left click, wherever it lands.
			MouseLeftButtonDown += (s, e) =>
			{
				try
				{
					if (e.GetPosition(this).Y < 90)
					{
						DragMove();
					}
				}
				catch
				{
				}
				NavigationProxy.Navigate(this, true);
				e.Handled = true;
			};
			StateChanged += new EventHandler(MainWindow_StateChanged);
			PreviewKeyDown += MainWindow_PreviewKeyDown;
			InitShadowMargin();
		}
		/// <summary>
		/// ModalWindowsHost is assigned before the view model becomes the DataContext and before
		/// StartApplication runs. Messenger registrations and input proxies are set up after that.
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.Activate();

			VMMainWindow vm = ViewModelLocator.MainWindowVM;
			vm.ModalWindowsHost = this.ModelWindowPanel;
			this.DataContext = vm;

			vm.StartApplication();
			RegisterBoostAndRestoreNotificationMessage();
			RegisterShareFileTipNotificationMessage();
			RegisterLanguageChangedMessage();
			RegisterGameSaveSyncStateChangedNotificationMessage();
			SetScreenRotation();

			MouseProxy.Initialize();
			KeyboardProxy.Initialize();
			Gamepad.Initialize();
		}
		private void InitShadowMargin()
		{
			// Sets the glow-thickness resource and derives MinWidth/MinHeight from the primary
			// screen size through WindowMinSizeConverter, with "width" or "height" as the
			// parameter. It runs once now and again on every WindowState change.
			Action setGlowThickness = new Action(() =>
			{
				Application.Current.Resources["Window.Glow.Thickness"] = this.WindowState == WindowState.Maximized ? new Thickness(0) : new Thickness(0);
				WindowMinSizeConverter converter = new WindowMinSizeConverter();
				MinWidth = (double)converter.Convert(SystemParameters.PrimaryScreenWidth, null, "width", null);
				MinHeight = (double)converter.Convert(SystemParameters.PrimaryScreenHeight, null, "height", null);
			});

			setGlowThickness();

			// A DependencyPropertyDescriptor value-changed callback is used so the limits are
			// recomputed whenever WindowState changes.
			var windowStateDescriptor = DependencyPropertyDescriptor.FromProperty(WindowStateProperty, typeof(Window));
			windowStateDescriptor.AddValueChanged(this, (cs, ce) =>
			{
				setGlowThickness();
			});
		}
		private void RegisterBoostAndRestoreNotificationMessage()
		{
			Messenger.Default.Register<GameBoostAndRestoreNotifyMessage>(this, ReceivedBoostAndRestoreNotificationMessage);
		}
		/// <summary>
		/// States not listed in the switch are ignored.
		/// </summary>
		private void ReceivedBoostAndRestoreNotificationMessage(GameBoostAndRestoreNotifyMessage msg)
		{
			switch (msg.State)
			{
				case BoostOrRestoreState.Boosting:
					BoostingAction(msg);
					break;
				case BoostOrRestoreState.Boosted:
					BoostedAction();
					break;
				case BoostOrRestoreState.Restoring:
					RestoringAction(msg);
					break;
				case BoostOrRestoreState.Restored:
					RestoredAction();
					break;
			}
		}
		private void BoostingAction(GameBoostAndRestoreNotifyMessage msg)
		{
			// The tray icon switches to the boosted icon before the UI-thread work, including when
			// started with Windows, where no balloon is shown.
			ViewModelLocator.MainWindowVM.NotifyIconImageSource = Application.Current.Resources["boosted_tray_icon"] as BitmapImage;
			DispatcherHelper.Invoke(new Action(() =>
			{
				if (msg.IsStartingWithWindows)
				{
					return;
				}
				// Launches from the launcher get no balloon. Otherwise the cached balloon view is
				// reused if a Restoring message already created it.
				if (!msg.IsStartFromLauncher)
				{
					if (_boostRestoreBalloonTipView is null)
					{
						_boostRestoreBalloonTipView = new BoostRestoreBalloonTipView();
					}
					appNotifyIcon.ShowCustomBalloonTip(_boostRestoreBalloonTipView, PopupAnimation.Slide);
				}
			}));
		}
		private void BoostedAction()
		{
			ViewModelLocator.MainWindowVM.IsShowBoostButton = false;
			DispatcherHelper.Invoke(new Action(() =>
			{
				bool gameDesktopEnable = ServiceLocator.GameBoostService.CheckGameDesktopEnable();
				if (gameDesktopEnable)
				{
					_exitGameDesktopWindow = new ExitGameDesktopWindow();
					// Shown without taking focus. RestoringAction closes it again.
					_exitGameDesktopWindow.ShowActivated = false;
					_exitGameDesktopWindow.Show();
				}
				if (_boostRestoreBalloonTipView != null)
				{
					appNotifyIcon.CloseCustomBalloonTip(_boostRestoreBalloonTipView);
					_boostRestoreBalloonTipView = null;
				}
			}));
		}
		private void RestoringAction(GameBoostAndRestoreNotifyMessage msg)
		{
			DispatcherHelper.Invoke(new Action(() =>
			{
				if (!msg.IsStartFromLauncher)
				{
					if (_boostRestoreBalloonTipView is null)
					{
						_boostRestoreBalloonTipView = new BoostRestoreBalloonTipView();
					}
					appNotifyIcon.ShowCustomBalloonTip(_boostRestoreBalloonTipView, PopupAnimation.Slide);
				}
				// The field is not cleared after Close, so a later restore calls Close again on
				// the same window.
				if (_exitGameDesktopWindow != null)
				{
					_exitGameDesktopWindow.Close();
				}
			}));
		}
		/// <summary>
		/// The boosted icon is replaced by the save-sync icon if the SaveGamesVM in DataRepository
		/// has a sync state other than None, and by the normal icon otherwise. This mirrors the
		/// choice in ReceivedGameSaveSyncStateChangedNotificationMessage.
		/// </summary>
		private void RestoredAction()
		{
			ViewModelLocator.MainWindowVM.IsShowBoostButton = true;
			VMSaveGames saveGamesVM = DataRepository.Default["SaveGamesVM"] as VMSaveGames;
			if (saveGamesVM != null && saveGamesVM.SyncState != GameSaveSyncState.None)
			{
				ViewModelLocator.MainWindowVM.NotifyIconImageSource = Application.Current.Resources["gamesave_sync_tray_icon"] as BitmapImage;
			}
			else
			{
				ViewModelLocator.MainWindowVM.NotifyIconImageSource = Application.Current.Resources["normal_tray_icon"] as BitmapImage;
			}
			if (_boostRestoreBalloonTipView != null)
			{
				Action closeAction = () =>
				{
					appNotifyIcon.CloseCustomBalloonTip(_boostRestoreBalloonTipView);
					_boostRestoreBalloonTipView = null;
				};
				// Closing the balloon and clearing the field run together on the UI thread.
				DispatcherHelper.Invoke(closeAction);
			}
		}
		private void RegisterGameSaveSyncStateChangedNotificationMessage()
		{
			Messenger.Default.Register<NotificationMessage<GameSaveSyncState>>(this, ReceivedGameSaveSyncStateChangedNotificationMessage);
		}
		private void ReceivedGameSaveSyncStateChangedNotificationMessage(NotificationMessage<GameSaveSyncState> msg)
		{
			// Compares resource instances by reference. While the boosted icon is shown, sync
			// changes leave it alone, and RestoredAction picks up the sync state later.
			BitmapImage boostedIcon = Application.Current.Resources["boosted_tray_icon"] as BitmapImage;
			if (boostedIcon == ViewModelLocator.MainWindowVM.NotifyIconImageSource)
			{
				return;
			}
			DispatcherHelper.Invoke(new Action(() =>
			{
				if (msg.Content != GameSaveSyncState.None)
				{
					ViewModelLocator.MainWindowVM.NotifyIconImageSource = Application.Current.Resources["gamesave_sync_tray_icon"] as BitmapImage;
				}
				else
				{
					ViewModelLocator.MainWindowVM.NotifyIconImageSource = Application.Current.Resources["normal_tray_icon"] as BitmapImage;
				}
			}));
		}
		private void RegisterShareFileTipNotificationMessage()
		{
			// Each message builds a new tip view bound to the shared ShareFileBalloonTipVM and
			// shows it with a timeout of 5000.
			Messenger.Default.Register<ShareFileTipNotificationMessage>(this, msg =>
			{
				VMShareFileBalloonTip vm = ViewModelLocator.ShareFileBalloonTipVM;
				vm.ShareFileTip = msg.ShareFileTip;
				DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
				{
					ShareFileBalloonTipView tipView = new ShareFileBalloonTipView() { DataContext = vm };
					// The previous tip's handler is detached first, so CloseTip closes only the
					// newest view and handlers do not pile up on the shared view model.
					vm.CloseTip -= _closeShareFileTip;
					_closeShareFileTip = delegate(object s, EventArgs e)
					{
						DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							appNotifyIcon.CloseCustomBalloonTip(tipView);
						});
					};
					vm.CloseTip += _closeShareFileTip;
					appNotifyIcon.ShowCustomBalloonTip(tipView, PopupAnimation.Scroll, 5000);
				}));
			});
		}
		protected override void OnClosed(EventArgs e)
		{
			// On Edge devices, stops the rotation timer and calls SetAutoRotation if auto-rotation
			// reports off, then clears the auto-rotation preferences.
			if (SystemInfo.IsEdge)
			{
				if (_screenRotationDetectTimer != null)
				{
					_screenRotationDetectTimer.Stop();
				}
				if (!RotateScreenService.GetAutoRotationState())
				{
					RotateScreenService.SetAutoRotation();
				}
				RotateScreenService.ClearAutoRotationPreferences();
			}
			// Disposed here so the tray icon is taken down with the window.
			appNotifyIcon.Dispose();

			base.OnClosed(e);
		}
		protected override void OnClosing(CancelEventArgs e)
		{
			// Unless the user explicitly exited, closing only minimizes to the tray and the close
			// is cancelled. The view model's Cleanup runs only when the close really goes ahead.
			if (App.UserExit == false)
			{
				AppCommands.Minimize.Execute(null, Application.Current.MainWindow);
				e.Cancel = true;
			}

			VMMainWindow vm = ViewModelLocator.MainWindowVM;
			if (!e.Cancel)
				vm.Cleanup();

			base.OnClosing(e);
		}
		private void FadeWindow()
		{
			// WPF allows AllowsTransparency to be set only before the window is first shown, so
			// this must run before Show.
			AllowsTransparency = true;
			DoubleAnimation fadeWindowAnimation = new DoubleAnimation()
			{
				From = 0,
				To = 1,
				Duration = new Duration(TimeSpan.FromSeconds(3))
			};
			EventHandler handler = null;
			// The handler detaches itself on completion so the animation keeps no reference to it.
			handler = delegate
			{
				fadeWindowAnimation.Completed -= handler;
			};
			fadeWindowAnimation.Completed += handler;
			this.BeginAnimation(UIElement.OpacityProperty, fadeWindowAnimation);
		}
		/// <summary>
		/// Routes the five AppCommands to this window. Tray menu items and Alt+F4 execute them with
		/// this window as the target.
		/// </summary>
		private void InitWindowStateCommandBinding()
		{
			CommandBinding closeWindowCommand = new CommandBinding(AppCommands.Close);
			closeWindowCommand.Executed += MainWindowClose_Executed;
			CommandBindings.Add(closeWindowCommand);
			CommandBinding closeWindowWithTipCommand = new CommandBinding(AppCommands.CloseWithTip);
			closeWindowWithTipCommand.Executed += MainWindowCloseWithTip_Executed;
			CommandBindings.Add(closeWindowWithTipCommand);
			CommandBinding minimizedWindowCommand = new CommandBinding(AppCommands.Minimize);
			minimizedWindowCommand.Executed += MainWindowMinimize_Executed;
			CommandBindings.Add(minimizedWindowCommand);
			CommandBinding maximizedWindowCommand = new CommandBinding(AppCommands.Maximized);
			maximizedWindowCommand.Executed += MainWindowMaximize_Executed;
			CommandBindings.Add(maximizedWindowCommand);
			CommandBinding normalCommandWindowCommand = new CommandBinding(AppCommands.Normal);
			normalCommandWindowCommand.Executed += MainWindowNormal_Executed;
			CommandBindings.Add(normalCommandWindowCommand);
		}
		private void MainWindowNormal_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Show();
			UserConfig config = DataRepository.Default["UserConfig"] as UserConfig;
			// Edge devices and full-screen mode in UserConfig restore the window maximized.
			// Otherwise it returns to Normal.
			if (SystemInfo.IsEdge || (config != null && config.FullScreenMode))
			{
				WindowState = WindowState.Maximized;
			}
			else
			{
				WindowState = WindowState.Normal;
			}
			Activate();
		}
		private void MainWindowMaximize_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Show();
			Activate();
			WindowState = WindowState.Maximized;
		}
		/// <summary>
		/// Minimizing also hides the window, so it disappears from the taskbar and only the tray
		/// icon remains.
		/// </summary>
		private void MainWindowMinimize_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
			this.Hide();
		}
		private void MainWindowClose_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// CheckIsSharingFileWhenExit currently returns false, so both close commands always
			// proceed.
			bool state = CheckIsSharingFileWhenExit();
			if (!state)
			{
				App.ShutdownApp();
			}
		}
		private void MainWindowCloseWithTip_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			bool state = CheckIsSharingFileWhenExit();
			if (!state)
			{
				// If the dialog is already open it is shown again rather than rebuilt. Its Closed
				// handler clears the field and shuts the app down only on OK.
				if (_exitAppTipDialogWnd is null)
				{
					_exitAppTipDialogWnd = ViewModelLocator.DialogWindowVM;
					_exitAppTipDialogWnd.Caption = UtilityHelper.GetStringResources("ConfirmTitle");
					_exitAppTipDialogWnd.Content = UtilityHelper.GetStringResources("Systray_ExitTipTitle");
					_exitAppTipDialogWnd.CancelButtonContent = UtilityHelper.GetStringResources("NoTitle");
					_exitAppTipDialogWnd.ConfirmButtonContent = UtilityHelper.GetStringResources("YesTitle");
					_exitAppTipDialogWnd.ShowCancelButton = true;
					_exitAppTipDialogWnd.Closed += new EventHandler<DialogWindowClosedEventArgs>((s, args) =>
					{
						_exitAppTipDialogWnd = null;
						if (args.Result == Ixtelin.Evnelia.ViewModel.Commons.DialogResult.OK)
						{
							App.ShutdownApp();
						}
					});
				}
				_exitAppTipDialogWnd.Show();
			}
		}
		private bool CheckIsSharingFileWhenExit()
		{
			return false;
		}
		private void LayoutRoot_ButtonBase_Click(object sender, RoutedEventArgs e)
		{
			// Button clicks bubble up to the layout root, and the sound is chosen from the control
			// that raised the click.
			if (e.OriginalSource is ButtonBase)
			{
				SoundType sound = PlaySoundService.GetSoundType(e.OriginalSource as DependencyObject);
				PlaySoundService.PlaySoundAsync(sound);
			}
		}
		private void LayoutRoot_FrameworkElement_GotFocus(object sender, RoutedEventArgs e)
		{
			// Plays the enter sound only when focus lands on a list box item or a menu item.
			if (Keyboard.FocusedElement is ListBoxItem || Keyboard.FocusedElement is MenuItem)
			{
				PlaySoundService.PlaySoundAsync(SoundType.ButtonEnter);
			}
		}
		private void TrayIconContextMenu_MouseEnter(object sender, MouseEventArgs e)
		{
			PlaySoundService.PlaySoundAsync(SoundType.ButtonEnter);
		}
		private void TrayIconContextMenu_Click(object sender, RoutedEventArgs e)
		{
			// Dispatches by the menu item that raised the click, since one handler serves the
			// whole tray menu.
			if (e.OriginalSource == miSystrayShowWindow)
			{
				AppCommands.Normal.Execute(null, this);
			}
			else if (e.OriginalSource == miSystrayBoost)
			{
				ServiceLocator.GameBoostService.Boost();
			}
			else if (e.OriginalSource == miSystrayRestore)
			{
				ServiceLocator.GameBoostService.Restore();
			}
			else if (e.OriginalSource == miSystrayExit)
			{
				// The window is restored first so the exit confirmation appears over a visible
				// window.
				AppCommands.Normal.Execute(null, this);
				AppCommands.CloseWithTip.Execute(null, this);
			}
		}
		protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
		{
			// Marking the event handled stops WPF from nudging the whole window when a touch pan
			// reaches the end of scrollable content.
			e.Handled = true;
		}
		public void RegisterLanguageChangedMessage()
		{
			// Tray menu headers are set in code, so they are reloaded from string resources
			// whenever the language changes.
			Messenger.Default.Register<NotificationMessage<LanguageType>>(this, msg =>
			{
				this.miSystrayShowWindow.Header = UtilityHelper.GetStringResources("Systray_ShowWindowTitle");
				this.miSystrayBoost.Header = UtilityHelper.GetStringResources("Systray_BoostTitle");
				this.miSystrayRestore.Header = UtilityHelper.GetStringResources("Systray_RestoreTitle");
				this.miSystrayExit.Header = UtilityHelper.GetStringResources("Systray_ExitTitle");
			});
		}
		private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Alt+F4 arrives as Key.System with F4 in SystemKey. The modifiers must be exactly
			// Alt, and handling the key turns the close into a minimize to the tray.
			Key key = (e.Key == Key.System ? e.SystemKey : e.Key);
			if ((Keyboard.Modifiers == ModifierKeys.Alt) && (key == Key.F4))
			{
				AppCommands.Minimize.Execute(null, this);
				e.Handled = true;
			}
		}
	}
}
