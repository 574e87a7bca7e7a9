/*
 * Maps a surface type to a physics material asset reference.
 */
using System;

namespace Quantum
{
  [Serializable]
  public struct PhysicsDataSurfaceType
  {
    public SurfaceType SurfaceType;
    public AssetRefPhysicsMaterial PhysicsMaterialAsset;
  }
}
