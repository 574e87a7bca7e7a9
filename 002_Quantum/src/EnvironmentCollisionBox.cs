/*
 * Keeps an entity's environment collision box as four points (Top, Bottom, Left, Right) measured
 * from its transform position, and rebuilds them on each Update. Update picks the source: with
 * PresetID 0 it uses the four Cache points, mirrored by facing direction, and otherwise it
 * measures the preset's joints in the current animation key frame. Both routes reduce their points
 * to X and Y extremes and pass them to GenerateECB. GenerateECB applies the per-side offsets, can
 * pin the bottom to the root, enforces PhysicsSystem.MinECBSize and writes the four points back.
 * The Global helpers then add the transform position to the stored points.
 */
using System;
using Photon.Deterministic;

namespace Quantum {
  using System.Runtime.InteropServices;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Photon.Analyzer;
  using Quantum.Core;
  using Physics2D;
  [Serializable]
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct EnvironmentCollisionBox {
    [FieldOffset(8)]
    public FPVector2 Bottom;
    [FieldOffset(152)]
    public RuntimeECBOffset BottomOffset;
    /// <summary>
    /// The Cache points feed the cache route: ECBFromCache copies them into the live points before
    /// measuring, and ClearCache sets them to zero.
    /// </summary>
    [FieldOffset(24)]
    public FPVector2 CacheBottom;
    [FieldOffset(40)]
    public FPVector2 CacheLeft;
    [FieldOffset(56)]
    public FPVector2 CacheRight;
    [FieldOffset(72)]
    public FPVector2 CacheTop;
    [FieldOffset(88)]
    public FPVector2 Left;
    [FieldOffset(168)]
    public RuntimeECBOffset LeftOffset;
    /// <summary>
    /// Zero selects the cache route in Update, and any other value is looked up as an ECB preset.
    /// </summary>
    [FieldOffset(0)]
    public int PresetID;
    [FieldOffset(104)]
    public FPVector2 PreviousGlobalCenter;
    [FieldOffset(120)]
    public FPVector2 Right;
    [FieldOffset(184)]
    public RuntimeECBOffset RightOffset;
    /// <summary>
    /// Stored request to pin the bottom at the root; Update also treats a Grounded or OnFloor body
    /// as the same request.
    /// </summary>
    [FieldOffset(4)]
    public QBoolean RootAsBottom;
    [FieldOffset(136)]
    public FPVector2 Top;
    [FieldOffset(200)]
    public RuntimeECBOffset TopOffset;

    /// <summary>
    /// Folds every field into the hash in declaration order, starting from 293 and multiplying by
    /// 31 at each step, so reordering these lines changes the result.
    /// </summary>
    public override int GetHashCode() {
      var hash = 293;
      hash = hash * 31 + Bottom.GetHashCode();
      hash = hash * 31 + BottomOffset.GetHashCode();
      hash = hash * 31 + CacheBottom.GetHashCode();
      hash = hash * 31 + CacheLeft.GetHashCode();
      hash = hash * 31 + CacheRight.GetHashCode();
      hash = hash * 31 + CacheTop.GetHashCode();
      hash = hash * 31 + Left.GetHashCode();
      hash = hash * 31 + LeftOffset.GetHashCode();
      hash = hash * 31 + PresetID.GetHashCode();
      hash = hash * 31 + PreviousGlobalCenter.GetHashCode();
      hash = hash * 31 + Right.GetHashCode();
      hash = hash * 31 + RightOffset.GetHashCode();
      hash = hash * 31 + RootAsBottom.GetHashCode();
      hash = hash * 31 + Top.GetHashCode();
      hash = hash * 31 + TopOffset.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Midpoint of Top and Bottom on Y with X fixed at 0; Bottom.Y 0 and Top.Y 2 give (0, 1).
    /// </summary>
    public FPVector2 Center() {
      return new FPVector2(FP._0, Bottom.Y + Top.Y) * FP._0_50;
    }
    
    /// <summary>
    /// Adds only the transform position, so none of the Global points apply rotation.
    /// </summary>
    public FPVector2 GlobalCenter(Transform2D* transform) {
      return transform->Position + Center();
    }

    public FPVector2 GlobalTop(Transform2D* transform) {
      return transform->Position + Top;
    }

    public FPVector2 GlobalBottom(Transform2D* transform) {
      return transform->Position + Bottom;
    }

    public FPVector2 GlobalLeft(Transform2D* transform) {
      return transform->Position + Left;
    }

    public FPVector2 GlobalRight(Transform2D* transform) {
      return transform->Position + Right;
    }

    /// <summary>
    /// Absolute distances keep both sizes positive whichever side is larger: Left.X 0.4 and Right.X
    /// -0.4 give a width of 0.8.
    /// </summary>
    public FPVector2 Size() {
      return new FPVector2(FPMath.Abs(Left.X - Right.X), FPMath.Abs(Top.Y - Bottom.Y));
    }

	  public void Update(Frame frame, PhysicsData physicsData, GameEntity* gameEntity, PhysicsBody* physicsBody) {
      // Pins the bottom if the stored flag is set or the body reports Grounded or OnFloor; the
      // stored flag itself is left unchanged.
      bool rootAsBottom = RootAsBottom || physicsBody->Grounded || physicsBody->OnFloor;
      if (PresetID == 0) {
        ECBFromCache(gameEntity, rootAsBottom);
      } else {
        ECBFromPreset(frame, physicsData, gameEntity, rootAsBottom);
      }
		}
    
    /// <summary>
    /// Resets only the flag, the preset ID and the cache points, while the live points and offsets
    /// stay. The next Update therefore builds from zeroed cache points, and the offsets and minimum
    /// size alone shape the box.
    /// </summary>
    public void ClearCache() {
      RootAsBottom = false;
      PresetID = 0;
      CacheTop = FPVector2.Zero;
      CacheLeft = FPVector2.Zero;
      CacheRight = FPVector2.Zero;
      CacheBottom = FPVector2.Zero;
    }
    
    /// <summary>
    /// Extremes start from Top's mirrored and converted point, so only converted values can win
    /// the min or max.
    /// </summary>
    private void ECBFromCache(GameEntity* gameEntity, bool rootAsBottom) {
      Top = CacheTop;
      Bottom = CacheBottom;
      Left = CacheLeft;
      Right = CacheRight;
      // Each point is mirrored on X by FacingDirection before conversion, so a value of -1 flips
      // the cached shape. The loop visits Top a second time, which cannot change the seeded
      // extremes.
      var potentialExtreme = new FPVector2[4] { Top, Left, Right, Bottom };

      var seed = potentialExtreme[0];
      seed.X *= gameEntity->FacingDirection;
      seed = gameEntity->ConvertToRelativePoint(seed);
      var highestX = seed.X;
      var lowestX = highestX;
      var highestY= seed.Y;
      var lowestY = highestY;

      for (var i = 0; i < potentialExtreme.Length; i++) {
        var point = potentialExtreme[i];
        point.X *= gameEntity->FacingDirection;
        point = gameEntity->ConvertToRelativePoint(point);
        if (point.X > highestX) {
          highestX = point.X;
        }
        if (point.X < lowestX) {
          lowestX = point.X;
        }
        if (point.Y > highestY) {
          highestY = point.Y;
        }
        if (point.Y < lowestY) {
          lowestY = point.Y;
        }
      }

      GenerateECB(gameEntity->FacingDirection, rootAsBottom, highestX, highestY, lowestX, lowestY);

    }

    private void ECBFromPreset(Frame frame, PhysicsData physicsData, GameEntity* gameEntity, bool rootAsBottom) {
      // Extremes start at 0, so an early return, or a key frame with no matching joints, hands
      // GenerateECB a zero box for the offsets and minimum size to shape.
      FP highestX = 0;
      FP lowestX = 0;
      FP highestY = 0;
      FP lowestY = 0;

      if (!frame.TryGetCustomAnimator(gameEntity->Entity, out CustomAnimator* customAnimator)) {
        GenerateECB(gameEntity->FacingDirection, rootAsBottom, highestX, highestY, lowestX, lowestY);
        return;
      }

      if (!physicsData.TryGetECBPreset(PresetID, out var ecbPreset)) {
        GenerateECB(gameEntity->FacingDirection, rootAsBottom, highestX, highestY, lowestX, lowestY);
        return;
      }

      if (customAnimator->TryGetCurrentJointsKeyFrame(frame, out var jointsKeyFrame)) {
        var jointsKeyFrameCount = ecbPreset.Joints.Length;
        for (var i = 0; i < jointsKeyFrameCount; i++) {
          // Joints with no transform in this key frame are skipped; if joint 0 is skipped, the Y
          // range keeps its start of 0.
          if (!jointsKeyFrame.TryGetJointFrameTransform(ecbPreset.Joints[i].Hash, out var localPosition, out var localRotation)) {
            continue;
          }

          // Unlike the cache route, the joint's X is not multiplied by FacingDirection here.
          var currentPoint = gameEntity->ConvertToRelativePoint(localPosition.ToFPVector2());
          // The first preset joint only seeds the Y range and its X is ignored, while later joints
          // widen both ranges. Because X starts at 0, the X range always includes 0. Joints at (0,
          // 1.5), (-0.4, 0.2) and (0.3, 1.8) give X from -0.4 to 0.3 and Y from 0.2 to 1.8.
          if (i == 0) {
            highestY = currentPoint.Y;
            lowestY = currentPoint.Y;
          } else {
            if (currentPoint.X > highestX) {
              highestX = currentPoint.X;
            }
            if (currentPoint.X < lowestX) {
              lowestX = currentPoint.X;
            }
            if (currentPoint.Y > highestY) {
              highestY = currentPoint.Y;
            }
            if (currentPoint.Y < lowestY) {
              lowestY = currentPoint.Y;
            }
          }
        }
      }

      GenerateECB(gameEntity->FacingDirection, rootAsBottom, highestX, highestY, lowestX, lowestY);
    }
    
    public void GenerateECB(int facingDirection, bool rootAsBottom, FP highestX, FP highestY, FP lowestX, FP lowestY) {
      var minSize = PhysicsSystem.MinECBSize;

      // Vertical
      highestY = CalculateECBOffset(highestY, TopOffset);
      lowestY = CalculateECBOffset(lowestY, BottomOffset);

      // Horizontal
      if (facingDirection == 1) { // Right
        highestX = CalculateECBOffset(highestX, RightOffset);
        lowestX = CalculateECBOffset(lowestX, LeftOffset);
      } else { // Left
        // Any facing other than 1 swaps which side offset feeds each extreme and negates its
        // value. With facing -1 and LeftOffset Add 0.2, highestX drops by 0.2.
        highestX = CalculateECBOffset(highestX, LeftOffset, true);
        lowestX = CalculateECBOffset(lowestX, RightOffset, true);
      }

      // Bottom
      if (rootAsBottom) {
        // Pinning happens after the offsets are applied, so BottomOffset has no effect while
        // rootAsBottom is true.
        lowestY = FP._0;
      }

      var yCenter = lowestY + (highestY - lowestY) * FP._0_50;
      
      // Min Width
      if (FPMath.Abs(highestX - lowestX) < minSize.X) {
        // A box that is too narrow is replaced by one centred on X 0, dropping its old position:
        // with MinECBSize.X 1, X from -0.1 to 0.2 becomes -0.5 to 0.5.
        highestX = minSize.X * FP._0_50;
        lowestX = -highestX;
      }
      
      // Min Height
      if (FPMath.Abs(highestY - lowestY) < minSize.Y) {
        if (rootAsBottom) {
          highestY = minSize.Y;
          yCenter = lowestY + (highestY - lowestY) * FP._0_50;
        } else {
          if (lowestY != FP._0) {
            // A box that is off the ground line grows evenly about its midpoint: Y from 1.0 to 1.4
            // with MinECBSize.Y 2 becomes 0.2 to 2.2.
            highestY = yCenter + minSize.Y * FP._0_50;
            lowestY = yCenter - minSize.Y * FP._0_50;
          } else {
            // A bottom already at 0 grows upward like the pinned case, so MinECBSize.Y 2 gives Y
            // from 0 to 2 with centre 1.
            highestY = minSize.Y;
            yCenter = minSize.Y / 2;
            lowestY = FP._0;
          }
        }
      }

      // Top and Bottom sit on X 0, and Left and Right share the vertical midpoint.
      Top.X = FP._0;
      Top.Y = highestY;
      Bottom.X = FP._0;
      Bottom.Y = lowestY;
      Left.X = lowestX;
      Left.Y = yCenter;
      Right.X = highestX;
      Right.Y = yCenter;
    }

    private FP CalculateECBOffset(FP point, RuntimeECBOffset offset, bool inverted = false) {
      // Inverted negates the offset value for both operations. Add shifts the point, Set replaces
      // it, and any other operation returns it unchanged. Add 0.2 inverted turns 1.0 into 0.8, and
      // Set 0.2 inverted gives -0.2.
      var direction = inverted ? -1 : 1;
      switch (offset.Operation) {
        case ECBOffsetOperation.Add:
          point += offset.Value * direction;
          break;
        case ECBOffsetOperation.Set:
          point = offset.Value * direction;
          break;
      }

      return point;
    }
  }
}
