/*
 * Serializable grid cell holding a Data value and the static collider index it maps to.
 * AstarSystem treats a negative MeshIndex as no collider.
 */
using System;

namespace Quantum
{
  [Serializable]
  public class GridData
  {
    public int Data;
    public int MeshIndex;
  }
}
