/*
 * Returns the distance from a 2D point to a segment and outputs the closest point on it. It
 * projects the point onto the segment's line and clamps the result to the segment's ends.
 */
using Photon.Deterministic;

namespace Quantum
{
  public static class MathHelpers
  {
    public static FP FindDistanceToSegment(FPVector2 pt, FPVector2 p1, FPVector2 p2, out FPVector2 closest)
    {
      FP dx = p2.X - p1.X;
      FP dy = p2.Y - p1.Y;
      if ((dx == FP._0) && (dy == FP._0))
      {
        // It's a point not a line segment.
        closest = p1;
        dx = pt.X - p1.X;
        dy = pt.Y - p1.Y;
        return FPMath.Sqrt(dx * dx + dy * dy);
      }

      // Calculate the t that minimizes the distance.
      FP t = ((pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy) / (dx * dx + dy * dy);

      // A t outside 0..1 means the projection falls beyond an end, so that end is closest.
      // Example: pt (3,1), p1 (0,0), p2 (2,0) gives t 1.5, closest (2,0) and distance √2.
      if (t < FP._0)
      {
        closest = new FPVector2(p1.X, p1.Y);
        dx = pt.X - p1.X;
        dy = pt.Y - p1.Y;
      }
      else if (t > FP._1)
      {
        closest = new FPVector2(p2.X, p2.Y);
        dx = pt.X - p2.X;
        dy = pt.Y - p2.Y;
      }
      else
      {
        // Inside the segment: pt (1,2) with the same ends gives t 0.5, closest (1,0) and distance
        // 2.
        closest = new FPVector2(p1.X + t * dx, p1.Y + t * dy);
        dx = pt.X - closest.X;
        dy = pt.Y - closest.Y;
      }

      return FPMath.Sqrt(dx * dx + dy * dy);
    }
  }
}
