/*
 * Serializable data holders: AIDataPoint has a pose, radius, two multipliers, an action list and a
 * Parent index; CustomSpawn has a pose and team ID; AIDataSequence holds an ordered list of
 * points.
 */
using System;
using System.Collections.Generic;
using Photon.Deterministic;

namespace Quantum
{
  [Serializable]
  public class AIDataPoint
  {
    public FPVector3 Position;
    public FPVector3 Direction;
    public FP Radius;
    public FP TargetRadiusMultiplier;
    public FP SpeedMultiplier;
    public List<int> Actions = new List<int>();
    public int Parent;
  }

  [Serializable]
  public class CustomSpawn
  {
    public FPVector3 Position;
    public FPVector3 Direction;
    public int TeamID;
  }

  [Serializable]
  public class AIDataSequence
  {
    public List<AIDataPoint> dataPoints = new List<AIDataPoint>();
  }
}
