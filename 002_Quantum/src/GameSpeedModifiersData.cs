/*
 * Asset holding one speed modifier, FrameByFrame, built with a zero FP value and both flags true.
 */
using System;
using Photon.Deterministic;

namespace Quantum
{
  [Serializable]
  public class GameSpeedModifiersData : AssetObject
  {
	  public GameSpeedModifier FrameByFrameModifier = new GameSpeedModifier(new HashString("FrameByFrame"), FP._0, true, true);
  }
}
