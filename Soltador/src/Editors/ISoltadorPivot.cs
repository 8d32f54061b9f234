namespace Soltador.Editors {
    /// <summary>
    /// Business classes that carry this marker get their list views shown by the pivot list editor.
    /// </summary>
    public interface ISoltadorPivot {
    }

    /// <summary>
    /// Marks a list editor that pivots collections into columns.
    /// </summary>
    public interface ISoltadorPivotEditor {
    }
}
