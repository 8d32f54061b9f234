/*
 * Holds one editor alias constant, whose value is its own name.
 */
namespace Soltador.Editors {
    public class SoltadorEditorAliases {
        public const string DateTimeEditor = "DateTimeEditor";
    }
}
