using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using WpfApplication1.Properties;
using static System.IO.Path;

namespace WpfApplication1
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private System.Windows.Forms.ContextMenuStrip TrayIconContextMenu;
		private System.Windows.Forms.ToolStripMenuItem CloseMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem StartWithWindowsMenuItem;
		private System.Windows.Forms.NotifyIcon TrayIcon;

		#region Native Methods
		/// <summary>
		/// Flag to send window handle
		/// </summary>
		private const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0;

		/// <summary>
		/// WinProc for WM_POWERBROADCAST
		/// </summary>
		private const Int32 WM_POWERBROADCAST = 0x0218;

		/// <summary>
		/// Subclass of PowerBroadcastStatus for notification value PBT_POWERSETTINGCHANGE
		/// </summary>
		private const Int32 PBT_POWERSETTINGCHANGE = 0x8013;
		
		/// <summary>
		/// Structure returned by GUID_LIDSWITCH_STATE_CHANGE notifications.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		internal struct POWERBROADCAST_SETTING
		{
			/// <summary>
			/// Field order and Pack = 4 must match the native structure, because
			/// Marshal.PtrToStructure reads it straight from the pointer passed in lParam.
			/// </summary>
			public Guid PowerSetting;
			public UInt32 DataLength;
			/// <summary>
			/// Only the first byte of the variable-length payload is declared, which is enough for
			/// the lid state value.
			/// </summary>
			public Byte Data;
		}
		[DllImport("user32.dll", SetLastError = false)]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		
		/// <summary>
		/// Registers an application to receive power setting notifications for
		/// the specific power setting event.
		/// </summary>
		/// <param name="hRecipient">
		/// Window handle indicating where power setting change notification are sent Window messages.</param>
		/// <param name="PowerSettingGuid">GUID of notification to receive</param>
		/// <param name="Flags">Registration flags. Only values are, DEVICE_NOTIFY_WINDOW_HANDLE 
		/// and DEVICE_NOTIFY_SERVICE_HANDLE. DEVICE_NOTIFY_SERVICE_HANDLE will notify a service
		/// and this requires the extended version of RegisterPowerSettingNotification() which is 
		/// not used here. Therefore, we pass in DEVICE_NOTIFY_WINDOW_HANDLE.</param>
		/// <returns>A handle representing the registered notification.</returns>
		[DllImport("User32", SetLastError = true, EntryPoint = "RegisterPowerSettingNotification", 
			CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr RegisterPowerSettingNotification(
			IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

		#endregion
		[DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
		
		[DllImport("user32")]
		public static extern void LockWorkStation();

		/// <summary>
		/// GUID for Lid Switch State change
		/// </summary>
		private Guid GUID_LIDSWITCH_STATE_CHANGE = new Guid(0xBA3E0F4D, 0xB817, 0x4094, 0xA2, 0xD1, 0xD5, 0x63, 0x79, 0xE6, 0xA0, 0xF3);

		/// <summary>
		/// If the lid state is open, it is true.  If the lid state is closed, it is false.
		/// </summary>
		private bool? _previousLidState;

		public MainWindow()
		{
			InitializeComponent();
			// The window is kept hidden so that only the tray icon shows, yet it still gets a
			// handle that can receive WM_POWERBROADCAST.
			this.Visibility = Visibility.Hidden;
			// Registration and the message hook need a real window handle, which exists only once
			// SourceInitialized has fired, so both wait for that event.
			SourceInitialized += MainWindow_SourceInitialized;
			// A window that is never shown gets no handle of its own; this creates it without
			// showing the window and raises SourceInitialized.
			new WindowInteropHelper(this).EnsureHandle();

			// Set NotifyIcon properties.
			this.TrayIcon = new System.Windows.Forms.NotifyIcon();
			this.TrayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.TrayIcon.Text = "Lock your laptop on lid close.";
			this.TrayIcon.Icon = Properties.Resources.Main;

			// Open NotifyIcon context menu when right-clicked.
			this.TrayIconContextMenu = new System.Windows.Forms.ContextMenuStrip();
			this.CloseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.StartWithWindowsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			
			// SuspendLayout and the later ResumeLayout(false) group the item additions into one
			// layout pass; the items appear in the order they are added.
			this.TrayIconContextMenu.SuspendLayout();
            this.TrayIconContextMenu.Items.AddRange(
				new System.Windows.Forms.ToolStripItem[1] { this.StartWithWindowsMenuItem }
				);
			this.TrayIconContextMenu.Items.AddRange(
				new System.Windows.Forms.ToolStripItem[1] { this.AboutMenuItem }
				);
			this.TrayIconContextMenu.Items.AddRange(
				new System.Windows.Forms.ToolStripItem[1] { this.CloseMenuItem }
				);
            this.TrayIconContextMenu.Name = "TrayIconContextMenu";
            this.StartWithWindowsMenuItem.Name = "StartWithWindowsMenuItem";
            this.StartWithWindowsMenuItem.Text = "Start With Windows";
            this.StartWithWindowsMenuItem.Click +=
                new System.EventHandler(this.StartWithWindowsMenuItem_Click);
            this.AboutMenuItem.Name = "AboutMenuItem";
            this.AboutMenuItem.Text = "About";
            this.AboutMenuItem.Click +=
                new System.EventHandler(this.AboutMenuItem_Click);
            this.CloseMenuItem.Name = "CloseMenuItem";
			this.CloseMenuItem.Text = "Exit";
			this.CloseMenuItem.Click +=
				new System.EventHandler(this.CloseMenuItem_Click);

			// Set up tray icon.
			this.TrayIconContextMenu.ResumeLayout(false);
			// Setting Visible to true is what shows the tray icon, which is the only visible UI
			// since the window is hidden.
			this.TrayIcon.Visible = true;
			this.TrayIcon.ContextMenuStrip = this.TrayIconContextMenu;

			// Set startup mark to checked if lnk file is found in startup folder
			string shortcutName = "LidLocker.lnk";
            string appFullPath = System.Windows.Forms.Application.StartupPath;
            string startupFolderFullPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
            // appShortcutToStartupFolderPath is computed here and never read; only the startup
            // folder path decides the checkmark.
            string appShortcutToStartupFolderPath = Combine(appFullPath, shortcutName);
            // The checkmark reflects whether the shortcut is in the startup folder at launch, so
            // it matches any entry made in an earlier session.
            if (System.IO.File.Exists(Combine(startupFolderFullPath, shortcutName)))
            {
                this.StartWithWindowsMenuItem.Checked = true;
            }
            else
            {
                this.StartWithWindowsMenuItem.Checked = false;
            }
        }
        
        /// <summary>
        /// The order matters: registration happens before the hook is added, and both target the
        /// same window, which is the first entry in Application.Current.Windows.
        /// </summary>
        void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            this.RegisterForPowerNotifications();
            var window = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			// The hook sees every message for the window; WndProc leaves handled false, so normal
			// processing continues after it.
			window.AddHook(WndProc);
		}
		
		/// <summary>
		/// Register with power settings change messages.
		/// </summary>
		private void RegisterForPowerNotifications()
		{
			// Get handle of first window for this app.  It will receive the messages we want.
			IntPtr Handle=new WindowInteropHelper(Application.Current.Windows[0]).Handle;
			// The returned handle is not kept, so the registration stays in place for the lifetime
			// of the window.
			IntPtr registerHandle = RegisterPowerSettingNotification(Handle, 
				ref GUID_LIDSWITCH_STATE_CHANGE, DEVICE_NOTIFY_WINDOW_HANDLE);
		}
		
		/// <summary>
		/// Callback TO process Windows messages for our window.
		/// </summary>
		/// <param name="hwnd">Handle to the window</param>
		/// <param name="msg">Message code</param>
		/// <param name="wParam">Message specific parameter</param>
		/// <param name="lParam">Message specific parameter</param>
		/// <param name="handled">Return a bool indicating that we handled the message</param>
		/// <returns>Intptr.Zero to indicate that we handled the message.</returns>
		private IntPtr WndProc(System.IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Check for power setting message.
			if (msg == WM_POWERBROADCAST)
			{
				// Process the event.
				this.OnPowerBroadcast(wParam, lParam);
			}

			// Let the application continue to process the message.
			return IntPtr.Zero;
		}

		/// <summary>
		/// Process power setting message and report status changes.
		/// </summary>
		/// <param name="wParam">One parameter of the message.</param>
		/// <param name="lParam">One parameter of the message.</param>
		private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            // Did we receive the expected event?
            if (wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
            {
                // Extract the structure.
                POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
				
				// This reads the DataLength field at its own offset, which stays inside the
				// notification and keeps the whole pointer, and the result is not used afterwards.
				Int32 intDatalength =
					(Int32)Marshal.PtrToStructure(lParam + Marshal.OffsetOf(typeof(POWERBROADCAST_SETTING), "DataLength").ToInt32(), typeof(Int32));

				// Process the GUID block.
				if (ps.PowerSetting == this.GUID_LIDSWITCH_STATE_CHANGE)
                {
                    // Data holds the first byte of the payload; zero means the lid is closed and
                    // any other value means it is open.
                    bool isLidOpen = ps.Data != 0;
                    // The first notification only records the state, because Windows sends the
                    // current lid state right after registration; without the HasValue check the
                    // tray tool would lock the machine at startup whenever it began with the lid
                    // closed.
                    if (this._previousLidState.HasValue && isLidOpen != this._previousLidState)
                    {
                        LidStatusChanged(isLidOpen);
                    }
                    // The state is stored on every notification, so repeated reports of the same
                    // state never trigger a second lock.
                    this._previousLidState = isLidOpen;
                }
            }
        }

        /// <summary>
        /// Only the open-to-closed transition locks the workstation; opening the lid does nothing.
        /// </summary>
        private void LidStatusChanged(bool isLidOpen)
        {
            if (!isLidOpen)
			{
				// LockWorkStation returns right away and the lock happens asynchronously.
				LockWorkStation();
			}
        }
		
		void Button_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.Application.Exit();
		}
		private void CloseMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            // Hiding the icon before closing keeps a stale icon from lingering in the notification
            // area after the process exits.
            TrayIcon.Visible = false;
            Close();
        }

        private void AboutMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            AboutBox1 ab1 = new AboutBox1();
            ab1.Show();
        }

        /// <summary>
        /// The checkmark, not a fresh file check, decides whether to add or remove the entry, so it
        /// has to stay in step with the startup folder.
        /// </summary>
        private void StartWithWindowsMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            string shortcutName = "LidLocker.lnk";
            string appFullPath = System.Windows.Forms.Application.StartupPath;
            string startupFolderFullPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
            string appShortcutToStartupFolderPath = Combine(appFullPath, shortcutName);
            string startupFolderAppPath = Combine(startupFolderFullPath, shortcutName);
            // If there isn't a shortcut in the startup folder...
            if (!StartWithWindowsMenuItem.Checked)
            {
                // Any failure to copy, such as the source shortcut missing from the application
                // folder, leaves the checkmark unchanged and shows a message.
                try
                {
                    // add a shotcut file there
                    File.Copy(appShortcutToStartupFolderPath, startupFolderAppPath, true);
                    // flip the checkbox to true
                    this.StartWithWindowsMenuItem.Checked = true;
                }
                catch (System.Exception)
                {
                    System.Windows.Forms.MessageBox.Show("Could not create Windows startup entry.", "LidLocker", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            // If there is a shortcut in the startup folder...
            else
            {
                // remove the shortcut file if it still exists
                if(File.Exists(startupFolderAppPath))
                {
                    // Only IOException is caught here, so other exceptions from File.Delete
                    // propagate to the caller.
                    try
                    {
                        File.Delete(startupFolderAppPath);
                    }
                    catch (IOException)
                    {
                        System.Windows.Forms.MessageBox.Show("Could not remove Windows startup entry.", "LidLocker", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        // Returning keeps the item checked, because the shortcut is still present
                        // in the startup folder.
                        return;
                    }
                }
                
                // flip the checkbox to false
                this.StartWithWindowsMenuItem.Checked = false;
            }
        }
	}
}
