/*
 * Defines fourteen Quantum ECS component structs that hold simulation state as plain data, with no
 * logic beyond hashing. Each struct uses explicit layout, so every field sits at a fixed byte
 * offset that does not follow declaration order. In each layout here, 4-byte fields (Int32,
 * QBoolean, PlayerRef, UInt32) come ahead of 8-byte ones (FP, AssetGuid, EntityRef), and vector
 * fields come last. Each struct overrides GetHashCode with the same recipe: start from its own
 * seed, then for each field multiply the running value by 31 and add that field's hash. Fixed-size
 * buffers are exposed either as a raw fixed Int32 array or through FixedArray<AssetGuid> views
 * over a byte buffer.
 */
using System.Runtime.InteropServices;
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using Quantum.Collections;
using Quantum.Physics3D;
using Byte = System.Byte;
using SByte = System.SByte;
using Int16 = System.Int16;
using UInt16 = System.UInt16;
using Int32 = System.Int32;
using UInt32 = System.UInt32;
using Int64 = System.Int64;
using UInt64 = System.UInt64;
using Boolean = System.Boolean;
using String = System.String;
using Object = System.Object;
using FlagsAttribute = System.FlagsAttribute;
using SerializableAttribute = System.SerializableAttribute;
using MethodImplAttribute = System.Runtime.CompilerServices.MethodImplAttribute;
using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;
namespace Quantum {
  /// <summary>
  /// Dash at 0 and Jump at 4 show that QBoolean takes 4 bytes, which puts the 8-byte FP Radius at
  /// offset 8 and makes the struct 16 bytes.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct AIBlock : Quantum.IComponent {
    [FieldOffset(0)]
    public QBoolean Dash;
    [FieldOffset(4)]
    public QBoolean Jump;
    [FieldOffset(8)]
    public FP Radius;
    /// <summary>
    /// unchecked lets the multiply-and-add wrap on overflow instead of throwing, even in a checked
    /// build. Unrolled, the result is 83·31³ + Dash·31² + Jump·31 + Radius, which is 2,472,653 +
    /// Dash·961 + Jump·31 + Radius when each name stands for that field's hash. Swapping the order
    /// of two lines therefore changes the value.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 83;
        hashCode = hashCode * 31 + Dash.GetHashCode();
        hashCode = hashCode * 31 + Jump.GetHashCode();
        hashCode = hashCode * 31 + Radius.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// State is placed at offset 0 and Randomize at 4, even though both are declared after FP fields.
  /// The six FP fields fill 8 through 55, and the FPVector3 starts at 56.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct ArrowTrap : Quantum.IComponent {
    [FieldOffset(8)]
    public FP HitTime;
    [FieldOffset(16)]
    public FP MoveAmount;
    /// <summary>
    /// OriginalPosition is hidden from the inspector but still stored in the component and included
    /// in the hash. At 24 bytes it occupies 56 through 79.
    /// </summary>
    [FieldOffset(56)]
    [HideInInspectorAttribute()]
    public FPVector3 OriginalPosition;
    [FieldOffset(4)]
    public QBoolean Randomize;
    [FieldOffset(24)]
    public FP RandomizeRange;
    [FieldOffset(32)]
    public FP Speed;
    [FieldOffset(0)]
    public Int32 State;
    [FieldOffset(40)]
    public FP Timer;
    [FieldOffset(48)]
    public FP WaitTime;
    /// <summary>
    /// The hash follows declaration order (HitTime first), not offset order (State at 0), so
    /// reordering these lines changes every ArrowTrap hash even though the memory layout stays the
    /// same.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 89;
        hashCode = hashCode * 31 + HitTime.GetHashCode();
        hashCode = hashCode * 31 + MoveAmount.GetHashCode();
        hashCode = hashCode * 31 + OriginalPosition.GetHashCode();
        hashCode = hashCode * 31 + Randomize.GetHashCode();
        hashCode = hashCode * 31 + RandomizeRange.GetHashCode();
        hashCode = hashCode * 31 + Speed.GetHashCode();
        hashCode = hashCode * 31 + State.GetHashCode();
        hashCode = hashCode * 31 + Timer.GetHashCode();
        hashCode = hashCode * 31 + WaitTime.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The two AssetGuid fields take 8 bytes each at 0 and 8, five FP fields follow at 8-byte steps
  /// up to 48, and the vector sits at 56.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct BallSpawner : Quantum.IComponent {
    [FieldOffset(0)]
    public AssetGuid BallPrototype;
    [FieldOffset(8)]
    public AssetGuid BallSurface;
    [FieldOffset(16)]
    public FP MaxStartVelocity;
    [FieldOffset(24)]
    public FP MaxTime;
    [FieldOffset(32)]
    public FP MinStartVelocity;
    [FieldOffset(40)]
    public FP MinTime;
    [FieldOffset(48)]
    public FP Timer;
    /// <summary>
    /// randomOffset is an ordinary stored field despite its lower-case name. It takes part in the
    /// hash like the others.
    /// </summary>
    [FieldOffset(56)]
    public FPVector3 randomOffset;
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 97;
        hashCode = hashCode * 31 + BallPrototype.GetHashCode();
        hashCode = hashCode * 31 + BallSurface.GetHashCode();
        hashCode = hashCode * 31 + MaxStartVelocity.GetHashCode();
        hashCode = hashCode * 31 + MaxTime.GetHashCode();
        hashCode = hashCode * 31 + MinStartVelocity.GetHashCode();
        hashCode = hashCode * 31 + MinTime.GetHashCode();
        hashCode = hashCode * 31 + Timer.GetHashCode();
        hashCode = hashCode * 31 + randomOffset.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The four Int32 counts fill 0 through 15. Three 48-byte AssetGuid buffers follow at 16, 64 and
  /// 112, so the Easy buffer ends at 63, the Hard one at 111 and the Medium one at 159. The FP
  /// fields start at 160.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct BlockPhaseSpawner : Quantum.IComponent {
    [FieldOffset(0)]
    public Int32 EasyCount;
    [FieldOffset(4)]
    public Int32 HardCount;
    [FieldOffset(160)]
    public FP MaxTime;
    [FieldOffset(8)]
    public Int32 MediumCount;
    [FieldOffset(168)]
    public FP MinTime;
    [FieldOffset(12)]
    public Int32 PhaseCount;
    [FieldOffset(176)]
    public FP Timer;
    /// <summary>
    /// 48 bytes hold six AssetGuid entries of 8 bytes each. The FramePrinter attribute records that
    /// element type and count so the raw bytes can be shown as an array. Changing the count here
    /// means changing the byte size, the following offsets and the accessor below together.
    /// </summary>
    [FieldOffset(16)]
    [FramePrinter.FixedArray(typeof(AssetGuid), 6)]
    private fixed Byte _BlockPhasesEasy_[48];
    /// <summary>
    /// The getter pins the buffer and wraps its address in a FixedArray with element stride 8 and
    /// length 6, matching the 48-byte buffer above. The Hard and Medium accessors below use the
    /// same numbers.
    /// </summary>
    public FixedArray<AssetGuid> BlockPhasesEasy {
      get {
        fixed (byte* p = _BlockPhasesEasy_) { return new FixedArray<AssetGuid>(p, 8, 6); }
      }
    }
    [FieldOffset(64)]
    [FramePrinter.FixedArray(typeof(AssetGuid), 6)]
    private fixed Byte _BlockPhasesHard_[48];
    public FixedArray<AssetGuid> BlockPhasesHard {
      get {
        fixed (byte* p = _BlockPhasesHard_) { return new FixedArray<AssetGuid>(p, 8, 6); }
      }
    }
    [FieldOffset(112)]
    [FramePrinter.FixedArray(typeof(AssetGuid), 6)]
    private fixed Byte _BlockPhasesMedium_[48];
    public FixedArray<AssetGuid> BlockPhasesMedium {
      get {
        fixed (byte* p = _BlockPhasesMedium_) { return new FixedArray<AssetGuid>(p, 8, 6); }
      }
    }
    /// <summary>
    /// The three arrays are folded in first through FixedArray.GetHashCode, then the scalar fields
    /// follow in declaration order, not offset order.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 101;
        hashCode = hashCode * 31 + BlockPhasesEasy.GetHashCode();
        hashCode = hashCode * 31 + BlockPhasesHard.GetHashCode();
        hashCode = hashCode * 31 + BlockPhasesMedium.GetHashCode();
        hashCode = hashCode * 31 + EasyCount.GetHashCode();
        hashCode = hashCode * 31 + HardCount.GetHashCode();
        hashCode = hashCode * 31 + MaxTime.GetHashCode();
        hashCode = hashCode * 31 + MediumCount.GetHashCode();
        hashCode = hashCode * 31 + MinTime.GetHashCode();
        hashCode = hashCode * 31 + PhaseCount.GetHashCode();
        hashCode = hashCode * 31 + Timer.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// Radius at 0 and Timer at 8 give a 16-byte struct.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct Bomb : Quantum.IComponent {
    [FieldOffset(0)]
    public FP Radius;
    [FieldOffset(8)]
    public FP Timer;
    /// <summary>
    /// With seed 103 the result is 103·961 + Radius·31 + Timer, that is 98,983 + Radius·31 + Timer,
    /// before any wraparound.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 103;
        hashCode = hashCode * 31 + Radius.GetHashCode();
        hashCode = hashCode * 31 + Timer.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The three members are hidden from the inspector but are still stored and hashed.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct BotTrigger : Quantum.IComponent {
    [FieldOffset(0)]
    [HideInInspectorAttribute()]
    public Int32 SequenceCount;
    /// <summary>
    /// Four Int32 slots occupy 4 through 19, which is why TriggerIndex starts at 20.
    /// </summary>
    [FieldOffset(4)]
    [HideInInspectorAttribute()]
    public fixed Int32 SequenceIndices[4];
    [FieldOffset(20)]
    [HideInInspectorAttribute()]
    public Int32 TriggerIndex;
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 107;
        hashCode = hashCode * 31 + SequenceCount.GetHashCode();
        // The fixed statement pins the buffer so the loop can read each slot through the pointer.
        // The loop always hashes all four slots, whatever SequenceCount holds, so the contents of
        // unused slots still change the result.
        fixed (Int32* p = SequenceIndices) {
          for (int i = 0; i < 4; ++i) {
            hashCode = hashCode * 31 + (p + i)->GetHashCode();
          }
        }
        hashCode = hashCode * 31 + TriggerIndex.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The fields and offsets match Bomb, but the seed is 109 instead of 103. A Bullet and a Bomb
  /// with equal Radius and Timer therefore hash differently, by 6·961 = 5,766 before wraparound.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct Bullet : Quantum.IComponent {
    [FieldOffset(0)]
    public FP Radius;
    [FieldOffset(8)]
    public FP Timer;
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 109;
        hashCode = hashCode * 31 + Radius.GetHashCode();
        hashCode = hashCode * 31 + Timer.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// Two AssetGuid fields fill 0 through 15. Nine FP fields follow at 8-byte steps from 16 to 88,
  /// and OriginalAngle takes 96 through 119.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct Cannon : Quantum.IComponent {
    [FieldOffset(0)]
    public AssetGuid BallPrototype;
    [FieldOffset(8)]
    public AssetGuid BallSurface;
    [FieldOffset(16)]
    public FP MaxStartVelocity;
    [FieldOffset(24)]
    public FP MaxTime;
    [FieldOffset(32)]
    public FP MinStartVelocity;
    [FieldOffset(40)]
    public FP MinTime;
    [FieldOffset(96)]
    public FPVector3 OriginalAngle;
    [FieldOffset(48)]
    public FP RotateTimer;
    [FieldOffset(56)]
    public FP Timer;
    [FieldOffset(64)]
    public FP xAngle;
    [FieldOffset(72)]
    public FP xAngleLimit;
    [FieldOffset(80)]
    public FP yAngle;
    [FieldOffset(88)]
    public FP yAngleLimit;
    /// <summary>
    /// Thirteen fields are folded from seed 113 in declaration order, so xAngle and yAngle,
    /// declared last, contribute last.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 113;
        hashCode = hashCode * 31 + BallPrototype.GetHashCode();
        hashCode = hashCode * 31 + BallSurface.GetHashCode();
        hashCode = hashCode * 31 + MaxStartVelocity.GetHashCode();
        hashCode = hashCode * 31 + MaxTime.GetHashCode();
        hashCode = hashCode * 31 + MinStartVelocity.GetHashCode();
        hashCode = hashCode * 31 + MinTime.GetHashCode();
        hashCode = hashCode * 31 + OriginalAngle.GetHashCode();
        hashCode = hashCode * 31 + RotateTimer.GetHashCode();
        hashCode = hashCode * 31 + Timer.GetHashCode();
        hashCode = hashCode * 31 + xAngle.GetHashCode();
        hashCode = hashCode * 31 + xAngleLimit.GetHashCode();
        hashCode = hashCode * 31 + yAngle.GetHashCode();
        hashCode = hashCode * 31 + yAngleLimit.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The four Int32 fields fill 0 through 15, and the two FP fields follow at 16 and 24.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct CaptureArea : Quantum.IComponent {
    [FieldOffset(16)]
    public FP BotRadius;
    [FieldOffset(0)]
    public Int32 CurrentTeamID;
    [FieldOffset(24)]
    public FP Progress;
    [FieldOffset(4)]
    public Int32 ProgressTeamID;
    [FieldOffset(8)]
    public Int32 TeamAContacts;
    [FieldOffset(12)]
    public Int32 TeamBContacts;
    /// <summary>
    /// The hash visits BotRadius first although it sits at 16, because it follows declaration
    /// order.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 127;
        hashCode = hashCode * 31 + BotRadius.GetHashCode();
        hashCode = hashCode * 31 + CurrentTeamID.GetHashCode();
        hashCode = hashCode * 31 + Progress.GetHashCode();
        hashCode = hashCode * 31 + ProgressTeamID.GetHashCode();
        hashCode = hashCode * 31 + TeamAContacts.GetHashCode();
        hashCode = hashCode * 31 + TeamBContacts.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// Two QBoolean fields at 0 and 4 make an 8-byte struct.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct DoorObstacle : Quantum.IComponent {
    [FieldOffset(0)]
    public QBoolean IsFake;
    [FieldOffset(4)]
    public QBoolean IsOpen;
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 131;
        hashCode = hashCode * 31 + IsFake.GetHashCode();
        hashCode = hashCode * 31 + IsOpen.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The struct holds only one hidden 8-byte AssetGuid.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct DynamicSurface : Quantum.IComponent {
    [FieldOffset(0)]
    [HideInInspectorAttribute()]
    public AssetGuid Surface;
    /// <summary>
    /// With one field the result is 137·31 + Surface's hash, that is 4,247 plus that hash.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 137;
        hashCode = hashCode * 31 + Surface.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The offsets fall into bands. Int32 fields run 0 through 96 and PlayerRef sits at 100.
  /// QBooleans run 104 through 156, followed by the UInt32 at 160, the AssetGuid at 168 and the
  /// EntityRef at 176. FP fields run 184 through 416, FPVector2 fields sit at 424 and 440, and
  /// FPVector3 fields take 456 through 551. A new field has to go at an offset that overlaps none
  /// of these.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct FallGirl : Quantum.IComponent {
    [FieldOffset(104)]
    public QBoolean AIControl;
    [FieldOffset(184)]
    public FP AISequenceTimer;
    [FieldOffset(192)]
    public FP AITriggerTimer;
    [FieldOffset(0)]
    public Int32 AIType;
    [FieldOffset(200)]
    public FP Acceleration;
    [FieldOffset(4)]
    public Int32 BotTriggerIndex;
    [FieldOffset(108)]
    public QBoolean CanDash;
    [FieldOffset(8)]
    public Int32 ColliderState;
    [FieldOffset(456)]
    public FPVector3 CorrectionTotal;
    [FieldOffset(12)]
    public Int32 CurrentAction;
    [FieldOffset(208)]
    public FP DashPower;
    [FieldOffset(216)]
    public FP Difficulty;
    [FieldOffset(16)]
    public Int32 DisconnectedTicks;
    [FieldOffset(224)]
    public FP Drag;
    [FieldOffset(112)]
    public QBoolean DynamicRotate;
    [FieldOffset(20)]
    public Int32 EffectID;
    [FieldOffset(232)]
    public FP FallVelocity;
    [FieldOffset(24)]
    public Int32 Finished;
    [FieldOffset(28)]
    public Int32 GettingUp;
    [FieldOffset(116)]
    public QBoolean Grounded;
    [FieldOffset(240)]
    public FP HexaTimer;
    [FieldOffset(248)]
    public FP HitTimer;
    [FieldOffset(32)]
    public Int32 HugMode;
    [FieldOffset(36)]
    public Int32 IgnoreCollision;
    [FieldOffset(120)]
    public QBoolean IsMoving;
    [FieldOffset(124)]
    public QBoolean IsPlayer;
    [FieldOffset(128)]
    public QBoolean Jetpacking;
    [FieldOffset(256)]
    public FP JetpackingTimer;
    [FieldOffset(264)]
    public FP JumpImpulse;
    [FieldOffset(272)]
    public FP JumpTimer;
    [FieldOffset(132)]
    public QBoolean Jumping;
    [FieldOffset(280)]
    public FP MaxSpeed;
    [FieldOffset(288)]
    public FP MaxSpeedMultiplier;
    [FieldOffset(40)]
    public Int32 MeshCollisions;
    [FieldOffset(44)]
    public Int32 MovingBlockCheck;
    /// <summary>
    /// The UInt32 sits at 160, right after the last 4-byte QBoolean at 156, and ends at 163. The
    /// next field is an 8-byte AssetGuid, placed at 168.
    /// </summary>
    [FieldOffset(160)]
    public UInt32 MovingBlockCollisionHack;
    [FieldOffset(48)]
    public Int32 OldGrounded;
    /// <summary>
    /// PlayerRef takes the 4 bytes at 100, between the last Int32 at 96 and the first QBoolean at
    /// 104.
    /// </summary>
    [FieldOffset(100)]
    public PlayerRef Player;
    [FieldOffset(296)]
    public FP PowerUpTimer;
    [FieldOffset(304)]
    public FP RandomJumpTimer;
    [FieldOffset(136)]
    public QBoolean RecoverDash;
    [FieldOffset(140)]
    public QBoolean Reset;
    [FieldOffset(312)]
    public FP ResetTimer;
    [FieldOffset(52)]
    public Int32 SequenceIndex;
    [FieldOffset(320)]
    public FP SlideControlMultiplier;
    [FieldOffset(328)]
    public FP SlideDashTimer;
    [FieldOffset(144)]
    public QBoolean SlideDashing;
    [FieldOffset(336)]
    public FP SlideTime;
    [FieldOffset(148)]
    public QBoolean Sliding;
    [FieldOffset(56)]
    public Int32 SpawnLocation;
    [FieldOffset(344)]
    public FP SpeedMultiplier;
    [FieldOffset(480)]
    public FPVector3 StuckPosition;
    [FieldOffset(352)]
    public FP StuckTimer;
    [FieldOffset(360)]
    public FP StunTimer;
    [FieldOffset(152)]
    public QBoolean Stunned;
    /// <summary>
    /// The two FPVector2 fields at 424 and 440 are 16 bytes apart, two FP values each.
    /// </summary>
    [FieldOffset(424)]
    public FPVector2 SurfaceForceField;
    [FieldOffset(504)]
    public FPVector3 SurfaceRotationPivot;
    [FieldOffset(368)]
    public FP TauntTimer;
    [FieldOffset(60)]
    public Int32 TeamID;
    [FieldOffset(376)]
    public FP WaitTimer;
    [FieldOffset(156)]
    public QBoolean Waiting;
    [FieldOffset(64)]
    public Int32 WaypointIndex;
    [FieldOffset(440)]
    public FPVector2 WaypointOffset;
    [FieldOffset(68)]
    public Int32 checkpointIndex;
    [FieldOffset(72)]
    public Int32 currentEmote;
    [FieldOffset(168)]
    public AssetGuid currentSurface;
    [FieldOffset(76)]
    public Int32 dashTriggerIndex;
    [FieldOffset(384)]
    public FP emoteTimer;
    [FieldOffset(80)]
    public Int32 goalIndex;
    /// <summary>
    /// groundNormal at 528 is the last field, so the struct ends at byte 551.
    /// </summary>
    [FieldOffset(528)]
    public FPVector3 groundNormal;
    [FieldOffset(176)]
    public EntityRef hugTarget;
    [FieldOffset(392)]
    public FP hugTimer;
    [FieldOffset(84)]
    public Int32 jumpTriggerIndex;
    [FieldOffset(88)]
    public Int32 stopTriggerIndex;
    [FieldOffset(400)]
    public FP surfaceAccelerationMultiplier;
    [FieldOffset(408)]
    public FP surfaceDragMultiplier;
    [FieldOffset(416)]
    public FP surfaceSpeedMultiplier;
    [FieldOffset(92)]
    public Int32 targetTileX;
    [FieldOffset(96)]
    public Int32 targetTileY;
    /// <summary>
    /// The chain covers all 79 declared fields in declaration order. Upper-case names come first
    /// and lower-case ones after, which is unrelated to the offsets. When a field is added, a line
    /// for it must be added here too, or the hash will ignore that field.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 139;
        hashCode = hashCode * 31 + AIControl.GetHashCode();
        hashCode = hashCode * 31 + AISequenceTimer.GetHashCode();
        hashCode = hashCode * 31 + AITriggerTimer.GetHashCode();
        hashCode = hashCode * 31 + AIType.GetHashCode();
        hashCode = hashCode * 31 + Acceleration.GetHashCode();
        hashCode = hashCode * 31 + BotTriggerIndex.GetHashCode();
        hashCode = hashCode * 31 + CanDash.GetHashCode();
        hashCode = hashCode * 31 + ColliderState.GetHashCode();
        hashCode = hashCode * 31 + CorrectionTotal.GetHashCode();
        hashCode = hashCode * 31 + CurrentAction.GetHashCode();
        hashCode = hashCode * 31 + DashPower.GetHashCode();
        hashCode = hashCode * 31 + Difficulty.GetHashCode();
        hashCode = hashCode * 31 + DisconnectedTicks.GetHashCode();
        hashCode = hashCode * 31 + Drag.GetHashCode();
        hashCode = hashCode * 31 + DynamicRotate.GetHashCode();
        hashCode = hashCode * 31 + EffectID.GetHashCode();
        hashCode = hashCode * 31 + FallVelocity.GetHashCode();
        hashCode = hashCode * 31 + Finished.GetHashCode();
        hashCode = hashCode * 31 + GettingUp.GetHashCode();
        hashCode = hashCode * 31 + Grounded.GetHashCode();
        hashCode = hashCode * 31 + HexaTimer.GetHashCode();
        hashCode = hashCode * 31 + HitTimer.GetHashCode();
        hashCode = hashCode * 31 + HugMode.GetHashCode();
        hashCode = hashCode * 31 + IgnoreCollision.GetHashCode();
        hashCode = hashCode * 31 + IsMoving.GetHashCode();
        hashCode = hashCode * 31 + IsPlayer.GetHashCode();
        hashCode = hashCode * 31 + Jetpacking.GetHashCode();
        hashCode = hashCode * 31 + JetpackingTimer.GetHashCode();
        hashCode = hashCode * 31 + JumpImpulse.GetHashCode();
        hashCode = hashCode * 31 + JumpTimer.GetHashCode();
        hashCode = hashCode * 31 + Jumping.GetHashCode();
        hashCode = hashCode * 31 + MaxSpeed.GetHashCode();
        hashCode = hashCode * 31 + MaxSpeedMultiplier.GetHashCode();
        hashCode = hashCode * 31 + MeshCollisions.GetHashCode();
        hashCode = hashCode * 31 + MovingBlockCheck.GetHashCode();
        hashCode = hashCode * 31 + MovingBlockCollisionHack.GetHashCode();
        hashCode = hashCode * 31 + OldGrounded.GetHashCode();
        hashCode = hashCode * 31 + Player.GetHashCode();
        hashCode = hashCode * 31 + PowerUpTimer.GetHashCode();
        hashCode = hashCode * 31 + RandomJumpTimer.GetHashCode();
        hashCode = hashCode * 31 + RecoverDash.GetHashCode();
        hashCode = hashCode * 31 + Reset.GetHashCode();
        hashCode = hashCode * 31 + ResetTimer.GetHashCode();
        hashCode = hashCode * 31 + SequenceIndex.GetHashCode();
        hashCode = hashCode * 31 + SlideControlMultiplier.GetHashCode();
        hashCode = hashCode * 31 + SlideDashTimer.GetHashCode();
        hashCode = hashCode * 31 + SlideDashing.GetHashCode();
        hashCode = hashCode * 31 + SlideTime.GetHashCode();
        hashCode = hashCode * 31 + Sliding.GetHashCode();
        hashCode = hashCode * 31 + SpawnLocation.GetHashCode();
        hashCode = hashCode * 31 + SpeedMultiplier.GetHashCode();
        hashCode = hashCode * 31 + StuckPosition.GetHashCode();
        hashCode = hashCode * 31 + StuckTimer.GetHashCode();
        hashCode = hashCode * 31 + StunTimer.GetHashCode();
        hashCode = hashCode * 31 + Stunned.GetHashCode();
        hashCode = hashCode * 31 + SurfaceForceField.GetHashCode();
        hashCode = hashCode * 31 + SurfaceRotationPivot.GetHashCode();
        hashCode = hashCode * 31 + TauntTimer.GetHashCode();
        hashCode = hashCode * 31 + TeamID.GetHashCode();
        hashCode = hashCode * 31 + WaitTimer.GetHashCode();
        hashCode = hashCode * 31 + Waiting.GetHashCode();
        hashCode = hashCode * 31 + WaypointIndex.GetHashCode();
        hashCode = hashCode * 31 + WaypointOffset.GetHashCode();
        hashCode = hashCode * 31 + checkpointIndex.GetHashCode();
        hashCode = hashCode * 31 + currentEmote.GetHashCode();
        hashCode = hashCode * 31 + currentSurface.GetHashCode();
        hashCode = hashCode * 31 + dashTriggerIndex.GetHashCode();
        hashCode = hashCode * 31 + emoteTimer.GetHashCode();
        hashCode = hashCode * 31 + goalIndex.GetHashCode();
        hashCode = hashCode * 31 + groundNormal.GetHashCode();
        hashCode = hashCode * 31 + hugTarget.GetHashCode();
        hashCode = hashCode * 31 + hugTimer.GetHashCode();
        hashCode = hashCode * 31 + jumpTriggerIndex.GetHashCode();
        hashCode = hashCode * 31 + stopTriggerIndex.GetHashCode();
        hashCode = hashCode * 31 + surfaceAccelerationMultiplier.GetHashCode();
        hashCode = hashCode * 31 + surfaceDragMultiplier.GetHashCode();
        hashCode = hashCode * 31 + surfaceSpeedMultiplier.GetHashCode();
        hashCode = hashCode * 31 + targetTileX.GetHashCode();
        hashCode = hashCode * 31 + targetTileY.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// The Int32 fields x and y fill 0 through 7, two QBooleans fill 8 through 15, and timer sits at
  /// 16.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct FallingPlatform : Quantum.IComponent {
    [FieldOffset(8)]
    public QBoolean IsFake;
    [FieldOffset(12)]
    public QBoolean IsFalling;
    [FieldOffset(16)]
    public FP timer;
    [FieldOffset(0)]
    public Int32 x;
    [FieldOffset(4)]
    public Int32 y;
    /// <summary>
    /// The hash follows declaration order (IsFake, IsFalling, timer, x, y), the reverse of the
    /// offset grouping.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 149;
        hashCode = hashCode * 31 + IsFake.GetHashCode();
        hashCode = hashCode * 31 + IsFalling.GetHashCode();
        hashCode = hashCode * 31 + timer.GetHashCode();
        hashCode = hashCode * 31 + x.GetHashCode();
        hashCode = hashCode * 31 + y.GetHashCode();
        return hashCode;
      }
    }
  }
}
namespace Quantum {
  /// <summary>
  /// FlipStatus is at 0, three FP fields follow at 8, 16 and 24, WaitTime is at 32, and the two
  /// 24-byte vectors take 40 through 63 and 64 through 87.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  public unsafe struct FlippingObstacle : Quantum.IComponent {
    [FieldOffset(40)]
    public FPVector3 FlipAmount;
    [FieldOffset(8)]
    public FP FlipSpeed;
    [FieldOffset(0)]
    public Int32 FlipStatus;
    [FieldOffset(16)]
    public FP FlipTime;
    /// <summary>
    /// OriginalRotation is hidden from the inspector but stored and hashed like the visible fields.
    /// </summary>
    [FieldOffset(64)]
    [HideInInspectorAttribute()]
    public FPVector3 OriginalRotation;
    [FieldOffset(24)]
    public FP Timer;
    [FieldOffset(32)]
    public FP WaitTime;
    /// <summary>
    /// The fold starts from seed 151 and runs in declaration order, so FlipAmount, stored at 40,
    /// contributes first.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hashCode = 151;
        hashCode = hashCode * 31 + FlipAmount.GetHashCode();
        hashCode = hashCode * 31 + FlipSpeed.GetHashCode();
        hashCode = hashCode * 31 + FlipStatus.GetHashCode();
        hashCode = hashCode * 31 + FlipTime.GetHashCode();
        hashCode = hashCode * 31 + OriginalRotation.GetHashCode();
        hashCode = hashCode * 31 + Timer.GetHashCode();
        hashCode = hashCode * 31 + WaitTime.GetHashCode();
        return hashCode;
      }
    }
  }
}
