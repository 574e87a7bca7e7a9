namespace Quantum {
  /// <summary>
  /// Marker for the unmanaged structs the frame stores as entity components.
  /// </summary>
  public interface IComponent {
  }
}
