/*
 * Runs the whole application lifetime. On startup it installs crash logging, keeps a single
 * running instance through a named mutex, and initializes hooks, language, theme and resources. It
 * then creates the main window, hidden when launched by autostart or auto-update, and starts a
 * named-pipe listener so later launches can ask this instance to show itself or exit. The main and
 * settings windows are held in fields and reused. Closing the main window only hides it until
 * ProgramExit sets isExit, so the tray menu and pipe keep the process alive; OnExit tears services
 * down.
 */
using ezCapture.Common;
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service;
using ezCapture.Service.KeyHook;
using ezCapture.View;
using ezCapture.ViewModel;
using H.NotifyIcon;
using Microsoft.Win32;
using Fenravik.Core.Enums;
using Fenravik.Core.Foundation.Views;
using Fenravik.Core.LoginKit.Services;
using Fenravik.Core.Services;
using Fenravik.Core.Wpf.Enums;
using Fenravik.Core.Wpf.Services;
using Fenravik.Core.Foundation.Services;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace ezCapture
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set in the constructor so other code can reach the running app object without casting
        /// Application.Current.
        /// </summary>
        public static App? Instance { get; private set; }

        #region Fields
        private MainWindow? mainWindow = null;
        private MainViewModel? mainViewModel = null;
        private CoreSettingWindow? settingWindow = null;
        /// <summary>
        /// Kept for the whole process lifetime; while it is held, a second launch sees the name as
        /// already created and exits.
        /// </summary>
        private Mutex mutex = null;
        /// <summary>
        /// Checked by MainWindow_Closing and AppWindowsShow; only ProgramExit sets it, so until
        /// then closing the main window just hides it.
        /// </summary>
        private bool isExit = false;
        private bool isFirstOpenMainWindow = true;
        /// <summary>
        /// Makes the update alert run only on the first visible opening of the main window; hidden
        /// startup opens do not consume it.
        /// </summary>
        private bool pendingFirstUpdateAlert = true;
        #endregion

        public App() : base()
        {
            Instance = this;
        }

        #region Ovrride
        protected override void OnStartup(StartupEventArgs e)
        {
            // The three handlers below log UI-thread, any-thread and unobserved-task failures;
            // leaving Handled false lets a UI-thread exception still end the app after it is
            // logged.
            DispatcherUnhandledException += (s, ex) =>
            {
                LogCrash("DispatcherUnhandledException", ex.Exception);
                ex.Handled = false;
            };

            AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
            {
                LogCrash("UnhandledException", ex.ExceptionObject as Exception);
            };

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, ex) =>
            {
                LogCrash("UnobservedTaskException", ex.Exception);
            };

            //graceful shutdown, 최대 1초 대기
            if (e.Args?.Count() > 0 && e.Args.Contains(Global.ProgramRestartArgs))
            {
                // The pause happens before the mutex check below, so an instance that is still
                // exiting has time to finish; otherwise this launch could find the name taken and
                // quit.
                Thread.Sleep(1000);
            }

            // Each flag is false when there are no arguments; startup accepts either of the two
            // autostart arguments.
            bool startup = e.Args?.Count() > 0 && (e.Args.Contains(Global.ProgramAutoStartArgs) || e.Args.Contains(Global.OldProgramAutoStartArgs));
            bool auto = e.Args?.Count() > 0 && e.Args.Contains(Global.ProgramAutoUpdatedStartArgs);
            bool include = e.Args?.Count() > 0 && e.Args.Contains(Global.ProgramUserUpdatedStartArgs);

            //Mutex
            mutex = new Mutex(true, "ezCapture_mutex", out bool aIsNew);
            // When another instance owns the name, a manual launch asks it to show its window,
            // while autostart and auto-update launches exit silently; either way this process
            // shuts down before any service starts.
            if (!aIsNew)
            {
                if (!startup && !auto)
                {
                    UtilMng.Instance.SendShowWindowMessage();
                }
                Current.Shutdown();
                return;
            }

            // A failing hook host is written to the crash log and startup continues without it.
            try { HookHost.Start(); } catch (Exception ex) { LogCrash("HookHost.Start failed", ex); }
            

            LanguageManager.InitLanguage();
            // The saved language is applied both to the core library's localization and through
            // UtilMng before the main window is created below.
            Fenravik.Core.Wpf.Services.CoreLanguageManager.Instance.ChangeLocalized(UtilMng.Instance.EnumLanguageToCultureName(SettingMng.Instance.Setting.Language));
            UtilMng.Instance.SetCulture(SettingMng.Instance.Setting.Language);
            CoreThemeManager.Instance.ChangeTheme(CoreThemeEnum.Light);
            LoginKitManager.Instance.InitializeResource();
            FoundationHelper.InitializeResource();

            // Autostart and auto-update launches create the window hidden, so hotkeys and capture
            // still initialize without showing it.
            OpenMainWindow(startup || auto);
            if (startup)
            {
                LogHelper.LoggingAsync(EventTypeEnum.FolderOrService, EventNameEnum.Do_Startup, null);
            }
            else
            {
                LogHelper.LoggingAsync(EventTypeEnum.FolderOrService, EventNameEnum.Do_Start, null);
            }

            // The pipe listener starts only in the first instance, after the main window exists,
            // since its commands open or close that window.
            InitListenMessage();
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            var taskbarIcon = (TaskbarIcon)base.FindResource("AppTaskbarIcon");
            taskbarIcon.ForceCreate(false); // an icon declared in resources appears only once created; false keeps Efficiency Mode off
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only suspend is handled: an active video recording is stopped before sleep, and
            // resuming does nothing here.
            if (e.Mode == PowerModes.Suspend)
            {
                CaptureService.Instance?.StopVideoProcess();
            }
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Runs once, when the main window first gets its native handle, which the style change
            // and the hotkey and capture services all need.
            IntPtr handle = new WindowInteropHelper(mainWindow!).Handle;
            int extendedStyle = Win32Api.GetWindowLong(handle, Win32Api.GWL_EXSTYLE);
            // Adds one more bit to the window's extended style while keeping the existing bits.
            Win32Api.SetWindowLong(handle, Win32Api.GWL_EXSTYLE, extendedStyle | 0x20000);

            //단축키 충돌이 안되도록 먼저 서비스 초기화
            HotKeyService.Instance.InitHotKeyService(mainWindow!);
            CaptureService.Instance.InitService(mainWindow!);

            SettingModel aSetting = SettingMng.Instance.Setting;
            // The download folder is created if missing; a failure such as an invalid path is
            // ignored so hotkey registration still runs.
            try { Directory.CreateDirectory(aSetting.DownloadPath); }
            catch { }
            HotKeyService.Instance.RegisterAllHotkeys(aSetting);
            HotKeyService.Instance.ValidateRecordingHotkey(aSetting.HotkeyRecordingStartEnd);
        }

        private void InitListenMessage()
        {
            // Runs on a background task for the app's lifetime; the outer loop rebuilds the pipe
            // security if building it throws, and the inner loop creates a fresh single-client
            // pipe for each connection.
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    try
                    {
                        var security = new PipeSecurity();
                        // Everyone gets read and write so a launch under any account can connect;
                        // administrators get full control.
                        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
                        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));

                        while (true)
                        {
                            try
                            {
                                using NamedPipeServerStream server = NamedPipeServerStreamAcl.Create(
                                    "ezCapturePipe",
                                    PipeDirection.InOut,
                                    1,
                                    PipeTransmissionMode.Byte,
                                    PipeOptions.Asynchronous,
                                    0,
                                    0,
                                    security);
                                // With at most one server instance, one client is served at a
                                // time; others can connect once the loop creates the pipe again.
                                await server.WaitForConnectionAsync();

                                using StreamReader reader = new StreamReader(server);
                                // Only the first line is read and the pipe is disposed at the end
                                // of the iteration, so each connection carries one command. A
                                // client that disconnects without writing gives null, which
                                // matches neither command.
                                string aReceivedMessage = await reader.ReadLineAsync();
                                // ShowMain is compared ignoring case, while Close below must match
                                // exactly.
                                if (string.Equals(aReceivedMessage, "ShowMain", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Window work is marshalled to the UI thread because this loop
                                    // runs on a thread-pool thread.
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        this.OpenMainWindow(false);
                                    });
                                }
                                else if (string.Equals(aReceivedMessage, "Close"))
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        try
                                        {
                                            // Errors raised while shutting down are swallowed so
                                            // they do not propagate out of the Invoke call into
                                            // the listener loop.
                                            this.ProgramExit();
                                        }
                                        catch
                                        {
                                        }
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // A pipe that cannot be created, e.g. one another user's instance
                                // holds, is retried after a pause instead of in a busy loop.
                                LogService.Instance.WriteLog(ex.ToString());
                                await Task.Delay(1000);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogService.Instance.WriteLog(ex.ToString());
                        await Task.Delay(1000);
                    }
                }
            });
        }

        /// <summary>
        /// isHide는 Main 창을 기본적으로 숨기기 위해 준비
        /// </summary>
        /// <param name="isHide"></param>
        private void OpenMainWindow(bool isHide)
        {
            // The window and its event handlers are created once and reused; later calls only show
            // or hide it.
            if (mainWindow == null)
            {
                mainWindow = new MainWindow();
                mainViewModel = mainWindow.DataContext as MainViewModel;
                mainWindow.SourceInitialized += MainWindow_SourceInitialized;
                mainViewModel!.OpenSettingWindowClick += MainViewModel_OpenSettingWindowClick;
                mainWindow.Closed += MainWindow_Closed;
                mainWindow.Closing += MainWindow_Closing;
            }
            if (isHide)
            {
                // Showing at zero opacity and then hiding forces the native window to be created,
                // which fires SourceInitialized and sets up hotkeys and capture without a visible
                // flash.
                mainWindow.Opacity = 0;
                mainWindow.Show();
                mainWindow.Hide();
                mainWindow.Opacity = 1;
            }
            else
            {
                mainWindow.Show();
                mainWindow.Activate();
                // Restores the window if it was minimized.
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.Focus();

                // The update alert is shown once per process, the first time the window is
                // actually displayed.
                if (pendingFirstUpdateAlert)
                {
                    pendingFirstUpdateAlert = false;
                    CoreUpdateHelper.ShowAlertUpdateAsync(false);
                }
            }
        }

        public void ProgramExit()
        {
            // The flag must be set before Shutdown so MainWindow_Closing lets the window close
            // instead of cancelling.
            isExit = true;
            Application.Current.Shutdown();
        }

        private void MainWindow_Closing(object? sender, CancelEventArgs e)
        {
            if (!isExit)
            {
                // Cancelling turns a user close into a hide, keeping the process and tray icon
                // running.
                e.Cancel = true;
                Application.Current.MainWindow!.Hide();
            }
        }

        private void MainWindow_Closed(object? sender, EventArgs e)
        {
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // Unsubscribes from the static SystemEvents event, which would otherwise keep a
            // reference to this app, then releases hotkeys, stops any recording and shuts down the
            // hook host.
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            HotKeyService.Instance.UnInitHotKeyService();
            CaptureService.Instance.StopVideoProcess();
            HookHost.Shutdown();
            base.OnExit(e);
        }

        private void MainViewModel_OpenSettingWindowClick(object? sender, EventArgs e)
        {
            OpenSettingWindow();
        }

        private void OpenSettingWindow()
        {
            // Only one settings window exists at a time; a repeat request re-shows and activates
            // the existing one.
            if (this.settingWindow is null)
            {
                var w = CoreViewManager.Instance.Show<CoreSettingWindow>(new SettingViewModel());
                w.Title = Fenravik.Core.Wpf.Services.CoreLanguageManager.Instance.GetLocalizedString("SettingWindow_Title");
                // The title is re-read each time the core language manager raises
                // LocalizedChanged, so switching language while the window is open updates it.
                EventHandler<PropertyChangedEventArgs> titleHandler = (s2, e2) =>
                {
                    w.Title = Fenravik.Core.Wpf.Services.CoreLanguageManager.Instance.GetLocalizedString("SettingWindow_Title");
                };
                // The weak event manager keeps the singleton from holding the window alive; the
                // handler is still removed explicitly on close.
                PropertyChangedEventManager.AddHandler(CoreLanguageManager.Instance, titleHandler, "LocalizedChanged");
                w.Closed += (s, e) =>
                {
                    PropertyChangedEventManager.RemoveHandler(CoreLanguageManager.Instance, titleHandler, "LocalizedChanged");
                    this.settingWindow = null;
                    // Clearing the field lets the next open build a new window; whatever
                    // SettingMng.GetSetting returns is then applied.
                    SettingMng.Instance.ApplySetting(SettingMng.GetSetting());
                };
                w.PreviewKeyDown += (s, e) =>
                {
                    if (e.Key == Key.Enter)
                    {
                        // Enter is marked handled whenever some window has the settings window as
                        // owner, so the key does not reach the settings window's own controls.
                        if (Application.Current.Windows.OfType<Window>().Any(child => child.Owner == w))
                        {
                            e.Handled = true;
                        }
                    }
                };
                this.settingWindow = w as CoreSettingWindow;
            }
            this.settingWindow.Show();
            this.settingWindow.Activate();
        }
        public void CloseSettingWindow()
        {
            if (settingWindow is null)
            {
                return;
            }
            // Closing runs the Closed handler above, which clears the field and applies the
            // settings.
            settingWindow.Close();
        }
        public void AppWindowsHide()
        {
            if (mainWindow is not null)
            {
                mainWindow.Hide();
            }
            if (settingWindow is not null)
            {
                // Only hides; both windows keep their state and AppWindowsShow brings them back.
                settingWindow.Hide();
            }
        }
        public void AppWindowsShow()
        {
            // Does nothing once exit has begun, so a late show request cannot reopen windows
            // during shutdown.
            if (isExit == true) return;
            OpenMainWindow(false);
            if (settingWindow is not null)
            {
                settingWindow.Show();
            }
        }
        #endregion

        public void AppRefreashWindowMenu()
        {
            // Updates both the main view model's menu and the tray menu labels.
            this.mainViewModel!.SetEzCaptureMenu();
            RefreshTrayMenu();
        }

        private void RefreshTrayMenu()
        {
            var taskbarIcon = (TaskbarIcon)base.FindResource("AppTaskbarIcon");
            
            // Nothing is refreshed if the tray icon has no context menu.
            if (taskbarIcon?.ContextMenu == null)
            {
                return;
            }
            foreach (var item in taskbarIcon.ContextMenu.Items.OfType<MenuItem>())
            {
                // An item whose Tag is a string uses it as a resource key, and a missing key gives
                // a null header; items with any other Tag keep their header.
                if (item.Tag is string xamlResourceTag)
                {
                    item.Header = Current.Resources[xamlResourceTag];
                }
            }
        }

        private void Context_MainOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenMainWindow(false);
        }

        private void Context_CustomSize_Click(object sender, RoutedEventArgs e)
        {
            // Tray commands mark the capture with the Tray trigger source; these handlers differ
            // only in the capture type.
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.Drag_Rect, TriggerSourceEnum.Tray);
        }

        private void Context_Drag_Round_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.Drag_Round, TriggerSourceEnum.Tray);
        }

        private void Context_Drag_Circle_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.Drag_Circle, TriggerSourceEnum.Tray);
        }

        private void Context_FullScreen_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.FullScreen, TriggerSourceEnum.Tray);
        }

        private void Context_Window_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.Window, TriggerSourceEnum.Tray);
        }
        private void Context_UnitArea_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.UnitArea, TriggerSourceEnum.Tray);
        }
        private void Context_SizeSpecified_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.SizeSpecified, TriggerSourceEnum.Tray);
        }
        private void Context_Scroll_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.Scroll, TriggerSourceEnum.Tray);
        }

        private void Context_Video_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.ExecuteCapture(EnumCaptureType.Video, TriggerSourceEnum.Tray);
        }

        private void Context_Setting_Click(object sender, RoutedEventArgs e)
        {
            OpenSettingWindow();
        }

        private void Context_Close_Click(object sender, RoutedEventArgs e)
        {
            ProgramExit();
        }

        private void Tray_DoubleClick(object sender, RoutedEventArgs e)
        {
            OpenMainWindow(false);
        }

        // Crash log written to %TEMP%\ezCapture_crash.log so end users
        // can grab it without admin rights.
        private static void LogCrash(string source, Exception? ex)
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), "ezCapture_crash.log");
                // With a null exception, such as when the unhandled object is not an Exception,
                // the Type, Message and StackTrace fields are written empty.
                string line =
                    $"[{System.DateTime.Now:yyyy-MM-dd HH:mm:ss}] {source}\r\n" +
                    $"Type: {ex?.GetType().FullName}\r\n" +
                    $"Message: {ex?.Message}\r\n" +
                    $"StackTrace:\r\n{ex?.ToString()}\r\n" +
                    "────────────────────────────────\r\n";
                // Entries are appended, so they build up across runs; any failure is swallowed so
                // logging cannot raise a new exception inside the crash handlers.
                File.AppendAllText(path, line);
            }
            catch { /* last-resort: silently swallow */ }
        }

        /// <summary>
        /// window에 따른 Window 인스턴스 반환
        /// </summary>
        /// <param name="window">윈도우</param>
        /// <returns>Window 인스턴스</returns>
        public Window? GetAppWindow(EnumWindow window)
        {
            // EnumWindow values not listed fall through to null, and SettingWindow is null while
            // no settings window is open.
            switch (window)
            {
                case EnumWindow.MainWindow:
                    return this.mainWindow;
                case EnumWindow.SettingWindow:
                    return this.settingWindow;
                case EnumWindow.CurrentWindow:
                    // CurrentWindow is whichever app window is active, or null when none is.
                    return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            }
            return null;
        }
    }
}
