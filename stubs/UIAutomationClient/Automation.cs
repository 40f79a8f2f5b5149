// Stand-in for Windows' UI Automation (UIAutomationClient), which Mono does not ship. It holds only
// the members that SelectionCapture calls. No element here offers a TextPattern, so a capture goes
// on to the clipboard.
namespace System.Windows.Automation
{
    public sealed class AutomationPattern
    {
    }

    public sealed class AutomationElement
    {
        /// <summary>
        /// The element with the keyboard focus; this stand-in sees no other application's elements.
        /// </summary>
        public static AutomationElement FocusedElement { get { return new AutomationElement(); } }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = null;
            return false;
        }
    }

    public sealed class TextPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        public TextPatternRange[] GetSelection() { return new TextPatternRange[0]; }
    }

    public sealed class TextPatternRange
    {
        public string GetText(int maxLength) { return ""; }
    }
}
