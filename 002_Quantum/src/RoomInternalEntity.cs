/*
 * An entity prototype placed at a position relative to its room.
 */
using Photon.Deterministic;
using System;

namespace Quantum
{
  [Serializable]
  public struct RoomInternalEntity
  {
    public AssetRefEntityPrototype Prototype;
    public FPVector3 RelativePosition;
  }
}
