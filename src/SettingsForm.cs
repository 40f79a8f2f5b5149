/*
 * Edits an AppSettings instance in place. The constructor copies each setting into a control in a
 * two-column table, one row per setting. SaveClicked checks the hotkey first, then writes every
 * control back, fills defaults for a blank provider order or Arabic font, and saves. The form
 * closes with OK only after Save succeeds, and HotkeyChanged records whether the parsed hotkey
 * differs from the stored one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LexiBridge
{
    public sealed class SettingsForm : Form
    {
        private readonly AppSettings settings;
        private TextBox hotkey, arabicFont, providerOrder;
        private CheckBox startup, wordnet, freedictEn, awn, freedictAr, lane, arramooz, arEn, arAr, links;
        private NumericUpDown fontSize;
        private ComboBox theme;
        /// <summary>
        /// Set only in SaveClicked after the hotkey parses, so it stays false if the dialog is
        /// cancelled or the combination is unchanged.
        /// </summary>
        public bool HotkeyChanged;

        public SettingsForm(AppSettings settings)
        {
            // The caller's settings object is kept by reference and written to only in
            // SaveClicked.
            this.settings = settings;
            AutoScaleMode = AutoScaleMode.Dpi;
            Text = "LexiBridge Settings";
            Icon = Program.AppIcon;
            Width = 540;
            Height = 640;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            // RowCount 17 covers rows 0–14 for the labelled settings, row 15 for the hint and row
            // 16 for the buttons.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 2, RowCount = 17, AutoSize = true };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58));
            hotkey = new TextBox { Text = settings.HotkeyText, Dock = DockStyle.Fill };
            startup = new CheckBox { Text = "Launch at sign-in", Checked = settings.StartWithWindows, AutoSize = true };
            wordnet = new CheckBox { Text = "Open English WordNet 2025", Checked = settings.WordNetEnabled, AutoSize = true };
            freedictEn = new CheckBox { Text = "FreeDict English → Arabic", Checked = settings.FreeDictEnabled, AutoSize = true };
            awn = new CheckBox { Text = "Arabic WordNet 4.1", Checked = settings.ArabicWordNetEnabled, AutoSize = true };
            freedictAr = new CheckBox { Text = "FreeDict Arabic → English", Checked = settings.FreeDictArabicEnabled, AutoSize = true };
            lane = new CheckBox { Text = "Lane (offline)", Checked = settings.LaneEnabled, AutoSize = true };
            arramooz = new CheckBox { Text = "Arramooz morphology", Checked = settings.ArramoozEnabled, AutoSize = true };
            arEn = new CheckBox { Text = "Arabic → English starter", Checked = settings.ArabicEnglishEnabled, AutoSize = true };
            arAr = new CheckBox { Text = "Arabic → Arabic starter", Checked = settings.ArabicArabicEnabled, AutoSize = true };
            links = new CheckBox { Text = "Show Web Search", Checked = settings.OnlineLinksEnabled, AutoSize = true };
            // The stored FontSize must lie between 8 and 20, because NumericUpDown throws when
            // Value is set outside Minimum..Maximum.
            fontSize = new NumericUpDown { Minimum = 8, Maximum = 20, DecimalPlaces = 1, Increment = 0.5M, Value = (decimal)settings.FontSize };
            arabicFont = new TextBox { Text = settings.ArabicFont, Dock = DockStyle.Fill };
            theme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            theme.Items.AddRange(new object[] { "System", "Light", "Dark" });
            // SelectedItem matches by equality, so a stored theme that is not in the list leaves
            // SelectedIndex at -1, and the next line falls back to System.
            theme.SelectedItem = settings.Theme;
            if (theme.SelectedIndex < 0) theme.SelectedIndex = 0;
            providerOrder = new TextBox { Text = settings.ProviderOrder, Dock = DockStyle.Fill };

            Add(table, "Global hotkey", hotkey, 0);
            Add(table, "Windows startup", startup, 1);
            Add(table, "English definitions", wordnet, 2);
            Add(table, "English → Arabic", freedictEn, 3);
            Add(table, "Modern Arabic", awn, 4);
            Add(table, "Arabic → English", freedictAr, 5);
            Add(table, "Classical Arabic-English", lane, 6);
            Add(table, "Arabic morphology", arramooz, 7);
            Add(table, "Arabic-English starter", arEn, 8);
            Add(table, "Arabic-Arabic starter", arAr, 9);
            Add(table, "Online providers", links, 10);
            Add(table, "Provider order", providerOrder, 11);
            Add(table, "Theme", theme, 12);
            Add(table, "Entry text size", fontSize, 13);
            Add(table, "Arabic font", arabicFont, 14);
            // A MaximumSize of width 480 and height 0 makes the auto-sized label wrap instead of
            // widening the table.
            var hint = new Label { Text = "Order IDs: wordnet, freedict, awn, freedict-ar-en, lane, arramooz, ar-en, ar-ar. Arabic WordNet translations are AI-assisted.", AutoSize = true, MaximumSize = new Size(480, 0), ForeColor = Color.DimGray };
            table.Controls.Add(hint, 0, 15); table.SetColumnSpan(hint, 2);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            // DialogResult.None keeps Save from closing the form on its own, so a rejected hotkey
            // or a failed save leaves the dialog open; SaveClicked sets OK itself.
            var save = new Button { Text = "Save", DialogResult = DialogResult.None };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            save.Click += SaveClicked;
            buttons.Controls.Add(save); buttons.Controls.Add(cancel);
            table.Controls.Add(buttons, 0, 16); table.SetColumnSpan(buttons, 2);
            // Enter triggers Save and Escape triggers Cancel.
            Controls.Add(table); AcceptButton = save; CancelButton = cancel;
        }

        /// <summary>
        /// Puts a left-anchored caption in column 0 and the control in column 1 of the given row.
        /// </summary>
        private static void Add(TableLayoutPanel table, string label, Control control, int row)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            table.Controls.Add(control, 1, row);
        }

        private void SaveClicked(object sender, EventArgs e)
        {
            uint modifiers; Keys key;
            // The hotkey is checked before any field is copied, so a bad entry returns early and
            // leaves every setting unchanged.
            if (!AppSettings.TryParseHotkey(hotkey.Text, out modifiers, out key))
            {
                MessageBox.Show("Use a combination such as Ctrl+Alt+L.", "Invalid hotkey", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Compared before overwriting: for example, changing Ctrl+Alt+L to Ctrl+Alt+K keeps
            // the modifiers equal but changes the key, so HotkeyChanged becomes true.
            HotkeyChanged = modifiers != settings.HotkeyModifiers || key != settings.HotkeyKey;
            settings.HotkeyModifiers = modifiers; settings.HotkeyKey = key;
            settings.StartWithWindows = startup.Checked;
            settings.WordNetEnabled = wordnet.Checked; settings.FreeDictEnabled = freedictEn.Checked; settings.ArabicWordNetEnabled = awn.Checked;
            settings.FreeDictArabicEnabled = freedictAr.Checked; settings.LaneEnabled = lane.Checked; settings.ArramoozEnabled = arramooz.Checked;
            settings.ArabicEnglishEnabled = arEn.Checked; settings.ArabicArabicEnabled = arAr.Checked;
            // A blank provider order resets to the default list of eight ids; otherwise spaces are
            // removed, so "wordnet, awn" is stored as "wordnet,awn".
            settings.OnlineLinksEnabled = links.Checked; settings.ProviderOrder = string.IsNullOrWhiteSpace(providerOrder.Text) ? "wordnet,freedict,awn,freedict-ar-en,lane,arramooz,ar-en,ar-ar" : providerOrder.Text.Replace(" ", "");
            // SelectedItem cannot be null here because the constructor forced an index of at least
            // 0 and the list allows no typed text; a blank Arabic font falls back to Segoe UI.
            settings.Theme = theme.SelectedItem.ToString(); settings.FontSize = (float)fontSize.Value; settings.ArabicFont = string.IsNullOrWhiteSpace(arabicFont.Text) ? "Segoe UI" : arabicFont.Text.Trim();
            // Save runs after every field has been copied; on success the form closes with OK, and
            // on an exception the message is shown and the dialog stays open.
            try { settings.Save(); DialogResult = DialogResult.OK; Close(); }
            catch (Exception ex) { MessageBox.Show("Settings could not be saved: " + ex.Message); }
        }
    }
}
