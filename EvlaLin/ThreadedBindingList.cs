using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace EvlaLin
{
    /// <summary>
    /// A thread safe generic BindingList. 
    /// </summary>
    public class ThreadedBindingList<T> : BindingList<T>
    {
        /// <summary>
        /// When this is null, every operation and event runs on the calling thread.
        /// </summary>
        private SynchronizationContext ctx;

        /// <summary>
        /// The SynchronizationContext that the object should execute events on.
        /// </summary>
        public SynchronizationContext SynchronizationContext
        {
            get { return ctx; }
            set { ctx = value; }
        }

        /// <summary>
        /// Sends message to clear items
        /// </summary>
        protected override void ClearItems()
        {
            if (ctx == null)
            {
                BaseClearItems();
                return;
            }

            // Send is synchronous: the caller blocks until the clear has run on the context's
            // thread.
            ctx.Send(new SendOrPostCallback(delegate { BaseClearItems(); }), null);
        }

        private void BaseClearItems()
        {
            base.ClearItems();
        }

        /// <summary>
        /// Sends message What is happening when you add a new item
        /// </summary>
        /// <param name="e"></param>
        protected override void OnAddingNew(AddingNewEventArgs e)
        {
            if (ctx == null)
            {
                BaseAddingNew(e);
                return;
            }

      
              // Only clearing, adding-new and list-changed notifications are marshalled. Inserts
              // and removes run on the caller's thread, and only their events go through the
              // context.
              SynchronizationContext.Send(new SendOrPostCallback(delegate { BaseAddingNew(e);}),null);
            
        }

        private void BaseAddingNew(AddingNewEventArgs e)
        {
            base.OnAddingNew(e);
        }

        /// <summary>
        /// Sends message when ebents are changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (ctx == null)
            {
                BaseListChanged(e);
                return;
            }
       
            ctx.Send(new SendOrPostCallback(delegate { BaseListChanged(e); }), null);
               
            
        }

        private void BaseListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
        }

        /// <summary>
        /// Sorts the items in the list.
        /// </summary>
        public void Sort()
        {
            sort(null, null);
        }

        /// <summary>
        /// Sorts the items in the list using the specified IComparer instance.
        /// </summary>
        /// <param name="p_Comparer"> The IComparer instance to be used for the sort.</param>
        public void Sort(IComparer<T> p_Comparer)
        {
            sort(p_Comparer, null);
        }

        /// <summary>
        /// Sorts the list based on a Comparison delegate.
        /// </summary>
        /// <param name="p_Comparison"> The Comparison delegate that defines the sort order.</param>
        public void Sort(Comparison<T> p_Comparison)
        {
            sort(null, p_Comparison);
        }
        /// <summary>
        /// Sorting method that supports both IComparer and Comparison delegate.
        /// </summary>
        private void sort(IComparer<T> p_Comparer, Comparison<T> p_Comparison)
        {
            // Sorts a copy and then rebuilds the list. A null comparer uses the default comparer
            // for T, which throws if T cannot be compared.
            List<T> items = new List<T>();
            foreach(var it in this.Items)
            {
                items.Add(it);
            }
            if (p_Comparison == null)
            {
                items.Sort(p_Comparer);
            }
            else
            {
                
                items.Sort(p_Comparison);
            }
            bool raiseEvents = RaiseListChangedEvents;
            // Events are off while rebuilding, so bound controls get no per-item Clear or Add
            // notifications.
            RaiseListChangedEvents = false;
            try
            {
                ClearItems();
                items.ForEach(delegate(T item) { base.Add(item); });
            }
            finally
            {
                // The finally block restores the flag even if a re-add throws. ResetBindings then
                // raises a single Reset, but only if events were on before.
                RaiseListChangedEvents = raiseEvents;
                ResetBindings();
            }
        }
    }
}
