namespace Quantum.Task {
  /// <summary>
  /// Hands out the slices made by TaskContext.SlicePerThread. With a shared indexer every slice goes
  /// to exactly one of the threads that call Next; without one, Next walks all slices in order.
  /// </summary>
  public unsafe struct TaskSlicer {
    AtomicInt* _indexer;
    TaskSlice* _slices;
    int        _count;
    int        _next;

    public TaskSlicer(AtomicInt* indexer, TaskSlice* slices, int count) {
      _indexer = indexer;
      _slices  = slices;
      _count   = count;
      _next    = 0;
    }

    public bool Next(out TaskSlice slice) {
      var index = _indexer != null ? _indexer->IncrementPost() : _next++;
      if (index < _count) {
        slice = _slices[index];
        return true;
      }
      slice = default;
      return false;
    }
  }
}
