namespace Brinerix.Module
{
    /// <summary>
    /// Marks classes whose list views pivot PropertyType-keyed collections, so each pivot column
    /// gets the editor of its property type.
    /// </summary>
    public interface IPivotedPropertyMaskProvider
    {
    }
}
