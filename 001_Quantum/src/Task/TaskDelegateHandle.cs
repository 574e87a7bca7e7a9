namespace Quantum.Task {
  /// <summary>
  /// Identifies a delegate registered with <see cref="TaskContext.RegisterDelegate"/>. Id 0 means
  /// not registered yet.
  /// </summary>
  public struct TaskDelegateHandle {
    public readonly int Id;

    public bool IsValid => Id > 0;

    public TaskDelegateHandle(int id) {
      Id = id;
    }
  }
}
