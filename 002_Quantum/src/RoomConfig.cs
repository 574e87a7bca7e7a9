/*
 * Asset holding an array of room internal entities, with no logic.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Inspector;
  using System;
  using Byte = System.Byte;

  [Serializable]
  public class RoomConfig : AssetObject {
    public RoomInternalEntity[] Entities;
  }
}
