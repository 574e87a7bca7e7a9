/*
 * Pairs a move name hash with its limit data, plus the contexts in which the limiter resets.
 */
using System;

namespace Quantum
{
  [Serializable]
  public struct MoveLimitData
  {
    public HashString   MoveName;
    public MoveLimit    LimitData;
  }

  public enum MovesetLimiterResetContext
  {
    FromLand,
    FromHurt,
  }
}
