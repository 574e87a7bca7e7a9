/*
 * Callback interfaces for simulation events: a type receives an event by implementing the matching
 * interface, and each method gets the current Frame plus the event's data. Collision and trigger
 * events come in 2D and 3D forms, with enter and exit variants only for 2D.
 */
namespace Quantum
{
  public interface ISignalOnCollision2D
  {
    void OnCollision2D(Frame f, CollisionInfo2D info);
  }

  public interface ISignalOnCollision3D
  {
    void OnCollision3D(Frame f, CollisionInfo3D info);
  }

  public interface ISignalOnCollisionEnter2D
  {
    void OnCollisionEnter2D(Frame f, CollisionInfo2D info);
  }

  public interface ISignalOnCollisionExit2D
  {
    /// <summary>
    /// Exit callbacks take ExitInfo2D instead of the CollisionInfo2D or TriggerInfo2D that the
    /// other 2D callbacks receive.
    /// </summary>
    void OnCollisionExit2D(Frame f, ExitInfo2D info);
  }

  /// <summary>
  /// The unmanaged constraint is what allows T* to be declared, and the pointer parameter makes the
  /// method unsafe; IComponent limits T to component types.
  /// </summary>
  public interface ISignalOnComponentAdded<T> where T : unmanaged, IComponent
  {
    unsafe void OnAdded(Frame f, EntityRef entity, T* component);
  }

  public interface ISignalOnComponentRemoved<T> where T : unmanaged, IComponent
  {
    unsafe void OnRemoved(Frame f, EntityRef entity, T* component);
  }

  public interface ISignalOnEntityPrototypeMaterialized
  {
    void OnEntityPrototypeMaterialized(Frame f, EntityRef entity, EntityPrototypeRef prototypeRef);
  }

  public interface ISignalOnMapChanged
  {
    void OnMapChanged(Frame f, AssetRefMap previousMap);
  }

  public interface ISignalOnPlayerDataSet
  {
    void OnPlayerDataSet(Frame f, PlayerRef player);
  }

  public interface ISignalOnTrigger2D
  {
    void OnTrigger2D(Frame f, TriggerInfo2D info);
  }

  public interface ISignalOnTrigger3D
  {
    void OnTrigger3D(Frame f, TriggerInfo3D info);
  }

  public interface ISignalOnTriggerEnter2D
  {
    void OnTriggerEnter2D(Frame f, TriggerInfo2D info);
  }

  public interface ISignalOnTriggerExit2D
  {
    void OnTriggerExit2D(Frame f, ExitInfo2D info);
  }
}
