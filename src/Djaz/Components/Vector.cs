/*
 * Wraps an ArrayList behind index-based methods for adding, inserting, removing, reading and
 * copying elements. An index out of range throws from the ArrayList.
 */
using System;
using System.Collections;

namespace Djaz.Components
{
    public class Vector
    {
        private ArrayList list;

        public Vector() { list = new ArrayList(); }

        public Vector(int capacity) { list = new ArrayList(capacity); }

        public void addElement(object o) { list.Add(o); }

        /// <summary>
        /// Insertion takes the element first and the index second, the reverse order of
        /// ArrayList.Insert.
        /// </summary>
        public void insertElementAt(object o, int index) { list.Insert(index, o); }

        public void removeElementAt(int index) { list.RemoveAt(index); }

        public void removeAllElements() { list.Clear(); }

        public object elementAt(int index) { return list[index]; }

        public int size() { return list.Count; }

        public int indexOf(object o) { return list.IndexOf(o); }

        public void copyInto(Array array) { list.CopyTo(array); }

        public void trimToSize() { list.TrimToSize(); }
    }
}
