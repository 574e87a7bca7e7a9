/*
 * Asset wrapping a single array of MoveLimitData entries.
 */
using System;
using Quantum.Inspector;


namespace Quantum 
{
  [Serializable]
  public class MovesetLimiterData : AssetObject
  {
		public MoveLimitData[] CustomMovesetLimiters;
  }
}
