/*
 * Asset of item spawn tuning with no logic of its own. It holds a blinking time, minimum and
 * maximum spawn times for low, medium and high frequency tiers, a cap on items present at once, a
 * default spawn point ID, and a table of items.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Inspector;
  using System;
  using Byte = System.Byte;
  using Int32 = System.Int32;

  [Serializable]
  public class ItemsData : AssetObject {

    [Tooltip("The time for the item to indicate unavailable (bliking)")]
    public FP DefaultDisappearingTime;

    [Header("Item Low Spawn Frecuency")]
    [Tooltip("The minimun spawn time for an item")]
    public FP LowFrecuencyMinSpawnTime;
    [Tooltip("The maximun spawn time for an item")]
    public FP LowFrecuencyMaxISpawnTime;

    [Header("Item Medium Spawn Frecuency")]
    [Tooltip("The minimun spawn time for an item")]
    public FP MedFrecuencyMinSpawnTime;
    [Tooltip("The maximun spawn time for an item")]
    public FP MedFrecuencyMaxSpawnTime;

    [Header("Item High Spawn Frecuency")]
    [Tooltip("The minimun spawn time for an item")]
    public FP HighFrecuencyMinSpawnTime;
    [Tooltip("The maximun spawn time for an item")]
    public FP HighFrecuencyMaxSpawnTime;

    [Tooltip("The maximum amount of items that can appear at the same time")]
    public Int32 MaxItemsOnScreen = 5;
    [Tooltip("ID used in the spawn points")]
    public HashString SpawnPointsDefaultID = new HashString("Item");

    [Serializable]
    public struct ItemDataFile {
      public HashString ItemID;
      public AssetRefGameEntityData Data;
    }

    public ItemDataFile[] Items;
  }
}
