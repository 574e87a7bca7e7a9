namespace Quantum.Physics3D {
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Core;
  using Quantum.Collections;
  using Quantum.Inspector;
  #if QUANTUM_UNITY
  using TrackedAttribute = UnityEngine.Scripting.RequiredByNativeCodeAttribute;
  #endif


  [StructLayout(LayoutKind.Explicit)]
  public struct HingeJoint3D {
    [FieldOffset(0)]
    public FPVector3 Anchor;
    [FieldOffset(24)]
    public FPVector3 ConnectedAnchor;
    [FieldOffset(48)]
    public EntityRef ConnectedEntity;
    [FieldOffset(56)]
    internal Int32 _useAngleLimits;
    [FieldOffset(60)]
    internal Int32 _useMotor;
    [FieldOffset(64)]
    public FP LowerLimitRad;
    [FieldOffset(72)]
    public FP UpperLimitRad;
    [FieldOffset(80)]
    public FP MotorSpeed;
    [FieldOffset(88)]
    public FP MaxMotorTorque;
    [FieldOffset(96)]
    internal FPVector3RawInt _jointAxisLocalRawInt;
    [FieldOffset(108)]
    internal FPVector3RawInt _connectedAxisRawInt;
    [FieldOffset(120)]
    internal FPQuaternionRawInt _relRotRefInv;
    public FPQuaternion RelativeRotationReference {
      set {
        var normalized = FPQuaternion.Normalize(value);
        var inv = normalized.Inverted;
        _relRotRefInv.RawIntX = (int)inv.X.RawValue;
        _relRotRefInv.RawIntY = (int)inv.Y.RawValue;
        _relRotRefInv.RawIntZ = (int)inv.Z.RawValue;
        _relRotRefInv.RawIntW = (int)inv.W.RawValue;
      }
    }
    public HingeJoint3D(FrameBase f, EntityRef jointEntity, FPVector3 axis, NullableFP lowerLimitRad, NullableFP upperLimitRad, NullableFP motorSpeed, NullableFP maxMotorTorque, EntityRef connectedEntity, FPVector3 anchor, FPVector3 connectedAnchor) {
      this.Anchor = anchor;
      this.ConnectedAnchor = connectedAnchor;
      this.ConnectedEntity = connectedEntity;
      if (lowerLimitRad.HasValue || upperLimitRad.HasValue) {
        _useAngleLimits = 1;
        LowerLimitRad = lowerLimitRad.ValueOrDefault(FP.UseableMin);
        UpperLimitRad = upperLimitRad.ValueOrDefault(FP.UseableMax);
      } else {
        _useAngleLimits = 0;
        LowerLimitRad = default;
        UpperLimitRad = default;
      }
      if (motorSpeed.HasValue || maxMotorTorque.HasValue) {
        _useMotor = 1;
        MotorSpeed = motorSpeed.ValueOrDefault(0);
        MaxMotorTorque = maxMotorTorque.ValueOrDefault(FP.UseableMax);
      } else {
        _useMotor = 0;
        MotorSpeed = default;
        MaxMotorTorque = default;
      }
      this._jointAxisLocalRawInt = default;
      this._connectedAxisRawInt = default;
      this._relRotRefInv = default;
      SetAxis(f, jointEntity, axis, resetRelRotRef: true);
    }
    public static Joint3D CreateJoint(FrameBase f, EntityRef jointEntity, FPVector3 axis, NullableFP lowerLimitRad, NullableFP upperLimitRad, NullableFP motorSpeed, NullableFP maxMotorTorque, EntityRef connectedEntity = default, FPVector3 anchor = default, FPVector3 connectedAnchor = default) {
      return new Joint3D {
        _type = JointType3D.HingeJoint,
        HingeJoint = new HingeJoint3D(f, jointEntity, axis, lowerLimitRad, upperLimitRad, motorSpeed, maxMotorTorque, connectedEntity, anchor, connectedAnchor)
      };
    }
    public unsafe void SetAxis(FrameBase f, EntityRef jointEntity, FPVector3 axis, Boolean resetRelRotRef = false) {
      FP length;
      axis = FPVector3.Normalize(axis, out length);
      if (length.RawValue == 0) {
        axis = FPVector3.Right;
      }
      this._jointAxisLocalRawInt.RawIntX = (int)axis.X.RawValue;
      this._jointAxisLocalRawInt.RawIntY = (int)axis.Y.RawValue;
      this._jointAxisLocalRawInt.RawIntZ = (int)axis.Z.RawValue;
      Transform3D* jointEntityTransform;
      if (f.Unsafe.TryGetPointer<Transform3D>(jointEntity, out jointEntityTransform)) {
        var localRot = jointEntityTransform->Rotation.Inverted;
        axis = jointEntityTransform->TransformDirection(axis);
        Transform3D* connectedEntityTransform;
        if (f.Unsafe.TryGetPointer<Transform3D>(this.ConnectedEntity, out connectedEntityTransform)) {
          axis = connectedEntityTransform->InverseTransformDirection(axis);
          localRot = (connectedEntityTransform->Rotation * localRot).Normalized;
        }
        if (resetRelRotRef) {
          this.RelativeRotationReference = localRot;
        }
      } else {
        Assert.Check(false, "Joint Entity {0} must have a Transform3D component.", jointEntity);
      }
      axis = axis.Normalized;
      this._connectedAxisRawInt.RawIntX = (int)axis.X.RawValue;
      this._connectedAxisRawInt.RawIntY = (int)axis.Y.RawValue;
      this._connectedAxisRawInt.RawIntZ = (int)axis.Z.RawValue;
    }
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 17;
        hash = hash * 31 + Anchor.GetHashCode();
        hash = hash * 31 + ConnectedAnchor.GetHashCode();
        hash = hash * 31 + ConnectedEntity.GetHashCode();
        hash = hash * 31 + _useAngleLimits.GetHashCode();
        hash = hash * 31 + _useMotor.GetHashCode();
        hash = hash * 31 + LowerLimitRad.GetHashCode();
        hash = hash * 31 + UpperLimitRad.GetHashCode();
        hash = hash * 31 + MotorSpeed.GetHashCode();
        hash = hash * 31 + MaxMotorTorque.GetHashCode();
        hash = hash * 31 + _jointAxisLocalRawInt.GetHashCode();
        hash = hash * 31 + _connectedAxisRawInt.GetHashCode();
        hash = hash * 31 + _relRotRefInv.GetHashCode();
        return hash;
      }
    }
  }
  [StructLayout(LayoutKind.Explicit)]
  public partial struct SpringJoint3D {
    [FieldOffset(0)]
    public FPVector3 Anchor;
    [FieldOffset(24)]
    public FPVector3 ConnectedAnchor;
    [FieldOffset(48)]
    public EntityRef ConnectedEntity;
    [FieldOffset(56)]
    public FP Spring;
    [FieldOffset(64)]
    public FP Damper;
    [FieldOffset(72)]
    public FP Distance;
    public SpringJoint3D(FP spring, FP damper, FP distance, EntityRef connectedEntity, FPVector3 anchor, FPVector3 connectedAnchor) {
      this.Anchor = anchor;
      this.ConnectedAnchor = connectedAnchor;
      this.ConnectedEntity = connectedEntity;
      this.Spring = spring;
      this.Damper = damper;
      this.Distance = distance;
    }
    public static Joint3D CreateJoint(FP spring, FP damper, FP distance, EntityRef connectedEntity = default, FPVector3 anchor = default, FPVector3 connectedAnchor = default) {
      return new Joint3D {
        _type = JointType3D.SpringJoint,
        SpringJoint = new SpringJoint3D(spring, damper, distance, connectedEntity, anchor, connectedAnchor)
      };
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void SetStiffness(FP frequency, FP dampingRatio, PhysicsBody3D* jointBody, PhysicsBody3D* connectedBody = default) {
      ComputeStiffness(frequency, dampingRatio, jointBody, connectedBody, out Spring, out Damper);
    }
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 17;
        hash = hash * 31 + Anchor.GetHashCode();
        hash = hash * 31 + ConnectedAnchor.GetHashCode();
        hash = hash * 31 + ConnectedEntity.GetHashCode();
        hash = hash * 31 + Spring.GetHashCode();
        hash = hash * 31 + Damper.GetHashCode();
        hash = hash * 31 + Distance.GetHashCode();
        return hash;
      }
    }
  }
  [StructLayout(LayoutKind.Explicit)]
  public struct Joint3D {
    [FieldOffset(0)]
    public Int32 UserTag;
    [FieldOffset(4)]
    internal JointType3D _type;
    [FieldOffset(6)]
    private UInt16 _disabled;
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public FPVector3 Anchor;
    [FieldOffset(32)]
    [FieldOverlap(8)]
    public FPVector3 ConnectedAnchor;
    [FieldOffset(56)]
    [FieldOverlap(8)]
    public EntityRef ConnectedEntity;
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public SpringJoint3D SpringJoint;
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public DistanceJoint3D DistanceJoint;
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public HingeJoint3D HingeJoint;
    public JointType3D Type {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return _type; }
    }
    public Boolean Enabled {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return _disabled == 0; }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set { _disabled = (UInt16)(value ? 0 : 1); }
    }
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 17;
        hash = hash * 31 + UserTag.GetHashCode();
        hash = hash * 31 + _disabled.GetHashCode();
        hash = hash * 31 + _type.GetHashCode();
        switch (_type) {
          case JointType3D.DistanceJoint: hash = hash * 31 + DistanceJoint.GetHashCode(); break;
          case JointType3D.SpringJoint: hash = hash * 31 + SpringJoint.GetHashCode(); break;
          case JointType3D.HingeJoint: hash = hash * 31 + HingeJoint.GetHashCode(); break;
        }
        return hash;
      }
    }
  }
  [StructLayout(LayoutKind.Explicit)]
  public struct Hit3D {
    public const Int32 SIZE = 80;
    [FieldOffset(0)]
    private UInt16 _isTrigger;
    [FieldOffset(2)]
    public UInt16 ShapeUserTag;
    [FieldOffset(4)]
    internal Int32 _staticColliderIndex;
    private const Int32 PenetrationOffset = 8;
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public FP OverlapPenetration;
    [FieldOffset(8)]
    [FieldOverlap(8)]
    public FP CastDistanceNormalized;
    private const Int32 EntityOffset = 16;
    [FieldOffset(16)]
    [FieldOverlap(16)]
    internal EntityRef _entity;
    [FieldOffset(16)]
    [FieldOverlap(16)]
    internal AssetGuid _mapGuid;
    [FieldOffset(24)]
    internal Int64 sqrDistance;
    private const Int32 FirstVector3 = 32;
    [FieldOffset(32)]
    public FPVector3 Point;
    [FieldOffset(56)]
    public FPVector3 Normal;
    public Boolean IsDynamic {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _staticColliderIndex < 0;
      }
    }
    public Boolean IsTrigger {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return _isTrigger == 1; }
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set { _isTrigger = (UInt16)(value ? 1 : 0); }
    }
    public EntityRef Entity {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _staticColliderIndex >= 0 ? default : _entity;
      }
    }
    public ref MapStaticCollider3D GetStaticCollider(FrameThreadSafe f) {
      return ref f.FindAsset<Map>(_mapGuid).StaticColliders3D[_staticColliderIndex];
    }
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 17;
        hash = hash * 31 + _isTrigger.GetHashCode();
        hash = hash * 31 + ShapeUserTag.GetHashCode();
        hash = hash * 31 + _staticColliderIndex.GetHashCode();
        hash = hash * 31 + OverlapPenetration.GetHashCode();
        hash = hash * 31 + _entity.GetHashCode();
        hash = hash * 31 + sqrDistance.GetHashCode();
        hash = hash * 31 + Point.GetHashCode();
        hash = hash * 31 + Normal.GetHashCode();
        return hash;
      }
    }
  }



  public struct HitCollection3D {
    internal enum Modes {
      None,
      Temp,
      Persistent
    }
    private Modes _mode;
    private unsafe Hit3D* _hits3D;
    private Int32 _count;
    private Int32 _capacity;
    public Int32 Count {
      get {
        return _count;
      }
      internal set {
        Assert.Check((UInt32)value <= _capacity);
        _count = value;
      }
    }
    public unsafe Hit3D this[Int32 index] {
      get {
        if ((UInt32)index >= (UInt32)_count)
          throw new IndexOutOfRangeException();
        return _hits3D[index];
      }
    }
    public unsafe Hit3D* HitsBuffer {
      get {
        return _hits3D;
      }
    }
    internal unsafe HitCollection3D(Int32 capacity, Modes mode, FrameContext context) {
      Assert.Check(capacity > 0);
      _count = 0;
      _mode = mode;
      _capacity = capacity;
      if (_mode == Modes.Temp) {
        _hits3D = (Hit3D*)context.TempAllocateAndClear(sizeof(Hit3D) * _capacity, 8);
      }
      else {
        _hits3D = (Hit3D*)context.Allocator.AllocAndClear(sizeof(Hit3D) * _capacity);
      }
    }
    public unsafe void Sort(FPVector3 point) {
      if (_count > 1) {
        for (Int32 i = 0; i < _count; i++) {
          FPVector3 temp = default;
          temp.X.RawValue = point.X.RawValue - _hits3D[i].Point.X.RawValue;
          temp.Y.RawValue = point.Y.RawValue - _hits3D[i].Point.Y.RawValue;
          temp.Z.RawValue = point.Z.RawValue - _hits3D[i].Point.Z.RawValue;
          _hits3D[i].sqrDistance = ((temp.X.RawValue * temp.X.RawValue) >> 16) + ((temp.Y.RawValue * temp.Y.RawValue) >> 16) + ((temp.Z.RawValue * temp.Z.RawValue) >> 16);
        }
        QuickSort(_hits3D, 0, _count - 1);
      }
    }
    public unsafe void SortCastDistance() {
      if (_count > 1) {
        QuickSortCastDistance(_hits3D, 0, _count - 1);
      }
    }
    public unsafe void Free(Native.Allocator allocator) {
      if (_mode == Modes.Persistent) {
        if (this._hits3D != null) {
          allocator.Free(_hits3D);
          _hits3D = default;
        }
        _capacity = 0;
        _count = 0;
      }
    }
    public void Reset() {
      _count = 0;
    }
    public unsafe void Add(Hit3D hit, FrameContext context) {
      if (_count == _capacity) {
        ExpandCapacity(_capacity * 2, context);
      }
      _hits3D[_count++] = hit;
    }
    private unsafe void ExpandCapacity(Int32 newCapacity, FrameContext context) {
      Assert.Check(newCapacity > _capacity);
      Hit3D* newHits;
      if (_mode == Modes.Temp) {
        newHits = (Hit3D*)context.TempAllocateAndClear(sizeof(Hit3D) * newCapacity, 8);
      }
      else {
        newHits = (Hit3D*)context.Allocator.AllocAndClear(sizeof(Hit3D) * newCapacity);
      }
      Native.Utils.Copy(newHits, _hits3D, sizeof(Hit3D) * _capacity);
      if (_mode != Modes.Temp) {
        context.Allocator.Free(_hits3D);
      }
      _hits3D = newHits;
      _capacity = newCapacity;
    }
    private unsafe void QuickSort(Hit3D* A, Int32 lo, Int32 hi) {
      if (lo < hi) {
        var pivot = A[hi].sqrDistance;
        var i = lo;
        for (var j = lo; j < hi; j++) {
          if (A[j].sqrDistance < pivot) {
            var temp = A[i];
            A[i] = A[j];
            A[j] = temp;
            i++;
          }
        }
        var temp2 = A[i];
        A[i] = A[hi];
        A[hi] = temp2;
        var p = i;
        QuickSort(A, lo, p - 1);
        QuickSort(A, p + 1, hi);
      }
    }
    private unsafe void QuickSortCastDistance(Hit3D* A, Int32 lo, Int32 hi) {
      if (lo < hi) {
        var pivot = A[hi].CastDistanceNormalized.RawValue;
        var i = lo;
        for (var j = lo; j < hi; j++) {
          if (A[j].CastDistanceNormalized.RawValue < pivot) {
            var temp = A[i];
            A[i] = A[j];
            A[j] = temp;
            i++;
          }
        }
        var temp2 = A[i];
        A[i] = A[hi];
        A[hi] = temp2;
        var p = i;
        QuickSortCastDistance(A, lo, p - 1);
        QuickSortCastDistance(A, p + 1, hi);
      }
    }
  }
}
