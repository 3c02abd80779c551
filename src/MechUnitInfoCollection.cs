using System;
using System.Collections.Generic;
using System.Threading;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    /// <summary>
    /// A MechUnitInfoCollection class is used to collect MechUnitInfo structs.
    /// </summary>
    /// <remarks>
    /// MechUnitInfoCollection implements all access methods from List<MechUnitInfo> in a
    /// thread safe manner.
    /// </remarks>
    public class MechUnitInfoCollection : List<MechUnitInfo>
    {
        /// <summary>
        /// Created lazily by SyncRoot and then shared by every locking method of this collection.
        /// </summary>
        private object _syncRootObj;

        private object SyncRoot
        {
            get
            {
                if (_syncRootObj == null)
                {
                    try
                    {
                        // The list's own ICollection.SyncRoot is preferred so that code locking
                        // through that interface uses the same lock as this class.
                        _syncRootObj = ((System.Collections.ICollection)this).SyncRoot;
                    }
                    catch (Exception ex)
                    {
                        // Fallback lock, so that locking still works if the list refuses to give a
                        // SyncRoot.
                        _syncRootObj = new object();
                        ExceptionHelp.TraceHandledSystemExceptions(this, "SyncRoot", ex,
                                                                  " Failed to get SyncRoot object. Own object created! ");
                    }
                }
                return _syncRootObj;
            }
        }

        /// <summary>
        /// Gets the MechUnitInfo struct at the specified index.
        /// </summary>
        /// <param name="index">The index of the MechUnitInfo.</param>
        public new MechUnitInfo this[int index]
        {
            // Reads take the same lock as the methods that change the list.
            get
            {
                MechUnitInfo ret = new MechUnitInfo();
                try
                {
                    // An out-of-range index ends up in the catch; if the helper does not throw, a
                    // default MechUnitInfo is returned.
                    lock (SyncRoot)
                    {
                        ret = base[index];
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "this[int index]", ex);
                }
                return ret;
            }
        }

        #region Collection-methods

        /// <summary>
        /// Adds an object to the end of the List. Thread-safe.
        /// </summary>
        /// <param name="item">The object to be added to the end of the list.</param>
        public new void Add(MechUnitInfo item)
        {
            try
            {
                lock (SyncRoot)
                {
                    base.Add(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.ReThrowException(this, "Add", ex);
            }
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the List. Thread-safe.
        /// </summary>
        /// <param name="collection">The collection whose elements should be added to the end of the list.</param>
        public new void AddRange(IEnumerable<MechUnitInfo> collection)
        {
            try
            {
                lock (SyncRoot)
                {
                    base.AddRange(collection);
                }
            }
            catch (Exception ex)
            {
                // The method name passed here is empty, unlike in the other wrappers.
                ExceptionHelp.ReThrowException(this, "", ex);
            }
        }

        /// <summary>
        /// Removes all elements from the List. Thread-safe.
        /// </summary>
        public new void Clear()
        {
            try
            {
                lock (SyncRoot)
                {
                    base.Clear();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.ReThrowException(this, "Clear", ex);
            }
        }

        /// <summary>
        /// Inserts an element into the List at the specified index. Thread-safe.
        /// </summary>
        /// <param name="index">The index to insert.</param>
        /// <param name="item">The object to be inserted.</param>
        public new void Insert(int index, MechUnitInfo item)
        {
            try
            {
                lock (SyncRoot)
                {
                    base.Insert(index, item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.ReThrowException(this, "Insert", ex);
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the List. Thread-safe.
        /// </summary>
        /// <param name="item">The object to remove.</param>
        public new bool Remove(MechUnitInfo item)
        {
            try
            {
                lock (SyncRoot)
                {
                    // The return inside the lock releases the lock before the value reaches the
                    // caller.
                    return base.Remove(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.ReThrowException(this, "Remove", ex);
            }
            // Reached only when removal failed and the helper did not throw.
            return false;
        }

        /// <summary>
        /// Removes the element at the specified index of the List. Thread-safe.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        public new void RemoveAt(int index)
        {
            try
            {
                lock (SyncRoot)
                {
                    base.RemoveAt(index);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.ReThrowException(this, "RemoveAt", ex);
            }
        }

        /// <summary>
        /// Removes a range of elements from the List. Thread-safe.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range of elements to remove.</param>
        /// <param name="count">The number of elements to remove.</param>
        public new void RemoveRange(int index, int count)
        {
            try
            {
                lock (SyncRoot)
                {
                    base.RemoveRange(index, count);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.ReThrowException(this, "RemoveRange", ex);
            }
        }

        #endregion
    }
}
