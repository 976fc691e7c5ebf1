/*
 * Stores objects in a growable array and uses each object's slot as its id. Add pops a free slot
 * from a stack, writes it into the object's InnerIndex and returns it. RemoveAt clears the slot
 * and pushes it back, and Expand doubles the array when no slot is free.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 带栈索引的固定数组容器
/// 注意：
/// 1 存储的对象需要实现IIndexData
/// 2 索引值 Index 是该对象在索引数组中存储的位置
/// 3 返回的索引值 Index 可当作对象的id
/// 4 使用RemoveAt将节点移除数组，索引值 Index 将被回收。
/// </summary>
public class IndexObjectContainer
{
    private int m_curCapacity = 64;//目前容量
    private IIndexData[] m_array;//索引数组
    /// <summary>
    /// Slots come back last-pushed-first, so the first Add on a new container returns 63, and a
    /// slot freed by RemoveAt is the next one handed out.
    /// </summary>
    private Stack<int> m_stack=new Stack<int>();//空闲索引栈
    public IEnumerable<IIndexData> Iterator { get => GetIterator(); }

    public IndexObjectContainer()
    {
        m_array = new IIndexData[m_curCapacity];
        for (int i = 0; i < m_curCapacity; i++)
        {
            m_stack.Push(i);
        }
    }

    public IEnumerable<IIndexData> GetIterator()
    {
        for (int i = 0; i < m_array.Length; i++)
        {
            if (m_array[i]!=null)
                yield return m_array[i];
        }
    }
    
    public IIndexData GetGameObject(int id)
    {
        return m_array[id];
    }
    public int Add(IIndexData t)
    {
        if (m_stack.Count==0)
        {
            Expand();
        }
        var idx = m_stack.Pop();
        m_array[idx] = t;
        t.InnerIndex = idx;
        return idx;
    }
    public void RemoveAt(int index)
    {
        m_array[index] = null;
        m_stack.Push(index);
    }
    private void Expand()//扩容算法：当前capacity 2倍
    {
         
        AdapterSvrS0.Shell.LogWarning_Debug(LogType.Log_Other, 0, "IndexObjectContainer Expand");
        // Old slots are copied to the same positions so existing ids stay valid; then the new
        // upper half is pushed, so growing from 64 to 128 makes the next Add return 127.
        IIndexData[] newarr = new IIndexData[m_curCapacity*2];
        for (int i = 0; i < m_curCapacity; i++)
        {
            newarr[i] = m_array[i];
        }
        for (int i = 0; i < m_curCapacity; i++)
        {
            m_stack.Push(i+ m_curCapacity);
        }
        m_array = newarr;
        m_curCapacity *= 2;
    }
}

/// <summary>
/// An object kept in an IndexObjectContainer: InnerIndex is its slot there.
/// </summary>
public interface IIndexData
{
    int InnerIndex { get; set; }
}
