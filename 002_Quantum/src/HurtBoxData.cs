namespace Quantum
{
  using Photon.Deterministic;

  /// <summary>
  /// A data structure that defines the collider for when a character can be hit.
  /// </summary>
  [System.Serializable]
  public partial struct HurtBoxData
  {
    /// <summary>
    /// An unique ID for the hurtbox.
    /// </summary>
    public HashString ID;
    /// <summary>
    /// The radius of the collider.
    /// </summary>
    public FP Radius;
    /// <summary>
    /// The ID of the animator joint to which point A will be anchored.
    /// </summary>
    public HashString JointAIdentifier;
    /// <summary>
    /// The ID of the animator joint to which point B will be anchored.
    /// </summary>
    public HashString JointBIdentifier;
    /// <summary>
    /// The positions of point A relative to its joint for a given frame.
    /// </summary>
    public CombatCapsulePositionKeyFrame[] PointAPositions;
    /// <summary>
    /// The positions of point B relative to its joint for a given frame.
    /// </summary>
    public CombatCapsulePositionKeyFrame[] PointBPositions;
    /// <summary>
    /// The offset to the position of point A relative to its joint for a given frame.
    /// </summary>
    public CombatCapsuleOffsetKeyFrame[] PointAOffsets;
    /// <summary>
    /// The offset to the position of point B relative to its joint for a given frame.
    /// </summary>
    public CombatCapsuleOffsetKeyFrame[] PointBOffsets;

    /// <summary>
    /// Returns the position of point A for the current frame in local space of its anchor.
    /// </summary>
    public FPVector2 GetAPositionForFrame(int currentFrame)
    {
      return PositionForFrame(currentFrame, ref PointAPositions);
    }
    
    /// <summary>
    /// Returns the position of point B for the current frame in local space of its anchor.
    /// </summary>
    public FPVector2 GetBPositionForFrame(int currentFrame)
    {
      return PositionForFrame(currentFrame, ref PointBPositions);
    }
    
    private FPVector2 PositionForFrame(int currentFrame, ref CombatCapsulePositionKeyFrame[] positions)
    {
      int positionFrame = -1;
      FPVector2 position = FPVector2.Zero;

      for (int i = 0; i < positions.Length; i++)
      {
        if (currentFrame >= positions[i].Frame)
        {
          positionFrame = i;
        }
      }

      if (positionFrame != -1)
      {
        if (positionFrame < positions.Length - 1)
        {
          var currentPositionFrame = positions[positionFrame];
          var nextPositionFrame = positions[positionFrame +1];
          var lerpAmount = FPMath.InverseLerp(currentPositionFrame.Frame, nextPositionFrame.Frame, currentFrame);
          position = FPVector2.Lerp(currentPositionFrame.Position, nextPositionFrame.Position, lerpAmount);
        }
        else
        {
          positionFrame = positions.Length - 1;
          position = positions[positionFrame].Position;
        }

      }
      return position;
    }
    
    /// <summary>
    /// Gives the offset of the point A position in local position based on its current frame
    /// </summary>
    public void GetAOffsetForFrame(int currentFrame, out FPVector3 localOffset, out FPVector2 globalOffset)
    {
      OffsetForFrame(currentFrame, ref PointAOffsets, out localOffset, out globalOffset);
    }
    
    /// <summary>
    /// Gives the offset of the point B position in local position based on its current frame
    /// </summary>
    public void GetBOffsetForFrame(int currentFrame, out FPVector3 localOffset, out FPVector2 globalOffset)
    {
      OffsetForFrame(currentFrame, ref PointBOffsets, out localOffset, out globalOffset);
    }
    
    /// <summary>
    /// Gives the offset of the position in local position based on its current frame
    /// </summary>
    public void OffsetForFrame(int currentFrame, ref CombatCapsuleOffsetKeyFrame[] offsets, out FPVector3 localOffset, out FPVector2 globalOffset)
    {
      int offsetFrame = -1;
      
      localOffset = FPVector3.Zero;
      globalOffset = FPVector2.Zero;
      
      for (int i = 0; i < offsets.Length; i++)
      {
        if (currentFrame >= offsets[i].Frame)
        {
          offsetFrame = i;
        }
      }

      if (offsetFrame != -1)
      {
        localOffset = offsets[offsetFrame].LocalOffset;
        globalOffset = offsets[offsetFrame].GlobalOffset;
      }
    }
  }
}
