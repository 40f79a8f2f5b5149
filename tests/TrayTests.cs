using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace LexiBridge.Tests
{
    public class TrayTests
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int RegisterWindowMessage(string name);

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr handle, int message, IntPtr wParam, IntPtr lParam);

        [Fact]
        public void TrayHoldsTheHotkeyUntilExit()
        {
            Ui.Prepare();
            var context = new TrayContext();
            var other = new HotkeyWindow(0);
            // Taken: this is what makes the tray warn by balloon.
            try { Assert.False(other.Configure(3, Keys.L)); }
            finally { Ui.IgnoringMonoDestroyFault(context.ExitThread); }
            Assert.True(other.Configure(3, Keys.L));
            Ui.IgnoringMonoDestroyFault(other.Dispose);
        }

        [Fact]
        public void LookupArgumentOpensTheWindowOnItsResults()
        {
            Ui.Prepare();
            var context = new TrayContext("books");
            try
            {
                var form = Application.OpenForms.OfType<ModernLookupForm>().Last();
                Ui.WaitFor(() => Ui.Texts(form).Contains("Open English WordNet"));
                Assert.Contains(Ui.Texts(form), text => text.StartsWith("Headword: book"));
                form.Close();
            }
            finally { Ui.IgnoringMonoDestroyFault(context.ExitThread); }
        }

        [Fact]
        public void ActivationMessageOfASecondLaunchReachesTheRunningCopy()
        {
            Ui.Prepare();
            int message = RegisterWindowMessage("LexiBridge.Activate.v1");
            var window = new HotkeyWindow(message);
            bool activated = false;
            window.ActivationRequested += delegate { activated = true; };
            Assert.True(PostMessage(new IntPtr(0xffff), message, IntPtr.Zero, IntPtr.Zero));
            Ui.WaitFor(() => activated);
            Ui.IgnoringMonoDestroyFault(window.Dispose);
        }

        [Fact]
        public void CaptureWithNothingSelectedFindsNoTextAndPutsTheClipboardBack()
        {
            Ui.Prepare();
            Clipboard.SetText("earlier text");
            var capture = SelectionCapture.Capture();
            Assert.True(string.IsNullOrWhiteSpace(capture.Text));
            Assert.Equal("earlier text", Clipboard.GetText());
        }
    }
}
