/*
 * Criteria-language function named "GetItemOnTestProperty" that takes a PivotedMeasurements object
 * and a property type name. It returns the Value of the matching item property on that object's
 * ItemTest. It looks up the ItemPropertyType by Name in the object's own session and throws if no
 * type has that name. It returns null when the operand types do not match or when the item test
 * has no property of that type.
 */
using System;
using System.Linq;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using Brinerix.Module.Items;

namespace Brinerix.Module.Helpers
{
    public class GetItemOnTestProperty : ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.All; }
        }

        public string Description
        {
            get { return "Get Value of item on test property given PivotedMeasurements and property name"; }
        }

        public int MaxOperandCount
        {
            get { return 2; }
        }

        public int MinOperandCount
        {
            get { return 2; }
        }

        public string Name
        {
            get { return "GetItemOnTestProperty"; }
        }

        /// <summary>
        /// Example: with operands (pm, "Color"), the query finds the ItemPropertyType named
        /// "Color". It then scans pm.ItemTest.ItemProperties for an entry whose Property is that
        /// type and returns that entry's Value.
        /// </summary>
        public object Evaluate(params object[] operands)
        {
            if (operands[0] is PivotedMeasurements && operands[1] is string)
            {
                PivotedMeasurements pivotedMeasurements = (PivotedMeasurements)operands[0];
                string identifier = (string)operands[1];

                // If several property types share the name, FirstOrDefault uses the first row the
                // query returns.
                ItemPropertyType propertyType = new XPQuery<ItemPropertyType>(pivotedMeasurements.Session).Where(itemPropertyType => itemPropertyType.Name == identifier).FirstOrDefault();
                if (propertyType == null)
                    throw new InvalidOperationException(string.Format("'{0}' does not exist in {1}!", identifier, Name));

                ItemOnTestProperty itemOnTestProperty = pivotedMeasurements.ItemTest.ItemProperties.Where(ip => ip.Property == propertyType).FirstOrDefault();
                if (itemOnTestProperty != null)
                    return itemOnTestProperty.Value;
            }
            return null;
        }

        /// <summary>
        /// Exactly two operands are accepted, matching MinOperandCount and MaxOperandCount.
        /// </summary>
        public bool IsValidOperandCount(int count)
        {
            return count == 2;
        }

        /// <summary>
        /// Operand 0 must be exactly PivotedMeasurements and operand 1 exactly string; any other
        /// index is rejected.
        /// </summary>
        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            switch (operandIndex)
            {
                case 0:
                    return type == typeof(PivotedMeasurements);
                case 1:
                    return type == typeof(string);
            }
            return false;
        }

        /// <summary>
        /// The result is declared as object because the returned Value's type depends on the
        /// property.
        /// </summary>
        public Type ResultType(params Type[] operands)
        {
            return typeof(object);
        }
    }
}
