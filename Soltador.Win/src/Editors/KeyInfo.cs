/*
 * Pairs a stored string value with the text shown for it.
 */
namespace Soltador.Win.Editors {
    internal struct KeyInfo {
        public KeyInfo(string value, string display)
            : this() {
            Value = value;
            Display = display;
        }

        public string Value { get; set; }
        public string Display { get; set; }
    }
}
