/*
 * Holds captured selection text, the capture method and a warning, as three public fields.
 */
namespace LexiBridge {
    public sealed class SelectionCaptureResult {
        public string Text;
        public string Method;
        public string Warning;
    }
}
