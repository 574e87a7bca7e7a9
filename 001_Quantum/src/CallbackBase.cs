namespace Quantum {
  using Photon.Deterministic;

  /// <summary>
  /// Defines the base type for a callback. 
  /// </summary>
  public abstract class CallbackBase : IDispatchable {
    /// <summary>
    /// Gets the <see cref="Callbacks.Id"/> of this callback.
    /// </summary>
    public readonly int      ID;

    /// <summary>
    /// Exposes the simulation in which the callback can be handled in.
    /// </summary>
    public IDeterministicGame Game { get; set; }

    /// <summary>
    /// Initializes the <see cref="CallbackBase"/> with an <see cref="Callbacks.Id"/>.
    /// </summary>
    /// <param name="id">The <see cref="Callbacks.Id"/> of the callback.</param>
    public CallbackBase(int id, IDeterministicGame game) {
      // ID is fixed at construction, while Game has a public setter and can be replaced later.
      ID   = id;
      Game = game;
    }
  }
}
