using System.Collections.Generic;

namespace BeldaRel.Core.Collections
{
    public class ConcurrentCircularList<T>
    {
        private readonly List<T> items;
        private int currentItem;
        private readonly object itemLock = new object();

        public ConcurrentCircularList()
        {
            items = new List<T>();
            currentItem = 0;
        }

        // Use this method when you need to initialize the items in the list.
        public void Set(IEnumerable<T> list)
        {
            lock (itemLock)
            {
                items.Clear();
                if (list != null) items.AddRange(list);
            }
        }

        // Get the next item from the list.
        // This will lock the internal data while fetching the next item.
        // and calculate the next item and update the internal currentItem.
        public T GetNext()
        {
            lock (itemLock)
            {
                if (items.Count == 0) return default(T);

                currentItem += 1;
                if (currentItem >= items.Count)
                    currentItem = 0;
                return items[currentItem];
            }
        }
    }
}
