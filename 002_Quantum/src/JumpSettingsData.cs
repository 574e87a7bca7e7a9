/*
 * Asset grouping jump settings: an anticipation delay in frames, defaulting to 3, and separate
 * JumpData for ground, short ground, air and wall jumps.
 */
using System;
using Photon.Deterministic;
using Quantum.Inspector;


namespace Quantum 
{
  [Serializable]
  public class JumpSettingsData : AssetObject
  {
		[Tooltip("Number of frames before triggering the jump")]
		public int JumpAnticipationFrames = 3;
		
		public JumpData GroundJump;
		[Space(10)]
		public JumpData GroundShortJump;
		[Space(10)]
		public JumpData AirJump;
		[Space(10)]
		public JumpData WallJump;
  }
}
