using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace LexiBridge.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DialogRefusesABadHotkeyAndSavesWhatLoadReadsBack()
        {
            string ini = Ui.Prepare();
            using (var form = new SettingsForm(new AppSettings()))
            {
                form.Show();
                var controls = Ui.All(form).ToList();
                var hotkey = controls.OfType<TextBox>().First(box => box.Text == "Ctrl+Alt+L");
                var save = controls.OfType<Button>().First(button => button.Text == "Save");
                hotkey.Text = "Ctrl+Nothing";
                // The refusal is a message box; a timer answers it from inside its loop.
                var timer = new Timer { Interval = 200, Enabled = true };
                timer.Tick += delegate { foreach (var box in Application.OpenForms.Cast<Form>().Where(open => open.Text == "Invalid hotkey").ToList()) box.Close(); };
                save.PerformClick();
                timer.Dispose();
                Assert.False(File.Exists(ini));

                hotkey.Text = "Ctrl+Shift+K";
                controls.OfType<CheckBox>().First(box => box.Text == "Lane (offline)").Checked = false;
                controls.OfType<CheckBox>().First(box => box.Text == "Launch at sign-in").Checked = true;
                controls.OfType<TextBox>().First(box => box.Text.StartsWith("wordnet,")).Text = "awn, freedict-ar-en, freedict, arramooz";
                controls.OfType<ComboBox>().First().SelectedItem = "Dark";
                controls.OfType<NumericUpDown>().First().Value = 15;
                save.PerformClick();
            }
            var loaded = AppSettings.Load();
            Assert.Equal("Ctrl+Shift+K", loaded.HotkeyText);
            Assert.False(loaded.LaneEnabled);
            Assert.Equal("awn,freedict-ar-en,freedict,arramooz", loaded.ProviderOrder);
            Assert.Equal("Dark", loaded.Theme);
            Assert.Equal(15f, loaded.FontSize);
            using (var run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.EndsWith("LexiBridge.exe\" --startup", (string)run.GetValue("LexiBridge"));
            loaded.StartWithWindows = false;
            loaded.ApplyStartup();
        }
    }
}
