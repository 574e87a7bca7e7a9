/*
 * Asset lookup entries that pair a hash ID with a game mode asset reference or with pickup item
 * usage data.
 */
using System;

namespace Quantum
{
  [Serializable]
  public struct GameModeFile
  {
    public HashString              GameModeID;
    public AssetRefBaseGameMode    GameModeAsset;
  }

  [Serializable]
  public struct PickupItemUsageDataFile
  {
    public HashString                     ID;
    public AssetRefPickupItemUsageData    Data;
  }
}
