/*
 * Pools arrays of 34 int-to-bool dictionaries. Init pre-fills the stack up to a size, and Alloc
 * pops an array or builds a new one when the stack is empty. Free clears every dictionary and
 * pushes the array back for reuse.
 */
using System.Collections.Generic;

namespace Quantum
{
  public class TriggeredSetPool
  {
    private Stack<Dictionary<int, bool>[]> _triggeredPool = new Stack<Dictionary<int, bool>[]>();

    public void Init(int size)
    {
      while (_triggeredPool.Count < size) {
        _triggeredPool.Push(CreateNew());
      }
    }

    public Dictionary<int, bool>[] Alloc()
    {
      var set = _triggeredPool.Count > 0 ? _triggeredPool.Pop() : CreateNew();
      return set;
    }

    public void Free(Dictionary<int, bool>[] set)
    {
      // A null array is ignored and never enters the pool.
      if (set != null) {
        // Clears exactly 34 entries, matching the size CreateNew allocates.
        for (var i = 0; i < 34; i++)
        {
          set[i].Clear();
        }
        _triggeredPool.Push(set);
      }
    }

    private Dictionary<int,bool>[] CreateNew()
    {
      var newSet = new Dictionary<int,bool>[34];
      for (var i = 0; i < 34; i++)
      {
        newSet[i] = new Dictionary<int, bool>();
      }
      return newSet;
    }
  }
}
