/*
 * A fixed-size FIFO ring buffer. Items are written at the tail index and read from the head index,
 * and both wrap modulo capacity. The count tells full from empty, since head equals tail in both
 * cases. Enqueue and Dequeue throw on full or empty input, and their Try forms return false
 * instead. Enumeration and CopyTo walk count items from the head, oldest first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CircularQueue<T> : System.Collections.ICollection, ICollection<T>
{
    private T[] m_buffer;
    private int m_nHead;
    private int m_nTail;
    private int m_nCapacity;
    private int m_nCount;

    /// <summary>
    /// Capacity is fixed for the queue's life. With zero, the queue is both empty and full, and
    /// Enqueue stops at the full check before any modulo.
    /// </summary>
    public CircularQueue(int nCapacity)
    {
        m_buffer = new T[nCapacity];
        m_nHead = 0;
        m_nTail = 0;
        m_nCapacity = nCapacity;
        m_nCount = 0;
    }

    bool ICollection<T>.IsReadOnly
    {
        get { return false; }
    }

    void ICollection<T>.Add(T item)
    {
        Enqueue(item);
    }

    bool ICollection<T>.Remove(T item)
    {
        return false;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    bool System.Collections.ICollection.IsSynchronized
    {
        get { return false; }
    }

    object System.Collections.ICollection.SyncRoot
    {
        get { return this; }
    }

    void System.Collections.ICollection.CopyTo(System.Array array, int nIndex)
    {
        // The untyped array is cast to T[], so an array of any other element type throws an
        // InvalidCastException.
        CopyTo((T[])array, nIndex);
    }

    public int Capacity
    {
        get { return m_nCapacity; }
    }

    public int Count
    {
        get { return m_nCount; }
    }

    public bool Empty
    {
        get { return (m_nCount == 0); }
    }

    public bool Full
    {
        get { return (m_nCount == m_nCapacity); }
    }

    public void Enqueue(T item)
    {
        if (m_nCount == m_nCapacity)
        {
            throw new System.InvalidOperationException("Buffer full");
        }
        m_buffer[m_nTail] = item;
        // Wraps the tail: with capacity 3 and tail 2, (2+1)%3 gives 0.
        m_nTail = (m_nTail + 1) % m_nCapacity;
        m_nCount++;
    }

    public bool TryEnqueue(T item)
    {
        if (m_nCount == m_nCapacity)
        {
            return false;
        }
        m_buffer[m_nTail] = item;
        m_nTail = (m_nTail + 1) % m_nCapacity;
        m_nCount++;
        return true;
    }

    public T Dequeue()
    {
        if (m_nCount == 0)
        {
            throw new System.InvalidOperationException("Buffer empty");
        }
        T tRemoved = m_buffer[m_nHead];
        // Advances the head the same way; the slot keeps its old value until a later Enqueue
        // overwrites it.
        m_nHead = (m_nHead + 1) % m_nCapacity;
        m_nCount--;
        return tRemoved;
    }

    public bool TryDequeue(ref T item)
    {
        if (m_nCount == 0)
        {
            return false;
        }
        T tRemoved = m_buffer[m_nHead];
        m_nHead = (m_nHead + 1) % m_nCapacity;
        m_nCount--;

        item = tRemoved;

        return true;
    }

    public bool Contains(T item)
    {
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;

        int nIndex = m_nHead;
        int i = 0;
        // Scans at most count slots from the head, and i stops at the first match, so i < count
        // means found. With capacity 4, head 3 and count 2, slots 3 then 0 are checked.
        while (i < m_nCount && (!comparer.Equals(m_buffer[nIndex], item)))
        {
            i++;
            nIndex = (nIndex + 1) % m_nCapacity;
        }

        return (i < m_nCount);
    }

    public void Clear()
    {
        // Only the indices and count are reset; old slots are overwritten by later Enqueue calls.
        m_nHead = m_nTail = m_nCount = 0;
    }

    public IEnumerator<T> GetEnumerator()
    {
        int nIndex = m_nHead;
        for (int i = 0; i < m_nCount; i++)
        {
            yield return m_buffer[nIndex];
            nIndex = (nIndex + 1) % m_nCapacity;
        }
    }

    public void CopyTo(T[] array)
    {
        CopyTo(array, 0);
    }

    public void CopyTo(T[] array, int nIndex)
    {
        CopyTo(array, nIndex, m_nCount);
    }

    public void CopyTo(T[] array, int nIndex, int nCount)
    {
        // Copies the oldest nCount items into array starting at nIndex; the array's bounds are
        // left to normal indexing.
        if (nCount > m_nCount)
        {
            throw new ArgumentOutOfRangeException("Count", "Insufficient items in queue");
        }

        int nBufferIndex = m_nHead;
        for (int i = 0; i < nCount; i++)
        {
            array[nIndex] = m_buffer[nBufferIndex];
            nIndex++;
            nBufferIndex = (nBufferIndex + 1) % m_nCapacity;
        }
    }
}
