/*
 * Provides a criteria function and the non-persistent PivotedMeasurements object it reads from.
 * GetMeasurementProperty takes a PivotedMeasurements, a measurement type identifier and a member
 * name. It finds the MeasurementType by Identifier, takes the first Measurement of that type among
 * the item test's AllMeasurements, and returns that measurement's member value by name.
 * PivotedMeasurements wraps one ItemTest. Its static PrepareProperties adds a type-info member for
 * each identified property type row in the database, so those members exist only after it has run
 * against the types info.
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
using Brinerix.Module.Measurements;

namespace Brinerix.Module.Helpers
{
    public class GetMeasurementProperty : ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.All; }
        }

        public string Description
        {
            get { return "Get property value given PivotedMeasurements, measurement identifier and property name"; }
        }

        public int MaxOperandCount
        {
            get { return 3; }
        }

        public int MinOperandCount
        {
            get { return 3; }
        }

        public string Name
        {
            get { return "GetMeasurementProperty"; }
        }

        /// <summary>
        /// Example: (pm, "T1", "Value") finds the MeasurementType with Identifier "T1". It then
        /// takes the first measurement of that type in pm.ItemTest.AllMeasurements and returns its
        /// "Value" member through GetMemberValue.
        /// </summary>
        public object Evaluate(params object[] operands)
        {
            if (operands[0] is PivotedMeasurements && operands[1] is string && operands[2] is string)
            {
                PivotedMeasurements pivotedMeasurements = (PivotedMeasurements)operands[0];
                string identifier = (string)operands[1];
                string measurementProperty = (string)operands[2];

                // An unknown identifier throws. A known identifier with no matching measurement on
                // this item test falls through and returns null.
                MeasurementType measurementType = new XPQuery<MeasurementType>(pivotedMeasurements.Session).Where(mt => mt.Identifier == identifier).FirstOrDefault();
                if (measurementType == null)
                    throw new InvalidOperationException(string.Format("'{0}' does not exist in {1}!", identifier, Name));

                Measurement measurement = pivotedMeasurements.ItemTest.AllMeasurements.Where(m => m.MeasurementType == measurementType).FirstOrDefault();
                if (measurement != null)
                    return measurement.GetMemberValue(measurementProperty);
            }
            return null;
        }

        /// <summary>
        /// Exactly three operands are accepted, matching MinOperandCount and MaxOperandCount.
        /// </summary>
        public bool IsValidOperandCount(int count)
        {
            return count == 3;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            switch (operandIndex)
            {
                case 0:
                    return type == typeof(PivotedMeasurements);
                case 1:
                    return type == typeof(string);
                case 2:
                    return type == typeof(string);
            }
            return false;
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(object);
        }
    }

    /// <summary>
    /// NonPersistent means no table backs this class. An instance is built from a session and an
    /// ItemTest and passed as the first operand of both functions.
    /// </summary>
    [NonPersistent]
    public class PivotedMeasurements : XPObject
    {
        public ItemTest ItemTest { get; set; }
        public PivotedMeasurements(Session session, ItemTest itemTest) : base(session) { ItemTest = itemTest; }

        /// <summary>
        /// Returns the identifier, name and .NET type name of every property type whose Identifier
        /// is neither null nor empty. NETType is read as a type name for Type.GetType.
        /// </summary>
        const string propertiesSql = 
@"
SELECT Identifier, Name, DataType.NETType
FROM PropertyType 
    INNER JOIN DataType ON PropertyType.DataType = dbo.DataType.DataTypeID
    WHERE (Identifier <> N'') AND (Identifier IS NOT NULL)
";
        /// <summary>
        /// Looks up the connection string named "ConnectionString" and returns without adding
        /// members if it is missing or empty.
        /// </summary>
        public static void PrepareProperties(ITypesInfo typesInfo)
        {
            ITypeInfo typeInfo = typesInfo.FindTypeInfo(typeof(PivotedMeasurements));

            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString"]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString)) return;

            // Adds a 10-second connection timeout only when none is given. For example,
            // "Server=s;Database=d" becomes "Server=s;Database=d;Connection Timeout=10".
            var cs = connectionString.Contains("Connection Timeout=") ? connectionString : connectionString + ";Connection Timeout=10";

            using (var cn = new System.Data.SqlClient.SqlConnection(cs))
            {
                // Open sits outside the try, so a failure to connect propagates to the caller,
                // while errors during the query are caught below.
                cn.Open();
                using (var cmd = new System.Data.SqlClient.SqlCommand(propertiesSql, cn))
                {
                    // Any exception while executing or reading ends the loop with no error raised.
                    // Members created before it remain on the type info.
                    try
                    {
                        // CloseConnection closes the connection when the reader is disposed, in
                        // addition to the outer using.
                        using (var dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                        {
                            while (dr.Read())
                            {
                                string identifier = (string)dr["Identifier"];
                                string type = (string)dr["NETType"];
                                // Identifiers that already exist as members are skipped, so
                                // running this more than once does not add duplicates. Otherwise
                                // the member gets the type named in NETType, for example
                                // "System.Double" gives a double member.
                                if (typeInfo.FindMember(identifier) == null)
                                {
                                    typeInfo.CreateMember(identifier, Type.GetType(type));
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

        }
    }
}
