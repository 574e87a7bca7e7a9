/*
 * Holds the per-entity state of a 2D character controller at fixed byte offsets: grounded and
 * jumped flags, a broadphase query slot, a config asset reference, a top speed and a 2D velocity.
 * Init clears the grounded flag and velocity and then calls SetConfig. SetConfig stores the config
 * reference and copies its MaxSpeed. When no config is passed, SetConfig looks up the default
 * config asset in the frame.
 */
using System;
using Photon.Deterministic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Quantum {

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct CharacterController2D : IComponent {

    [FieldOffset(0)]
    private byte _grounded;

    [FieldOffset(1)]
    private byte _jumped;

    [FieldOffset(2)]
    private short _padding;

    [FieldOffset(4)]
    private Int32 _broadphaseQueryIndexPlusOne;

    [FieldOffset(8)]
    private AssetRefCharacterController2DConfig _config;

    [FieldOffset(16)]
    public FP MaxSpeed;

    [FieldOffset(24)]
    public FPVector2 Velocity;

    public Boolean Grounded {
      set {
        _grounded = value ? (byte)1 : (byte)0;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Init(Core.FrameBase frame, CharacterController2DConfig config = null) {
      Init((FrameThreadSafe)frame, config);
    }

    public void Init(FrameThreadSafe frame, CharacterController2DConfig config = null) {
      Grounded = false;
      Velocity = default;
      SetConfig(frame, config);
    }

    public void SetConfig(FrameThreadSafe frame, CharacterController2DConfig config = null) {
      if (config == null) {
        // Note: hardcoded config access
        config = frame.FindAsset<CharacterController2DConfig>((AssetGuid)CharacterController2DConfig.DEFAULT_ID);
      }
      _config = config;
      // MaxSpeed is copied, so it can be changed on the component without touching the asset;
      // calling SetConfig again overwrites it.
      MaxSpeed = config.MaxSpeed;
    }

    /// <summary>
    /// Fields are written or read in this fixed order, which must match on both sides. _padding is
    /// not part of the stream, and the config travels only as its asset id value.
    /// </summary>
    public static void Serialize(void* ptr, FrameSerializer serializer) {
      var p = (CharacterController2D*)ptr;
      serializer.Stream.Serialize(&p->_grounded);
      serializer.Stream.Serialize(&p->_jumped);
      serializer.Stream.Serialize(&p->_broadphaseQueryIndexPlusOne);
      serializer.Stream.Serialize(&p->_config.Id.Value);
      FP.Serialize(&p->MaxSpeed, serializer);
      FPVector2.Serialize(&p->Velocity, serializer);
    }
  }
}
