namespace Quantum {
  /// <summary>
  /// Marker for the serializable prototype classes that materialize into frame data.
  /// </summary>
  public interface IPrototype {
  }
}
