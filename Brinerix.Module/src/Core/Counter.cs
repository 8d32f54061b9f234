/*
 * Gives new persistent objects sequential numbers from a Counter table that holds one row for each
 * counter type. Generate increments the row matching the company's test-number prefix through raw
 * SQL, creates that row starting at 1 if it does not exist, and writes the result, with the prefix
 * when the company is set to use it, into a named string property. CounterViewController attaches
 * a CounterHelper to root views that are not nested, and that helper calls Generate while objects
 * are being saved.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;

namespace Brinerix.Module.Core
{
    [NavigationItem("Types")]
    [ImageName("BO_List")]
    public class Counter : BaseObject // Inherit from a different class to provide a custom primary key, concurrency and deletion behavior, etc. (https://documentation.devexpress.com/eXpressAppFramework/clsDevExpressExpressAppBaseObjecttopic.aspx).
    {
        /// <summary>
        /// This is the key Generate uses to look up a counter row; it holds the company's
        /// TestNumberPrefix, or an empty string when there is none.
        /// </summary>
        private string type;
        [Size(254)]
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                SetPropertyValue(nameof(Type), ref type, value);
            }
        }
        /// <summary>
        /// The most recent number handed out for this Type, increased by the raw SQL in Generate.
        /// </summary>
        private int lastGeneratedNumber;
        public int LastGeneratedNumber
        {
            get
            {
                return lastGeneratedNumber;
            }
            set
            {
                SetPropertyValue(nameof(LastGeneratedNumber), ref lastGeneratedNumber, value);
            }
        }
        public Counter(Session session) : base(session) { }

        /// <summary>
        /// Total number of tries Generate makes when it hits a LockingException before it rethrows.
        /// </summary>
        const int maxIdGenerationAttemptsCounter = 7;
        /// <summary>
        /// Does nothing when the property name is empty or the property already has a value, so a
        /// number is never overwritten. The object must implement IFilteredByCompany, because the
        /// counter key and the number format come from its company's Config.
        /// </summary>
        public static void Generate(XPBaseObject persistentObject, string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                return;
            }
            if (!String.IsNullOrEmpty((string)persistentObject.GetMemberValue(propertyName)))
            {
                return;
            }
            if (!(persistentObject is IFilteredByCompany)) throw new ArgumentException($"Invalid argument - {nameof(persistentObject)} must be {nameof(IFilteredByCompany)}", nameof(persistentObject));
            Company company = (persistentObject as IFilteredByCompany).Company;
            Session session = persistentObject.Session;
            string typeOfCounter = company.Config.TestNumberPrefix ?? "";
            // HOLDLOCK keeps the lock on the counter row until the surrounding transaction ends,
            // and the OUTPUT clause returns the new value in the same statement. If no row matches
            // the type, the query returns no value.
            string sql = "update dbo.Counter with (holdlock) SET LastGeneratedNumber += 1 " +
                "output inserted.LastGeneratedNumber where Type = @p0 and GCRecord is null";
            for (int i = 1; ; i++)
            {
                try
                {
                    int? id = (int?)session.ExecuteScalar(sql, new QueryParameterCollection(new OperandValue(typeOfCounter)));
                    // No matching row: inserts a new one already set to 1 and uses 1 as the
                    // number.
                    if (id == null)
                    {
                        session.ExecuteNonQuery("insert into dbo.Counter(Oid, Type, LastGeneratedNumber) values(newid(), @p0, 1)", new QueryParameterCollection(new OperandValue(typeOfCounter)));
                        id = 1;
                    }
                    // For example, with prefix "T" and UsePrefixInFormat set, counter value 42
                    // gives "T42"; without that setting it gives "42".
                    string testNumber = company.Config.UsePrefixInFormat ? $"{company.Config.TestNumberPrefix}{id.Value}" : id.Value.ToString();
                    persistentObject.SetMemberValue(propertyName, testNumber);
                }
                catch (LockingException)
                {
                    // Tries 1 through 6 retry after a LockingException; the seventh failure is
                    // rethrown to the caller.
                    if (i < maxIdGenerationAttemptsCounter)
                    {
                        continue;
                    }
                    throw;
                }
                // Reached only after a number has been stored, which ends the retry loop.
                break;
            }

        }
    }

    public class CounterViewController : ViewController
    {

        private CounterHelper counterHelper;

        public CounterViewController()
            : base()
        {
        }

        protected override void OnDeactivated()
        {
            if (counterHelper != null) counterHelper.Unsubscribe();
            base.OnDeactivated();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Nested object spaces and non-root views are skipped, so numbering is attached to the
            // root view's object space.
            if (!(ObjectSpace is INestedObjectSpace) && View.IsRoot)
            {
                counterHelper = new CounterHelper(View.ObjectSpace);
            }
        }

    }

}
