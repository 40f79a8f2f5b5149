/*
 * Starts a single-instance tray application for dictionary lookups. Main holds a session-local
 * named mutex. A second launch posts a registered window message to all top-level windows and
 * exits. The first instance passes that message id to HotkeyWindow and runs a TrayContext.
 * TrayContext loads settings, builds one DictionaryCoordinator shared by every lookup form,
 * registers the global hotkey and shows the tray menu. A hotkey press captures the current
 * selection and opens a ModernLookupForm that looks the selection up once the form is shown.
 * Starting with "--lookup word" does the same at startup.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace LexiBridge
{
    internal static class Program
    {
        /// <summary>
        /// Win32 HWND_BROADCAST, so PostMessage delivers the message to every top-level window.
        /// </summary>
        static readonly IntPtr HwndBroadcast = new IntPtr(0xffff);
        /// <summary>
        /// Set in Main before TrayContext is constructed, because HotkeyWindow receives it there.
        /// </summary>
        internal static int ActivationMessage;

        // Load the tray/window icon from LexiBridge.ico in the application folder.
        static Icon LoadAppIcon()
        {
            try
            {
                string path = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory, "LexiBridge.ico");
                if (System.IO.File.Exists(path)) return new Icon(path);
                // Fallback: the icon associated with the executable itself.
                return Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? SystemIcons.Application;
            }
            catch
            {
                return SystemIcons.Application;
            }
        }
        /// <summary>
        /// Loaded once, and never null, because every path ends in SystemIcons.Application at
        /// worst.
        /// </summary>
        internal static readonly Icon AppIcon = LoadAppIcon();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int RegisterWindowMessage(string name);

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr handle, int message, IntPtr wParam, IntPtr lParam);

        [STAThread]
        static void Main(string[] args)
        {
            bool created;
            // With initiallyOwned true, created is false when another process in this session
            // already owns the name. The using block keeps the mutex held for the whole
            // Application.Run.
            using (var mutex = new Mutex(true, @"Local\LexiBridge.Singleton.v1", out created))
            {
                // Registered before the branch because both the sending and the receiving instance
                // need the id. The same name yields the same id in every process.
                ActivationMessage = RegisterWindowMessage("LexiBridge.Activate.v1");
                if (!created)
                {
                    // Posting does not wait for delivery, and this instance's own arguments,
                    // including any --lookup word, are dropped.
                    PostMessage(HwndBroadcast, ActivationMessage, IntPtr.Zero, IntPtr.Zero);
                    return;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Only the form "--lookup word" is recognised. For example, {"--lookup", "cat"}
                // gives "cat", while "--lookup" alone or any other first argument gives null.
                string initialQuery = args.Length > 1 && args[0] == "--lookup" ? args[1] : null;
                Application.Run(new TrayContext(initialQuery));
            }
        }
    }

    public sealed class TrayContext : ApplicationContext
    {
        readonly NotifyIcon tray;
        readonly HotkeyWindow hotkeyWindow;
        readonly AppSettings settings;
        readonly DictionaryCoordinator dictionaries;
        /// <summary>
        /// Blocks a nested hotkey press while selection capture is running.
        /// </summary>
        bool lookupBusy;

        public TrayContext(string initialQuery = null)
        {
            settings = AppSettings.Load();
            string dataDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            dictionaries = new DictionaryCoordinator(dataDirectory, settings);
            hotkeyWindow = new HotkeyWindow(Program.ActivationMessage);
            hotkeyWindow.HotkeyPressed += delegate { BeginCapturedLookup(); };
            hotkeyWindow.ActivationRequested += delegate { OpenDictionary(); };
            // Returns false when the key combination cannot be registered, which triggers the
            // warning balloon below.
            var hotkeyOk = hotkeyWindow.Configure(settings.HotkeyModifiers, settings.HotkeyKey);
            var menu = new ContextMenuStrip();
            menu.Items.Add("Open Dictionary", null, delegate { OpenDictionary(); });
            menu.Items.Add("Settings", null, delegate { OpenSettings(); });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Exit", null, delegate { ExitThread(); });
            tray = new NotifyIcon
            {
                Icon = Program.AppIcon,
                Text = "LexiBridge — " + settings.HotkeyText,
                ContextMenuStrip = menu,
                Visible = true
            };
            tray.DoubleClick += delegate { OpenDictionary(); };
            if (!hotkeyOk)
                tray.ShowBalloonTip(6000, "LexiBridge hotkey unavailable", settings.HotkeyText + " is already registered by another application. Choose another hotkey in Settings.", ToolTipIcon.Warning);
            if (!string.IsNullOrWhiteSpace(initialQuery))
            {
                var form = new ModernLookupForm(settings, dictionaries);
                // The lookup waits for Shown so that the window is on screen before the
                // asynchronous work starts. A null capture means there is no selection context.
                form.Shown += async delegate { await form.LookupAsync(initialQuery, null); };
                form.Show();
            }
        }

        void BeginCapturedLookup()
        {
            // The flag is cleared in finally as soon as the form is shown, not when its lookup
            // finishes.
            if (lookupBusy) return;
            lookupBusy = true;
            try
            {
                var capture = SelectionCapture.Capture();
                if (capture == null || string.IsNullOrWhiteSpace(capture.Text))
                {
                    tray.ShowBalloonTip(2500, "LexiBridge", "No selected text was found. Select a word, then press " + settings.HotkeyText + ".", ToolTipIcon.Info);
                    return;
                }
                var form = new ModernLookupForm(settings, dictionaries);
                form.Shown += async delegate { await form.LookupAsync(capture.Text, capture); };
                form.Show();
            }
            finally { lookupBusy = false; }
        }

        void OpenDictionary()
        {
            var form = new ModernLookupForm(settings, dictionaries);
            form.Show();
            form.Activate();
        }

        void OpenSettings()
        {
            using (var form = new SettingsForm(settings))
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // SettingsForm edits the shared settings object in place, so the hotkey is
                    // re-registered from those values. The tray text is updated even if
                    // registration fails.
                    var ok = hotkeyWindow.Configure(settings.HotkeyModifiers, settings.HotkeyKey);
                    tray.Text = "LexiBridge — " + settings.HotkeyText;
                    if (!ok)
                        MessageBox.Show(
                            settings.HotkeyText + " could not be registered. It may be in use by another application.",
                            "LexiBridge", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
        }

        protected override void ExitThreadCore()
        {
            // Hiding the icon before disposing it stops a stale icon from lingering in the
            // notification area.
            tray.Visible = false;
            tray.Dispose();
            hotkeyWindow.Dispose();
            base.ExitThreadCore();
        }
    }
}
