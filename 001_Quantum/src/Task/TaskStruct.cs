namespace Quantum.Task {
  using System;

  /// <summary>
  /// One node of the task graph, in the unmanaged task table of <see cref="TaskContext"/>.
  /// </summary>
  internal unsafe struct TaskStruct {
    public const int MAX_CHILDREN = 32;

    public int       Id;
    public int       Callback;
    public void*     Arg;
    public int       ItemsCount;
    public int       SlicesCount;
    public bool      MainThread;
    public bool      Root;
    public int       ParentsCount;
    public AtomicInt ParentsDone;
    public AtomicInt State;
    public AtomicInt SlicesTaken;
    public AtomicInt SlicesDone;
    public int       ChildrenCount;
    public fixed int Children[MAX_CHILDREN];

    public void AddChild(int taskId) {
      if (ChildrenCount == MAX_CHILDREN) {
        throw new InvalidOperationException("Too many tasks depend on one task");
      }
      Children[ChildrenCount++] = taskId;
    }

    /// <summary>
    /// Items are spread over the slices as in TaskContext.SlicePerThread: the first
    /// ItemsCount % SlicesCount slices get one item more.
    /// </summary>
    public void GetSlice(int slice, out int start, out int count) {
      var size     = ItemsCount / SlicesCount;
      var leftover = ItemsCount % SlicesCount;
      start = slice * size + Math.Min(slice, leftover);
      count = size + (slice < leftover ? 1 : 0);
    }
  }
}
