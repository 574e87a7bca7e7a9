namespace Quantum.Task {
  /// <summary>
  /// A task added to the current frame's graph. Tasks run once every task they depend on is done.
  /// </summary>
  public unsafe struct TaskHandle {
    internal TaskStruct* _task;

    internal TaskHandle(TaskStruct* task) {
      _task = task;
    }

    /// <summary>
    /// This task will not start before the dependency is done. An invalid dependency adds nothing,
    /// so a task left without any is reported by TaskContext.EndFrame and skipped.
    /// </summary>
    public void AddDependency(TaskHandle dependency) {
      if (_task == null || dependency._task == null) {
        return;
      }
      dependency._task->AddChild(_task->Id);
      _task->ParentsCount++;
    }
  }
}
