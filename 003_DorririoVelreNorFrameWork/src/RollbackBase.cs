/*
 * Gives derived classes snapshot-based transactions over their public instance properties.
 * StartTransaction records each property's current value, and for properties whose type implements
 * IRollback it also starts a nested transaction on the object the property holds.
 * RollbackTransaction writes the recorded values back and rolls the nested objects back, while
 * CommitTransaction only commits the nested objects. A non-null _Properties marks a pending
 * transaction, so Start must come before Commit or Rollback, and a second Start throws.
 */
using System;
using System.Collections;
using System.Reflection;


namespace Dorririo.VelreNor.FrameWork
{
    public class RollbackBase : IRollback
    {
        private Hashtable _Properties;
        private Hashtable _IRollbacks;

        public RollbackBase()
        {
        }
        //--------------------------------------------------------------------------------------------------------------
        ~RollbackBase()
        {
            // A transaction still pending when the object is finalized is rolled back, not
            // committed.
            if (_Properties != null)
                RollbackTransaction();
        }
        //--------------------------------------------------------------------------------------------------------------
        public void StartTransaction()
        {
            if (_Properties != null)
                throw new Exception("Transaction pending");

            _Properties = new Hashtable();
            _IRollbacks = new Hashtable();

            // The interface is matched by its name, and matching properties go to _IRollbacks so
            // that their held objects manage their own rollback.
            foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
                if (p.PropertyType.GetInterface("IRollback") == null)
                    _Properties.Add(p, p.GetValue(this, null));
                else
                {
                    _IRollbacks.Add(p, p.GetValue(this, null));
                    (p.GetValue(this, null) as IRollback).StartTransaction();
                }
        }
        //--------------------------------------------------------------------------------------------------------------
        public void CommitTransaction()
        {
            if (_Properties == null)
                throw new Exception("No Transaction started");

            foreach (PropertyInfo p in _IRollbacks.Keys)
                (_IRollbacks[p] as IRollback).CommitTransaction();

            _Properties = null;
            _IRollbacks = null;
        }
        //--------------------------------------------------------------------------------------------------------------
        public void RollbackTransaction()
        {
            if (_Properties == null)
                throw new Exception("No Transaction started");

            // Only properties with a public setter are restored; read-only ones are recorded but
            // skipped.
            foreach (PropertyInfo p in _Properties.Keys)
                if (p.GetSetMethod() != null)
                    p.SetValue(this, _Properties[p], null);

            foreach (PropertyInfo p in _IRollbacks.Keys)
                (_IRollbacks[p] as IRollback).RollbackTransaction();

            _Properties = null;
            _IRollbacks = null;
        }
        //--------------------------------------------------------------------------------------------------------------
    }
}
