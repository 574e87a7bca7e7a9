/*
 * Links a character ID hash to its game entity data asset reference.
 */
using System;

namespace Quantum
{
  [Serializable]
  public struct CharacterDataFile
  {
    public HashString                     CharacterID;
    public AssetRefGameEntityData         Data;
  }
}
