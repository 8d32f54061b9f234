/*
 * Converts mask-typed values to and from invariant-culture strings with the TypeConverter
 * registered for MaskInfo.Type. In both directions, a missing type, null or empty input, or a
 * failed conversion returns null instead of throwing.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.Editors;

namespace Brinerix {
    #region MaskProviderHelper
    public static class MaskProviderHelper
    {
        public static object ValueFromStorage(Brinerix.Module.MaskInfo mask, string storageValue)
        {
            if(mask.Type != null)
            {
                TypeConverter conv = TypeDescriptor.GetConverter(mask.Type);
                try
                {
                    // With a decimal type, "1.5" becomes 1.5m; an empty string is treated as
                    // having no value.
                    if(!string.IsNullOrEmpty(storageValue))
                    {
                        return conv.ConvertFromInvariantString(storageValue);
                    }
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        public static string ValueToStorage(Brinerix.Module.MaskInfo mask, object value)
        {
            if(mask.Type != null && value != null)
            {
                TypeConverter conv = TypeDescriptor.GetConverter(mask.Type);
                try
                {
                    // Invariant culture keeps the stored text the same for every user locale, so
                    // ValueFromStorage can read it back.
                    return conv.ConvertToInvariantString(value);
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }
    }
    #endregion
}
