/*
 * Axis-aligned box with integer minimum and maximum bounds on X and Y.
 */
namespace Quantum.Physics2D {
  using System.Runtime.CompilerServices;

  internal struct IntAABB {
    public int MinX;
    public int MaxX;
    public int MinY;
    public int MaxY;
  }
}
