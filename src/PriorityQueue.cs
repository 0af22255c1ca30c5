using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Smallest priority first; equal priorities leave in the order they came.
/// </summary>
public class PriorityQueue<T> : IEnumerable<T>
{
    private readonly List<KeyValuePair<int, T>> m_items = new List<KeyValuePair<int, T>>();

    public int Count
    {
        get { return m_items.Count; }
    }

    public void Enqueue(T item, int priority)
    {
        // After the last entry of the same or a smaller priority.
        int index = m_items.FindLastIndex(p => p.Key <= priority) + 1;
        m_items.Insert(index, new KeyValuePair<int, T>(priority, item));
    }

    /// <summary>
    /// The default value (null for a class) when the queue is empty.
    /// </summary>
    public T Peek()
    {
        return m_items.Count == 0 ? default(T) : m_items[0].Value;
    }

    public T Dequeue()
    {
        T item = Peek();
        if (m_items.Count > 0)
        {
            m_items.RemoveAt(0);
        }
        return item;
    }

    public void RemoveAll(Predicate<T> match)
    {
        m_items.RemoveAll(p => match(p.Value));
    }

    public IEnumerator<T> GetEnumerator()
    {
        foreach (var p in m_items)
        {
            yield return p.Value;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
