/*
 * Asset that describes one block wave. Data is a Width×Depth×Height grid of prototype GUIDs
 * indexed y*Width*Depth + z*Width + x; the other fields set block size, removable-block picks and
 * flipping.
 */
using Photon.Deterministic;
using System;
namespace Quantum
{
  [Serializable]
  public unsafe class BlockPhaseDef : Quantum.AssetObject
  {
    public FP blockSize;
    public Int32 Width;
    public Int32 Height;
    public Int32 Depth;
    public Int32 RemovableCount;
    public Int32 BlockCount;
    public Int32 minCount;
    public Int32 maxCount;
    public Boolean CanFlip;
    public AssetGuid[] Data;
  }
}
