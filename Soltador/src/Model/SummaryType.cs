namespace Soltador.Model {
    /// <summary>
    /// Custom gives a pivot column a custom total summary.
    /// </summary>
    public enum SummaryType {
        None,
        Custom
    }
}
