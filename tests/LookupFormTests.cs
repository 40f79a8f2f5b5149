using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LexiBridge.Tests
{
    public class LookupFormTests
    {
        [Fact]
        public void BlankQueryLooksNothingUpAndSaysSo()
        {
            Ui.Prepare();
            var settings = new AppSettings();
            using (var form = new ModernLookupForm(settings, new DictionaryCoordinator(Ui.DataDirectory, settings)))
            {
                var lookup = form.LookupAsync("   ", null);
                Ui.WaitFor(() => lookup.IsCompleted);
                Assert.Contains("Type a word to look up.", Ui.Texts(form));
                Assert.DoesNotContain(Ui.Texts(form), text => text.Contains("Headword"));
            }
        }

        [Fact]
        public void WindowFollowsTheSettingsAndKeepsBookmarksAndSize()
        {
            string ini = Ui.Prepare();
            var settings = new AppSettings { Theme = "Dark", FontSize = 15, ArabicFont = "DejaVu Serif", OnlineLinksEnabled = false };
            var form = new ModernLookupForm(settings, new DictionaryCoordinator(Ui.DataDirectory, settings));
            form.Show();
            var lookup = form.LookupAsync("أقلام", null);
            Ui.WaitFor(() => lookup.IsCompleted);
            var entries = Ui.All(form).OfType<Label>().Where(label => label.Text.StartsWith("المدخل")).ToList();
            Assert.NotEmpty(entries);
            Assert.All(entries, entry =>
            {
                Assert.Equal(RightToLeft.Yes, entry.RightToLeft);
                Assert.Equal(15f, entry.Font.Size);
                Assert.Equal("DejaVu Serif", entry.Font.Name);
            });
            Assert.True(form.BackColor.GetBrightness() < .3f);
            Assert.DoesNotContain(Ui.All(form).OfType<LinkLabel>(), link => link.Visible);

            Ui.All(form).OfType<Button>().First(button => button.Text == "Bookmark").PerformClick();
            Assert.Contains("Bookmarks=أقلام", File.ReadAllLines(ini));
            form.Size = new Size(900, 700);
            form.Close();
            var loaded = AppSettings.Load();
            using (var next = new ModernLookupForm(loaded, new DictionaryCoordinator(Ui.DataDirectory, loaded)))
            {
                Assert.Contains("أقلام", Ui.All(next).OfType<ComboBox>().Single().Items.Cast<string>());
                Assert.InRange(next.Width, 899, 900);
                Assert.InRange(next.Height, 699, 700);
            }
        }
    }
}
