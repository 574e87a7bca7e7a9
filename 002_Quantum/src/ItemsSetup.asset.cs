/*
 * Item enums: whether use fires on press or on release, and the kinds of pickup action.
 */
using Photon.Deterministic;

namespace Quantum
{
  public enum ItemButtonUseMode
  {
    OnButtonPress,
    OnButtonRelease
  }
  
  public enum PickupItemAction
  {
    SpawnEntity,
    ChangeStateInOwner,
    ChangeStateInLastSpawnedEntity
  }
}
