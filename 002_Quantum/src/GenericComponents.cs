/*
 * Declares the deterministic component structs for obstacles, pickups, goals and spawners. Each is
 * an IComponent made only of fixed-size values: int, QBoolean, AssetGuid, fixed-point FP and
 * FPVector3. Every struct uses explicit layout, so each field sits at a stated byte offset. Larger
 * fields always sit at higher offsets, which often differs from declaration order. Each
 * GetHashCode starts from its own prime seed and folds in every field as hash * 31 + field hash,
 * taking fields in ordinal name order, so the result depends only on field values.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Inspector;
  using System.Runtime.InteropServices;
  using Byte = System.Byte;

  /// <summary>
  /// Occupies 72 bytes: the two ints and two QBooleans fill offsets 0 to 15 and Value takes 16 to
  /// 23. Each FPVector3 spans 24 bytes, which is why PositionOffset at 24 pushes origPos to 48.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct FollowObstacle : IComponent {
    [FieldOffset(0)]
    [HideInInspector]
    public int MapEntityIndex;
    [FieldOffset(4)]
    public int SpecialMode;
    [FieldOffset(8)]
    public QBoolean TrackPosition;
    [FieldOffset(12)]
    public QBoolean TrackRotation;
    [FieldOffset(16)]
    public FP Value;
    [FieldOffset(24)]
    public FPVector3 PositionOffset;
    /// <summary>
    /// Hidden from the inspector but still part of the layout and the hash, so any change to it
    /// changes GetHashCode.
    /// </summary>
    [FieldOffset(48)]
    [HideInInspector]
    public FPVector3 origPos;
    public override int GetHashCode() {
      unchecked {
        // Each step computes hash * 31 + the next field's hash; unchecked makes the multiply wrap
        // on overflow instead of throwing in a checked build.
        int hash = 157;
        hash = hash * 31 + this.MapEntityIndex.GetHashCode();
        hash = hash * 31 + PositionOffset.GetHashCode();
        hash = hash * 31 + SpecialMode.GetHashCode();
        hash = hash * 31 + TrackPosition.GetHashCode();
        hash = hash * 31 + TrackRotation.GetHashCode();
        hash = hash * 31 + Value.GetHashCode();
        hash = hash * 31 + origPos.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// PlayerID fills bytes 0 to 3 and no field occupies 4 to 7, so KickTimer starts on the 8-byte
  /// boundary at offset 8.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct Football : IComponent {
    [FieldOffset(0)]
    public int PlayerID;
    [FieldOffset(8)]
    public FP KickTimer;
    public override int GetHashCode() {
      unchecked {
        int hash = 163;
        hash = hash * 31 + KickTimer.GetHashCode();
        hash = hash * 31 + PlayerID.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Single-int component: with TeamID 2 the hash is 167 * 31 + 2 = 5179, since an int hashes to
  /// its own value.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct FootballGoal : IComponent {
    [FieldOffset(0)]
    public int TeamID;
    public override int GetHashCode() {
      unchecked {
        int hash = 167;
        hash = hash * 31 + TeamID.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Declaration order does not match the layout: Mode, OldState and Randomize are the ints at 0, 4
  /// and 8, and bytes 12 to 15 hold no field. The six FP fields follow at 16 through 56, for a
  /// 64-byte struct.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct ForceField : IComponent {
    [FieldOffset(0)]
    public int Mode;
    [FieldOffset(16)]
    [HideInInspector]
    public FP CurrentForce;
    [FieldOffset(24)]
    public FP ForceAmount;
    [FieldOffset(8)]
    public int Randomize;
    [FieldOffset(40)]
    public FP MaxSwitchTime;
    [FieldOffset(48)]
    public FP MinSwitchTime;
    [FieldOffset(4)]
    [HideInInspector]
    public int OldState;
    [FieldOffset(32)]
    [HideInInspector]
    public FP ForceTarget;
    [FieldOffset(56)]
    [HideInInspector]
    public FP SwitchTimer;
    public override int GetHashCode() {
      unchecked {
        int hash = 173;
        hash = hash * 31 + CurrentForce.GetHashCode();
        hash = hash * 31 + ForceAmount.GetHashCode();
        hash = hash * 31 + ForceTarget.GetHashCode();
        hash = hash * 31 + MaxSwitchTime.GetHashCode();
        hash = hash * 31 + MinSwitchTime.GetHashCode();
        hash = hash * 31 + Mode.GetHashCode();
        hash = hash * 31 + OldState.GetHashCode();
        hash = hash * 31 + Randomize.GetHashCode();
        hash = hash * 31 + SwitchTimer.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// LimitAngularSpeed and RestoreRotation share the first eight bytes as two 4-byte QBooleans. The
  /// three FPVector3 fields sit at 24, 48 and 72, ending the struct at 96 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct HingeObstacle : IComponent {
    [FieldOffset(0)]
    public QBoolean LimitAngularSpeed;
    [FieldOffset(8)]
    public FP AngularSpeedLimit;
    [FieldOffset(24)]
    public FPVector3 LockRotation;
    [FieldOffset(48)]
    [HideInInspector]
    public FPVector3 OriginalRotation;
    [FieldOffset(72)]
    [HideInInspector]
    public FPVector3 Position;
    [FieldOffset(4)]
    public QBoolean RestoreRotation;
    [FieldOffset(16)]
    [HideInInspector]
    public FP RestoreTimer;
    public override int GetHashCode() {
      unchecked {
        int hash = 179;
        hash = hash * 31 + AngularSpeedLimit.GetHashCode();
        hash = hash * 31 + LimitAngularSpeed.GetHashCode();
        hash = hash * 31 + LockRotation.GetHashCode();
        hash = hash * 31 + OriginalRotation.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        hash = hash * 31 + RestoreRotation.GetHashCode();
        hash = hash * 31 + RestoreTimer.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// The two AssetGuid fields sit at 8 and 16, between Count at 0 and the five FP fields at 24
  /// through 56.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct LaserSpawner : IComponent {
    [FieldOffset(0)]
    public int Count;
    [FieldOffset(24)]
    public FP MaxSpeed;
    [FieldOffset(32)]
    public FP MaxTime;
    [FieldOffset(40)]
    public FP MinSpeed;
    [FieldOffset(48)]
    public FP MinTime;
    [FieldOffset(56)]
    public FP Timer;
    [FieldOffset(8)]
    public AssetGuid LaserPrototype;
    [FieldOffset(16)]
    public AssetGuid LaserSurface;
    public override int GetHashCode() {
      unchecked {
        int hash = 181;
        hash = hash * 31 + Count.GetHashCode();
        hash = hash * 31 + LaserPrototype.GetHashCode();
        hash = hash * 31 + LaserSurface.GetHashCode();
        hash = hash * 31 + MaxSpeed.GetHashCode();
        hash = hash * 31 + MaxTime.GetHashCode();
        hash = hash * 31 + MinSpeed.GetHashCode();
        hash = hash * 31 + MinTime.GetHashCode();
        hash = hash * 31 + Timer.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Holds one hidden int: with Index 5 the hash is 191 * 31 + 5 = 5926.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct MapEntityIndex : IComponent {
    [FieldOffset(0)]
    [HideInInspector]
    public int Index;
    public override int GetHashCode() {
      unchecked {
        int hash = 191;
        hash = hash * 31 + Index.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// The ints ColorID and State come before the QBooleans CanBreak and IsSpike in memory. The hash
  /// still takes CanBreak first because it follows name order.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct MovingBlock : IComponent {
    [FieldOffset(0)]
    public int ColorID;
    [FieldOffset(4)]
    public int State;
    [FieldOffset(8)]
    public QBoolean CanBreak;
    [FieldOffset(12)]
    public QBoolean IsSpike;
    [FieldOffset(16)]
    public FP OffsetY;
    [FieldOffset(24)]
    public FPVector3 MoveAmount;
    public override int GetHashCode() {
      unchecked {
        int hash = 193;
        hash = hash * 31 + CanBreak.GetHashCode();
        hash = hash * 31 + ColorID.GetHashCode();
        hash = hash * 31 + IsSpike.GetHashCode();
        hash = hash * 31 + MoveAmount.GetHashCode();
        hash = hash * 31 + OffsetY.GetHashCode();
        hash = hash * 31 + State.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// PointA and PointB are hidden FPVector3 values at 56 and 80, after MoveAmount at 32, which
  /// makes this a 104-byte struct.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct MovingObstacle : IComponent {
    [FieldOffset(0)]
    public int Direction;
    [FieldOffset(4)]
    public int MoveType;
    [FieldOffset(8)]
    public QBoolean Randomize;
    [FieldOffset(12)]
    public QBoolean SpeedUp;
    [FieldOffset(16)]
    public FP Speed;
    [FieldOffset(24)]
    public FP Timer;
    [FieldOffset(32)]
    public FPVector3 MoveAmount;
    [FieldOffset(56)]
    [HideInInspector]
    public FPVector3 PointA;
    [FieldOffset(80)]
    [HideInInspector]
    public FPVector3 PointB;
    public override int GetHashCode() {
      unchecked {
        int hash = 197;
        hash = hash * 31 + Direction.GetHashCode();
        hash = hash * 31 + MoveAmount.GetHashCode();
        hash = hash * 31 + MoveType.GetHashCode();
        hash = hash * 31 + PointA.GetHashCode();
        hash = hash * 31 + PointB.GetHashCode();
        hash = hash * 31 + Randomize.GetHashCode();
        hash = hash * 31 + Speed.GetHashCode();
        hash = hash * 31 + SpeedUp.GetHashCode();
        hash = hash * 31 + Timer.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Marked unsafe because it embeds a fixed byte buffer; 64 bytes of scalar and vector fields plus
  /// 192 bytes for points bring it to 256.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct PathMovingObstacle : IComponent {
    [FieldOffset(0)]
    public int CurrentIndex;
    [FieldOffset(4)]
    public int Direction;
    [FieldOffset(40)]
    public FPVector3 MoveAmount;
    [FieldOffset(8)]
    public int MoveType;
    [FieldOffset(12)]
    public int PointCount;
    [FieldOffset(16)]
    public QBoolean Randomize;
    [FieldOffset(24)]
    public FP Speed;
    [FieldOffset(32)]
    public FP T;
    /// <summary>
    /// 192 bytes hold exactly eight 24-byte FPVector3 entries. The FramePrinter attribute states
    /// that element type and count, so the frame printer can read the buffer as eight FPVector3
    /// values instead of raw bytes.
    /// </summary>
    [FieldOffset(64)]
    [FramePrinter.FixedArrayAttribute(typeof(FPVector3), 8)]
    private fixed Byte _Points_[192];
    /// <summary>
    /// Builds a FixedArray over the buffer's address with a 24-byte stride and capacity 8, so the
    /// view has eight slots whatever PointCount holds.
    /// </summary>
    public FixedArray<FPVector3> Points {
      get {
        fixed (byte* p = _Points_) {
          return new FixedArray<FPVector3>(p, 24, 8);
        }
      }
    }
    public override int GetHashCode() {
      unchecked {
        int hash = 199;
        hash = hash * 31 + CurrentIndex.GetHashCode();
        hash = hash * 31 + Direction.GetHashCode();
        hash = hash * 31 + MoveAmount.GetHashCode();
        hash = hash * 31 + MoveType.GetHashCode();
        hash = hash * 31 + PointCount.GetHashCode();
        // Points contributes through FixedArray's own GetHashCode, taken in name order between
        // PointCount and Randomize.
        hash = hash * 31 + Points.GetHashCode();
        hash = hash * 31 + Randomize.GetHashCode();
        hash = hash * 31 + Speed.GetHashCode();
        hash = hash * 31 + T.GetHashCode();
        return hash;
      }
    }
  }

  [StructLayout(LayoutKind.Explicit)]
  public struct PhysicsObstacle : IComponent {
    [FieldOffset(0)]
    public FP StunTimer;
    public override int GetHashCode() {
      unchecked {
        int hash = 211;
        hash = hash * 31 + StunTimer.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Collected is a 4-byte QBoolean at 0, so spawnTimer is placed at 8. The hash takes Collected
  /// first because uppercase letters sort before lowercase in ordinal order.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct Powerup : IComponent {
    [FieldOffset(0)]
    public QBoolean Collected;
    [FieldOffset(8)]
    public FP spawnTimer;
    public override int GetHashCode() {
      unchecked {
        int hash = 223;
        hash = hash * 31 + Collected.GetHashCode();
        hash = hash * 31 + spawnTimer.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Type and UseLifeTime share the first eight bytes, which leaves LifeTime aligned at 8.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct Pushable : IComponent {
    [FieldOffset(0)]
    public int Type;
    [FieldOffset(4)]
    public QBoolean UseLifeTime;
    [FieldOffset(8)]
    public FP LifeTime;
    public override int GetHashCode() {
      unchecked {
        int hash = 227;
        hash = hash * 31 + LifeTime.GetHashCode();
        hash = hash * 31 + Type.GetHashCode();
        hash = hash * 31 + UseLifeTime.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Three ints fill bytes 0 to 11 and Timer starts at 16, so bytes 12 to 15 hold no field.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct RocketTarget : IComponent {
    [FieldOffset(0)]
    public int Score;
    [FieldOffset(4)]
    public int State;
    [FieldOffset(8)]
    public int TeamID;
    [FieldOffset(16)]
    public FP Timer;
    public override int GetHashCode() {
      unchecked {
        int hash = 229;
        hash = hash * 31 + Score.GetHashCode();
        hash = hash * 31 + State.GetHashCode();
        hash = hash * 31 + TeamID.GetHashCode();
        hash = hash * 31 + Timer.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// RandomizeType at 0 is followed by AxisSpeed at 8, so the struct spans 32 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct RotatingObstacle : IComponent {
    [FieldOffset(0)]
    public int RandomizeType;
    [FieldOffset(8)]
    public FPVector3 AxisSpeed;
    public override int GetHashCode() {
      unchecked {
        int hash = 233;
        hash = hash * 31 + AxisSpeed.GetHashCode();
        hash = hash * 31 + RandomizeType.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Has no 4-byte fields: the two AssetGuids start at 0 and the seven FP fields fill 16 to 71. The
  /// two cannon offsets end the struct at 120 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct Ship : IComponent {
    [FieldOffset(16)]
    public FP CannonATimer;
    [FieldOffset(24)]
    public FP CannonBTimer;
    [FieldOffset(32)]
    public FP MaxStartVelocity;
    [FieldOffset(40)]
    public FP MaxTime;
    [FieldOffset(48)]
    public FP MinStartVelocity;
    [FieldOffset(56)]
    public FP MinTime;
    [FieldOffset(64)]
    public FP Speed;
    [FieldOffset(0)]
    public AssetGuid BallPrototype;
    [FieldOffset(8)]
    public AssetGuid BallSurface;
    [FieldOffset(72)]
    public FPVector3 CannonAOffset;
    [FieldOffset(96)]
    public FPVector3 CannonBOffset;
    public override int GetHashCode() {
      unchecked {
        int hash = 239;
        hash = hash * 31 + BallPrototype.GetHashCode();
        hash = hash * 31 + BallSurface.GetHashCode();
        hash = hash * 31 + CannonAOffset.GetHashCode();
        hash = hash * 31 + CannonATimer.GetHashCode();
        hash = hash * 31 + CannonBOffset.GetHashCode();
        hash = hash * 31 + CannonBTimer.GetHashCode();
        hash = hash * 31 + MaxStartVelocity.GetHashCode();
        hash = hash * 31 + MaxTime.GetHashCode();
        hash = hash * 31 + MinStartVelocity.GetHashCode();
        hash = hash * 31 + MinTime.GetHashCode();
        hash = hash * 31 + Speed.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// CollisionCount is the lone int; OriginalPosition follows MoveAmount at 56, so the two vectors
  /// end at 80 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct SinkingPlatform : IComponent {
    [FieldOffset(0)]
    public int CollisionCount;
    [FieldOffset(8)]
    public FP RestoreTimer;
    [FieldOffset(16)]
    public FP SinkSpeed;
    [FieldOffset(24)]
    public FP StartSink;
    [FieldOffset(32)]
    public FPVector3 MoveAmount;
    [FieldOffset(56)]
    public FPVector3 OriginalPosition;
    public override int GetHashCode() {
      unchecked {
        int hash = 241;
        hash = hash * 31 + CollisionCount.GetHashCode();
        hash = hash * 31 + MoveAmount.GetHashCode();
        hash = hash * 31 + OriginalPosition.GetHashCode();
        hash = hash * 31 + RestoreTimer.GetHashCode();
        hash = hash * 31 + SinkSpeed.GetHashCode();
        hash = hash * 31 + StartSink.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// OriginalRotation lies at 32, below StepAmount at 56, because the vectors are ordered by name.
  /// nextRotation comes last at 80 since lowercase sorts after uppercase.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct SteppingObstacle : IComponent {
    [FieldOffset(0)]
    [HideInInspector]
    public int StepCount;
    [FieldOffset(8)]
    public FP StepTime;
    [FieldOffset(16)]
    public FP Timer;
    [FieldOffset(24)]
    public FP WaitTime;
    [FieldOffset(56)]
    public FPVector3 StepAmount;
    [FieldOffset(32)]
    [HideInInspector]
    public FPVector3 OriginalRotation;
    [FieldOffset(80)]
    [HideInInspector]
    public FPVector3 nextRotation;
    public override int GetHashCode() {
      unchecked {
        int hash = 251;
        hash = hash * 31 + OriginalRotation.GetHashCode();
        hash = hash * 31 + StepAmount.GetHashCode();
        hash = hash * 31 + StepCount.GetHashCode();
        hash = hash * 31 + StepTime.GetHashCode();
        hash = hash * 31 + Timer.GetHashCode();
        hash = hash * 31 + WaitTime.GetHashCode();
        hash = hash * 31 + nextRotation.GetHashCode();
        return hash;
      }
    }
  }

  /// <summary>
  /// Starts with FP fields rather than an int; Axis and the hidden OriginalRotation follow at 24
  /// and 48, for 72 bytes in all.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  public struct SwingingObstacle : IComponent {
    [FieldOffset(0)]
    public FP AngleLimit;
    [FieldOffset(8)]
    public FP SwingSpeed;
    [FieldOffset(16)]
    [HideInInspector]
    public FP Timer;
    [FieldOffset(24)]
    public FPVector3 Axis;
    [FieldOffset(48)]
    [HideInInspector]
    public FPVector3 OriginalRotation;
    public override int GetHashCode() {
      unchecked {
        int hash = 257;
        hash = hash * 31 + AngleLimit.GetHashCode();
        hash = hash * 31 + Axis.GetHashCode();
        hash = hash * 31 + OriginalRotation.GetHashCode();
        hash = hash * 31 + SwingSpeed.GetHashCode();
        hash = hash * 31 + Timer.GetHashCode();
        return hash;
      }
    }
  }
}
