using System;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// Growable LIFO stack backed by an array; Count is also the index of the next free slot.
    /// </summary>
    public class ArrayStack<T>
    {
        private T[] array;
        private int index; // keeps track of where next pushed element goes

        public ArrayStack()
            : this(16) {} // default initial capacity: 16 elements

        public ArrayStack(int size)
        {
            array = new T[size];
        }

        public int Count
        {
            get { return index; }
        }

        public bool IsEmpty
        {
            get { return index <= 0; }
        }

        public T Push(T value)
        {
            // Doubles capacity until there is room; Math.Max lets a zero-size stack grow to 1,
            // then 2, 4, ...
            while (index >= array.Length)
            {
                // allocate a new array of twice the current size
                T[] bigger = array;
                array = new T[Math.Max(array.Length * 2, 1)];

                // copy the original stack elements into the new array
                for (int i = 0; i < bigger.Length; i++)
                {
                    array[i] = bigger[i];
                }
            }

            array[index++] = value;
            return value;
        }

        public T Pop()
        {
            if (index <= 0)
            {
                throw new InvalidOperationException(GetType() + " is empty");
            }
            // The finally runs after the return value is read, so the popped slot is cleared
            // without losing the value.
            try
            {
                return array[--index];
            }
            finally
            {
                // tricky: clear out the reference so we don't have a leak
                array[index] = default(T);
            }
        }

        public void Clear()
        {
            while (index > 0)
            {
                array[--index] = default(T);
            }
            index = 0;
        }

        public T Peek()
        {
            if (index <= 0)
            {
                throw new InvalidOperationException(GetType() + " is empty");
            }
            return array[index - 1];
        }

        // DEBUG
        public T DebugGet(int i)
        {
            return array[i];
        }
    }
}
