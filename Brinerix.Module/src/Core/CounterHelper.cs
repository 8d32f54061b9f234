/*
 * Hooks an XPO object space so that each new IAutoCounter object gets its number during save,
 * inside an explicit transaction on the session. The first qualifying ObjectSaving event opens the
 * transaction, and every Counter update in that save runs inside it. A Committed event commits
 * that transaction and a RollingBack event rolls it back, so the counter increments are kept or
 * undone together with the save. A set of objects already numbered stops any object from being
 * numbered twice within one transaction.
 */
using System;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using System.Collections.Generic;
using DevExpress.ExpressApp.Xpo;

namespace Brinerix.Module.Core
{
    public class CounterHelper : IDisposable
    {
        private IObjectSpace objectSpace;
        /// <summary>
        /// True between ExplicitBeginTransaction and the matching commit or rollback, so that only
        /// one explicit transaction is opened for each save.
        /// </summary>
        private bool inTransaction;
        /// <summary>
        /// Created lazily on the first save event and set back to null whenever the transaction
        /// ends.
        /// </summary>
        private HashSet<Object> alreadyTouchedObjects;
        public CounterHelper(IObjectSpace objectSpace)
        {
            ObjectSpace = objectSpace;
        }

        /// <summary>
        /// Setting this subscribes the handlers for the new object space.
        /// </summary>
        public IObjectSpace ObjectSpace
        {
            get
            {
                return objectSpace;
            }
            set
            {
                objectSpace = value;
                Subscribe();
            }
        }
        public void Subscribe()
        {
            if (ObjectSpace != null)
            {
                ObjectSpace.Committed += ObjectSpace_Committed;
                ObjectSpace.ObjectSaving += ObjectSpace_ObjectSaving;
                ObjectSpace.RollingBack += ObjectSpace_RollingBack;
            }
        }
        public void Unsubscribe()
        {
            ObjectSpace.ObjectSaving -= ObjectSpace_ObjectSaving;
            ObjectSpace.RollingBack -= ObjectSpace_RollingBack;
            ObjectSpace.Committed -= ObjectSpace_Committed;
        }
        /// <summary>
        /// Clears the cache after setting ObjectSpace to null; because ObjectSpace is null, the
        /// setter's Subscribe call adds no handlers.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
            ObjectSpace = null;
            ClearCache();
        }
        private void ObjectSpace_Committed(object sender, EventArgs e)
        {
            CommitExplicitTransaction();
        }
        private void ObjectSpace_RollingBack(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RollbackExplicitTransaction();
        }
        private void ObjectSpace_ObjectSaving(object sender, ObjectManipulatingEventArgs e)
        {
            try
            {
                if (alreadyTouchedObjects == null)
                {
                    alreadyTouchedObjects = new HashSet<Object>();
                }
                // Only new IAutoCounter objects that have not yet been numbered in this
                // transaction are handled; existing objects keep their numbers.
                if (e.Object is IAutoCounter && ObjectSpace.IsNewObject(e.Object) && !alreadyTouchedObjects.Contains(e.Object))
                {
                    if (!inTransaction)
                    {
                        ((XPObjectSpace)ObjectSpace).Session.ExplicitBeginTransaction();
                        inTransaction = true;
                    }
                    string autoNumberPropertyName = ((IAutoCounter)e.Object).AutoNumberPropertyName;
                    Counter.Generate((XPBaseObject)e.Object, autoNumberPropertyName);
                    alreadyTouchedObjects.Add(e.Object);
                }
            }
            catch
            {
                RollbackExplicitTransaction();
                throw;
            }
        }
        private void CommitExplicitTransaction()
        {
            if (inTransaction)
            {
                // The cache is cleared before committing so that the next save starts with an
                // empty set.
                ClearCache();
                ((XPObjectSpace)ObjectSpace).Session.ExplicitCommitTransaction();
                inTransaction = false;
            }
        }
        private void RollbackExplicitTransaction()
        {
            if (inTransaction)
            {
                ClearCache();
                ((XPObjectSpace)ObjectSpace).Session.ExplicitRollbackTransaction();
                inTransaction = false;
            }
        }
        private void ClearCache()
        {
            if (alreadyTouchedObjects != null)
            {
                alreadyTouchedObjects.Clear();
                alreadyTouchedObjects = null;
            }
        }

    }
}
