using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the settings folder, the clipboard and the global hotkey.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LexiBridge.Tests
{
    static class Ui
    {
        public static string DataDirectory { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"); } }

        /// <summary>
        /// Points AppSettings.SettingsDirectory (LocalApplicationData under Mono) at a new empty
        /// folder and lets awaits in forms resume on this thread, as in the program's message loop.
        /// </summary>
        public static string Prepare()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            string folder = Path.Combine(Path.GetTempPath(), "lexibridge-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return Path.Combine(folder, "LexiBridge", "settings.ini");
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var inner in All(child)) yield return inner;
            }
        }

        public static List<string> Texts(Control parent) { return All(parent).Select(c => c.Text).ToList(); }

        /// <summary>
        /// Mono's X11 driver throws InvalidCastException when a NativeWindow that is no control,
        /// such as HotkeyWindow, destroys its handle; the hotkey is released before that.
        /// </summary>
        public static void IgnoringMonoDestroyFault(Action action)
        {
            try { action(); }
            catch (InvalidCastException) { }
        }

        /// <summary>
        /// Runs the message loop until the condition holds, for at most ten seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.True(condition());
        }
    }
}
