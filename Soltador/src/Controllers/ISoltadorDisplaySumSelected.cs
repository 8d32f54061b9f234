namespace Soltador.Controllers {
    /// <summary>
    /// Business classes that carry this marker get total summaries of the selected rows only.
    /// </summary>
    public interface ISoltadorDisplaySumSelected {
    }
}
