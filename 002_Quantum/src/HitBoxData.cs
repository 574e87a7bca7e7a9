namespace Quantum
{
  using Photon.Deterministic;

  /// <summary>
  /// A data structure that defines how a hitbox will behave during the execution of an attack.
  /// </summary>
  [System.Serializable]
  public partial struct HitBoxData
  {
    /// <summary>
    /// An unique ID for the hitbox.
    /// </summary>
    public HashString ID;
    /// <summary>
    /// The frame in which the hitbox will first be active.
    /// </summary>
    public int StartFrame;
    /// <summary>
    /// The frame in which the hitbox will cease being active. If the value -1 is used, the hitbox will stay active for the remainder of the attack execution.
    /// </summary>
    public int EndFrame;
    /// <summary>
    /// The radius of the collider.
    /// </summary>
    public FP Radius;
    /// <summary>
    /// Represents its main function.
    /// </summary>
    public HitBoxType HitBoxType;
    /// <summary>
    /// Defines which hitbox will take priority when there is a clash.
    /// </summary>
    public HitBoxPriority Priority;
    /// <summary>
    /// Determines the anchor type of the hitbox.
    /// </summary>
    public CombatCapsulePointSetupType HitBoxPositionType;
    /// <summary>
    /// ID of the animator joint to which the hitbox will be attached.
    /// </summary>
    /// <remarks>Only used when the hitbox is JointAnchored.</remarks>
    public HashString JointID;
    /// <summary>
    /// IDs of the AttackData which this HitBox will use for creating the HitInfo.
    /// </summary>
    public HashString[] AttackDatas;
    /// <summary>
    /// The positions of the hitbox in relation to the ID Anchor for a given frame.
    /// </summary>
    public CombatCapsulePositionKeyFrame[] PointPositions;
    /// <summary>
    /// The offset to the position of the hitbox in relation to the ID Anchor for a given frame.
    /// </summary>
    public CombatCapsuleOffsetKeyFrame[] PointOffsets;

    /// <summary>
    /// Determines if the hitbox is active in a given frame.
    /// </summary>
    public bool IsActive(int currentFrame)
    {
      if (currentFrame >= StartFrame)
      {
        if (currentFrame <= EndFrame || EndFrame == -1)
        {
          return true;
        }
      }

      return false;
    }
    
    /// <summary>
    /// Returns the position of the hitbox for the current frame in local space of its anchor.
    /// </summary>
    public FPVector2 GetPositionForFrame(int currentFrame)
    {
      int positionFrame = -1;
      FPVector2 position = FPVector2.Zero;

      for (int i = 0; i < PointPositions.Length; i++)
      {
        if (currentFrame >= PointPositions[i].Frame)
        {
          positionFrame = i;
        }
      }

      if (positionFrame != -1)
      {
        if (positionFrame < PointPositions.Length - 1)
        {
          var currentPositionFrame = PointPositions[positionFrame];
          var nextPositionFrame = PointPositions[positionFrame +1];
          var lerpAmount = FPMath.InverseLerp(currentPositionFrame.Frame, nextPositionFrame.Frame, currentFrame);
          position = FPVector2.Lerp(currentPositionFrame.Position, nextPositionFrame.Position, lerpAmount);
        }
        else
        {
          positionFrame = PointPositions.Length - 1;
          position = PointPositions[positionFrame].Position;
        }

      }
      return position;
    }
    
    /// <summary>
    /// Gives the offset of the hitbox position in local position based on its current frame
    /// </summary>
    public void OffsetForFrame(int currentFrame, out FPVector3 localOffset, out FPVector2 globalOffset)
    {
      int offsetFrame = -1;
      
      localOffset = FPVector3.Zero;
      globalOffset = FPVector2.Zero;
      
      for (int i = 0; i < PointOffsets.Length; i++)
      {
        if (currentFrame >= PointOffsets[i].Frame)
        {
          offsetFrame = i;
        }
      }

      if (offsetFrame != -1)
      {
        
        localOffset = PointOffsets[offsetFrame].LocalOffset;
        globalOffset = PointOffsets[offsetFrame].GlobalOffset;
      }
    }
  }
}
