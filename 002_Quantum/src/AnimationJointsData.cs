/*
 * Stores baked per-frame joint transforms and root motion for an animation clip, and looks them up
 * by frame index. AnimationJointsData holds one JointKeyFrame per frame, and each key frame holds
 * JointData entries that are searched by ID hash. Frame lookups clamp to the first or last key
 * frame, while motion lookups return the step between consecutive samples.
 */
namespace Quantum
{
  using System;
  using Photon.Deterministic;

  [Serializable]
  public struct AnimationJointsData
  {
    public int ClipIndex;
    public JointKeyFrame[] KeyFrames;
    public FPVector2[] KinematicMotion;

    /// <summary>
    /// Out-of-range frames are clamped, not rejected: with 10 key frames, frame -3 gives index 0
    /// and frame 12 gives index 9. It returns false only when the array is empty.
    /// </summary>
    public bool TryGetKeyFrame(int frame, out JointKeyFrame keyFrame)
    {
      keyFrame = default;
      if (this.KeyFrames.Length > 0)
      {
        if (frame < 0)
        {
          keyFrame = this.KeyFrames[0];
          return true;
        }

        if (frame >= this.KeyFrames.Length)
        {
          keyFrame = this.KeyFrames[this.KeyFrames.Length - 1];
          return true;
        }

        keyFrame = this.KeyFrames[frame];
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the per-frame delta, not the absolute position: frame 3 yields KinematicMotion[3] -
    /// KinematicMotion[2]. Frame 0, any out-of-range frame, or fewer than two samples give false
    /// and a zero vector.
    /// </summary>
    public bool TryGetKinematicMotion(int frame, out FPVector2 kinematicMotionDiff)
    {
      kinematicMotionDiff = FPVector2.Zero;
      if (this.KinematicMotion.Length > 1 && frame > 0 && frame < this.KinematicMotion.Length)
      {
        kinematicMotionDiff = this.KinematicMotion[frame] - this.KinematicMotion[frame - 1];
        return true;
      }

      return false;
    }
  }

  [Serializable]
  public struct JointKeyFrame
  {
    public JointData[] JointsData;

    /// <summary>
    /// Linear scan that stops at the first entry with a matching ID. On no match both outputs stay
    /// zero and it returns false.
    /// </summary>
    public bool TryGetJointFrameTransform(int jointIDHash, out FPVector3 position, out FPVector3 rotation)
    {
      position = FPVector3.Zero;
      rotation = FPVector3.Zero;

      for (int i = 0; i < this.JointsData.Length; i++)
      {
        if (this.JointsData[i].ID == jointIDHash)
        {
          this.JointsData[i].GetTransform(out position, out rotation);

          return true;
        }
      }

      return false;
    }
  }

  [Serializable]
  public struct JointData
  {
    public int ID;
    public FPVector3 Position;
    public FPVector3 Rotation;

    public void GetTransform(out FPVector3 position, out FPVector3 rotation)
    {
      position = this.Position;
      rotation = this.Rotation;
    }
  }
}
