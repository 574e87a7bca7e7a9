/*
 * Baked per-frame visual data: blend-shape weights and object visibility keyed by integer mesh
 * hashes, which BlendShapeFrame groups under one frame.
 */
namespace Quantum
{
  [System.Serializable]
  public struct BakedBlendShapesData
  {
    public int    MeshHash;
    public int    BlendShapesHash;
    public float  Value;
  }

  [System.Serializable]
  public struct BakedObjectVisibilityData
  {
    public int    MeshHash;
    public bool   Value;
  }

  [System.Serializable]
  public struct BlendShapeFrame
  {
    public int                    Frame;
    public BakedBlendShapesData[] ObjectsBlendShapesData;
  }
}
