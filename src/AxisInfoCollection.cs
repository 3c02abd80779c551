using System;
using System.Threading;
using System.Collections.Generic;

/// <summary>
/// The namespace contains classes for motion control and motion supervision.
/// </summary>
namespace DRAVEVIO.Robotics.Dcl.Motion
{
  /// <summary>
  /// Provides a synchronized generic list class for holding AxisInfo elements. Thread safe.
  /// </summary>
  /// <remarks>
  /// Inherits generic List class.
  /// </remarks>
  public class AxisInfoCollection : List<AxisInfo>
  {
    /// <summary>
    /// Cached lock object, resolved on first use of SyncRoot and then kept for the life of the
    /// collection.
    /// </summary>
    private object _syncRootObj;

    private object SyncRoot
    {
      get  // no set accessor, read-only
      {
        if (_syncRootObj == null)
        {
          try
          {
            // List<T> exposes its SyncRoot only through the non-generic ICollection interface, so
            // the cast is required.
            _syncRootObj = ((System.Collections.ICollection) this).SyncRoot;
          }
          catch (Exception e)
          {
            // If the list's own SyncRoot cannot be obtained, a private object is used, so every
            // later lock still shares one object.
            _syncRootObj = new Object();
            ExceptionHelp.TraceHandledSystemExceptions(this, "SyncRoot", e, " Failed to get SyncRoot object. Own object created! ");
          }
        }

        return _syncRootObj; 
      }
    }

    /// <summary> 
    /// Gets the element at the specified index. 
    /// </summary>
    /// <param name="index">
    /// The index of the axis element to get.
    /// </param> 
    /// <returns>
    /// A reference to the requested element in memory.
    /// </returns>
    public new AxisInfo this[int index]
    {
      // Only reads go through this indexer, and they take the same lock as the writers. Writes
      // through a List<AxisInfo> reference reach the base indexer.
      get  
      {
        // Stays null when the index is out of range, so null is returned unless GenerateException
        // throws.
        AxisInfo axisData = default(AxisInfo); 
        try
        {
          lock (SyncRoot)
          {
            axisData = base[index];
          }
        }
        catch (Exception e) 
        { 
          ExceptionHelp.GenerateException(this, "AxisInfo::Get", e); 
        }

        return axisData;
      }
    }

    /// <summary>
    /// Adds an object to the end of the vector. 
    /// </summary>
    /// <param name="item">
    /// The AxisInfo object to be added to the end of the vector. 
    /// </param>
    public new void Add(AxisInfo item)
    {
      try
      {
        // Every mutating wrapper locks the same SyncRoot, so two writers on this instance never
        // change the list at once.
        lock (SyncRoot)
        {
          base.Add(item);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.ReThrowException(this, "Add", e);
      }
    }

    /// <summary>
    /// Adds the elements of a Collection to the end of the current AxisInfoCollection. 
    /// </summary>
    /// <param name="collection">
    /// Collection whose elements should be added to the end of the AxisInfoCollection collection.
    /// </param>
    /// <example>This sample shows how to use the AddRange method.
    /// <code>AxisInfoCollection axisInfoCollection = new AxisInfoCollection();
    /// 
    /// // Create a second collection holding AxisInfo objects, and 
    /// // add the second collection to the list.
    /// AxisInfoCollection tmpCollection = new AxisInfoCollection();
    /// axisInfoCollection.AddRange(tmpCollection);
    /// </code>
    /// </example>
    public new void AddRange(IEnumerable<AxisInfo> collection)
    {
      try
      {
        lock (SyncRoot)
        {
          base.AddRange(collection);
        }
      }
      catch (Exception e)
      {
        // An empty method name is passed here, unlike the other wrappers.
        ExceptionHelp.ReThrowException(this, "", e);
      }
    }

    /// <summary>
    /// Removes all elements from the AxisInfoCollection.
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
      catch (Exception e)
      {
        ExceptionHelp.ReThrowException(this, "Clear", e);
      }
    }

    /// <summary>
    /// Inserts an element into the AxisInfoCollection at the specified index. 
    /// </summary>
    /// <param name="index">
    /// The zero-based index at where the item should be inserted. 
    /// </param>
    /// <param name="item">
    /// The AxisInfo item to insert. 
    /// </param>
    public new void Insert(int index, AxisInfo item)
    {
      try
      {
        lock (SyncRoot)
        {
          base.Insert(index, item);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.ReThrowException(this, "Insert", e);
      }
    }

    /// <summary>
    /// Removes the first occurrence of the specified element.
    /// </summary>
    /// <param name="item">
    /// The AxisInfo object to remove from the AxisInfoCollection. 
    /// </param>
    /// <returns>
    /// true if item is found in the AxisInfoCollection, otherwise false.
    /// </returns>
    public new bool Remove(AxisInfo item)
    {
      try
      {
        lock (SyncRoot)
        {
          // The return inside the lock releases it before the value leaves the method.
          return base.Remove(item);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.ReThrowException(this, "Remove", e);
      }

      // Reached only when ReThrowException returns without throwing.
      return false;
    }

    /// <summary>
    /// Removes an element at the specified index.
    /// </summary>
    /// <param name="index">
    /// The zero-based index of the item to remove. 
    /// </param>
    public new void RemoveAt(int index)
    {
      try
      {
        lock (SyncRoot)
        {
          base.RemoveAt(index);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.ReThrowException(this, "RemoveAt", e);
      }
    }

    /// <summary>
    /// Removes a range of elements from the AxisInfoCollection.
    /// </summary>
    /// <param name="index">
    /// The zero-based starting index of the range of elements to remove. 
    /// </param>
    /// <param name="count">
    /// The number of elements to remove.
    /// </param> 
    public new void RemoveRange(int index, int count)
    {
      try
      {
        lock (SyncRoot)
        {
          base.RemoveRange(index, count);
        }
      }
      catch (Exception e)
      { 
        ExceptionHelp.ReThrowException(this, "RemoveRange", e); 
      }
    }
  }
}
