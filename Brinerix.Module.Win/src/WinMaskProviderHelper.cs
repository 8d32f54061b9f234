/*
 * Maps a MaskInfo's value type to WinForms editors. GetRepositoryItem builds a grid cell editor,
 * GetEditor picks a detail property editor type, and GetMaskType picks the mask kind for
 * string-based cell editors. DateTime, bool, string, decimal and the integer types, each also
 * nullable, get matching editors. Any other type falls back to a string cell editor and to the
 * generic detail property editor type.
 */
#pragma warning disable 1591
using System;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace Brinerix.Module
{
    public static class WinMaskProviderHelper
    {
        /// <summary>
        /// With no mask text the result is None, whatever the type. With mask text, dates give
        /// DateTime, strings give RegEx and every other type gives Numeric; for example, a double
        /// with "0.00" gives Numeric.
        /// </summary>
        public static MaskType GetMaskType(MaskInfo mask)
        {
            if (!string.IsNullOrEmpty(mask.Mask))
            {
                if (mask.Type == typeof(DateTime) || mask.Type == typeof(DateTime?))
                    return MaskType.DateTime;
                else if (mask.Type == typeof(string))
                    return MaskType.RegEx;
                else
                    return MaskType.Numeric;
            }

            return MaskType.None;
        }


        public static RepositoryItem GetRepositoryItem(MaskInfo mask)
        {
            RepositoryItem repositoryItem;

            if (mask.Type == typeof(DateTime) || mask.Type == typeof(DateTime?))
            {
                // The date mask is set both on the item's EditMask and on its Mask settings,
                // together with the DateTime mask type.
                repositoryItem = new RepositoryItemDateEdit() { EditMask = mask.Mask };
                ((RepositoryItemDateEdit)repositoryItem).Mask.MaskType = MaskType.DateTime;
                ((RepositoryItemDateEdit)repositoryItem).Mask.EditMask = mask.Mask;
            }
            else if (mask.Type == typeof(bool) || mask.Type == typeof(bool?))
            {
                repositoryItem = new RepositoryItemCheckEdit();
            }
            else if (mask.Type == typeof(string))
            {
                if (mask.Lookups != null && mask.Lookups.Count > 0)
                {
                    // Strings with lookups get a lookup list bound to the lookup values instead of
                    // a masked box, so the string mask step below does not apply to them.
                    repositoryItem = new RepositoryItemLookUpEdit { DataSource = mask.Lookups, NullText = null };
                }
                else
                {
                    repositoryItem = new RepositoryItemStringEdit();
                }
            }
            else if (mask.Type == typeof(decimal) || mask.Type == typeof(decimal?))
            {
                // Without mask text, decimals use "N2", a number with two decimal places.
                repositoryItem = new RepositoryItemDecimalEdit();
                ((RepositoryItemDecimalEdit)repositoryItem).Mask.EditMask = string.IsNullOrEmpty(mask.Mask) ? "N2" : mask.Mask;
            }
            else if (mask.Type == typeof(int) || mask.Type == typeof(int?) ||
                     mask.Type == typeof(uint) || mask.Type == typeof(uint?) ||
                     mask.Type == typeof(long) || mask.Type == typeof(long?) ||
                     mask.Type == typeof(ulong) || mask.Type == typeof(ulong?))
            {
                // Without mask text, the integer types use "D", whole numbers only.
                repositoryItem = new RepositoryItemIntegerEdit();
                ((RepositoryItemIntegerEdit)repositoryItem).Mask.EditMask = string.IsNullOrEmpty(mask.Mask) ? "D" : mask.Mask;
            }
            else
            {
                // Unmatched types, such as double or Guid, become string editors, and GetMaskType
                // below then gives them a mask kind.
                repositoryItem = new RepositoryItemStringEdit();
            }

            // Covers plain string editors from both the string branch and the fallback branch. The
            // mask kind comes from GetMaskType, so without mask text it is None.
            if (repositoryItem is RepositoryItemStringEdit)
            {
                ((RepositoryItemStringEdit)repositoryItem).Mask.MaskType = GetMaskType(mask);
                ((RepositoryItemStringEdit)repositoryItem).Mask.EditMask = mask.Mask;
            }
            // The read-only flag applies to every kind of item built above.
            repositoryItem.ReadOnly = mask.ReadOnly;

            return repositoryItem;
        }


        public static Type GetEditor(MaskInfo mask)
        {
            // This is returned when no type branch matches, for example for double or Guid.
            Type editorType = typeof(DevExpress.ExpressApp.Editors.DetailPropertyEditor);

            if (mask.Type == typeof(DateTime) || mask.Type == typeof(DateTime?))
            {
                editorType = typeof(DevExpress.ExpressApp.Win.Editors.DatePropertyEditor);
            }
            else if (mask.Type == typeof(bool) || mask.Type == typeof(bool?))
            {
                editorType = typeof(DevExpress.ExpressApp.Win.Editors.BooleanPropertyEditor);
            }
            else if (mask.Type == typeof(string))
            {
                editorType = typeof(DevExpress.ExpressApp.Win.Editors.StringPropertyEditor);
            }
            else if (mask.Type == typeof(decimal) || mask.Type == typeof(decimal?))
            {
                editorType = typeof(DevExpress.ExpressApp.Win.Editors.DecimalPropertyEditor);
            }
            else if (mask.Type == typeof(int) || mask.Type == typeof(int?) ||
                     mask.Type == typeof(uint) || mask.Type == typeof(uint?) ||
                     mask.Type == typeof(long) || mask.Type == typeof(long?) ||
                     mask.Type == typeof(ulong) || mask.Type == typeof(ulong?))
            {
                editorType = typeof(DevExpress.ExpressApp.Win.Editors.IntegerPropertyEditor);
            }

            return editorType;
        }


    }
}
