/*
 * Holds the unmanaged value types that a deterministic 3D physics step and its queries use.
 * Island3D collects pointers to manifolds and entries and keeps an intrusive list of joint
 * constraints. ManifoldData3D and CollisionManifold3D hold contact results in fixed byte layouts.
 * They keep entry indices rather than pointers, resolve them through a Scene3D when needed, and
 * cache flags taken from both entries, which must be refreshed whenever the indices change. Other
 * types give raw-integer hashing views, set up narrowphase transforms, overlay query parameter
 * layouts, bound boxes as spheres and hold per-thread scratch storage.
 */
using System;
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
#pragma warning disable 1591

namespace Quantum.Physics3D {
  using Allocator = Photon.Deterministic.Native.Allocator;
  /// <summary>
  /// Groups the manifolds, entries and joint constraints of one island. Call Init before any Add
  /// call and pass the same allocator to every Add call and to Dispose.
  /// </summary>
  internal struct Island3D {
    public Boolean Ignore;
    public Boolean VelocityConstraintsSolved;
    public Boolean PositionConstraintsSolved;
    /// <summary>
    /// Holds an IntPtr to a CollisionManifold3D in each slot. The pointed-to manifolds are not
    /// owned here, so they must stay alive while the island uses them.
    /// </summary>
    public PhysicsCommon.UnsafeBuffer CollisionManifolds;
    public PhysicsCommon.UnsafeBuffer Entries;
    /// <summary>
    /// Address of the first ConstraintData in a singly linked list threaded through
    /// NextInIslandAdr. Zero means the list is empty.
    /// </summary>
    public Int64 JointConstraintHeadAdr;
    
    /// <summary>
    /// Both buffers are created with IntPtr-sized elements, so their capacities count pointers, not
    /// bytes.
    /// </summary>
    public void Init(Allocator allocator, Int32 initialManifoldCapacity = 1024, Int32 initialEntriesCapacity = 2048) {
      CollisionManifolds = PhysicsCommon.UnsafeBuffer.InitBuffer<IntPtr>(allocator, initialManifoldCapacity);
      Entries = PhysicsCommon.UnsafeBuffer.InitBuffer<IntPtr>(allocator, initialEntriesCapacity);
    }
    
    /// <summary>
    /// Takes no allocator and only empties the island for reuse in place; Dispose is what hands the
    /// buffers back. Setting the head to zero drops the joint list without touching the
    /// NextInIslandAdr links of the old nodes.
    /// </summary>
    public void Reset() {
      Ignore = false;
      VelocityConstraintsSolved = false;
      PositionConstraintsSolved = false;
      JointConstraintHeadAdr = 0;
      CollisionManifolds.Reset();
      Entries.Reset();
    }
    
    /// <summary>
    /// The ConditionalAttribute removes every call to this method from builds that do not define
    /// DEBUG.
    /// </summary>
    [System.Diagnostics.ConditionalAttribute("DEBUG")]
    public void AssertInitialized() {
      CollisionManifolds.AssertBufferInitialized<IntPtr>();
      Entries.AssertBufferInitialized<IntPtr>();
    }
    
    public void Dispose(Allocator allocator) {
      CollisionManifolds.Dispose(allocator);
      Entries.Dispose(allocator);
    }
    
    /// <summary>
    /// Stores only the manifold's address. GetNextEntry receives the allocator so that it can claim
    /// the next slot.
    /// </summary>
    public unsafe void AddManifold(Allocator allocator, CollisionManifold3D* manifold) {
      *CollisionManifolds.GetNextEntry<IntPtr>(allocator) = (IntPtr)manifold;
    }
    
    /// <summary>
    /// Pushes the constraint at the head, so walking the list gives the reverse of insertion order.
    /// For example, starting empty and adding C1 then C2 leaves head = C2, C2.next = C1 and C1.next
    /// = 0.
    /// </summary>
    public unsafe void AddJointConstraint(ConstraintData* constraint) {
      constraint->NextInIslandAdr = JointConstraintHeadAdr;
      JointConstraintHeadAdr = (Int64)constraint;
    }
    
    public unsafe void AddEntry(Allocator allocator, Entry3D* entry) {
      *Entries.GetNextEntry<IntPtr>(allocator) = (IntPtr)entry;
    }
  }
  
  /// <summary>
  /// A 32-byte header with an explicit layout. The four Int32 fields fill bytes 0–23 and the 8-byte
  /// TimeOfImpact fills bytes 24–31, which is why SIZE is 32.
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  internal struct ManifoldData3D {
    /// <summary>
    /// CollisionManifold3D uses this value as the offset where its own fields begin, so the
    /// header's layout and SIZE must change together.
    /// </summary>
    public const Int32 SIZE = 32;
    
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    private Flags _flags;
    [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
    private Int32 _entryIdxA;
    [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
    private Int32 _entryIdxB;
    [System.Runtime.InteropServices.FieldOffsetAttribute(12)]
    private Int32 _triIdx;
    [System.Runtime.InteropServices.FieldOffsetAttribute(16)]
    public Int32 NextInMesh;
    [System.Runtime.InteropServices.FieldOffsetAttribute(20)]
    public Int32 BucketIndex;
    [System.Runtime.InteropServices.FieldOffsetAttribute(24)]
    public FP TimeOfImpact;
    
    public Int32 EntryIndexA {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _entryIdxA;
      }
    }
    
    public Int32 EntryIndexB {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _entryIdxB;
      }
    }
    
    public Int32 TriIndex {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _triIdx;
      }
    }
    
    /// <summary>
    /// Setting this property ORs in one bit and clearing it masks that bit out, so the other bits
    /// are kept. For example, flags 10 (IsDynamic|UsesCcd) become 11 when Ignore is set to true.
    /// </summary>
    public Boolean Ignore {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return (this._flags & Flags.Ignore) == Flags.Ignore;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        this._flags = (Flags)(value ? this._flags | Flags.Ignore : this._flags & ~Flags.Ignore);
      }
    }
    
    /// <summary>
    /// The setter is private, so this bit is written only by UpdateCachedState from the two
    /// entries.
    /// </summary>
    public Boolean IsDynamic {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return (this._flags & Flags.IsDynamic) == Flags.IsDynamic;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      private set {
        this._flags = (Flags)(value ? this._flags | Flags.IsDynamic : this._flags & ~Flags.IsDynamic);
      }
    }
    
    public Boolean IsTrigger {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return (this._flags & Flags.IsTrigger) == Flags.IsTrigger;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        this._flags = (Flags)(value ? this._flags | Flags.IsTrigger : this._flags & ~Flags.IsTrigger);
      }
    }
    
    public Boolean UsesCcd {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return (this._flags & Flags.UsesCcd) == Flags.UsesCcd;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      private set {
        this._flags = (Flags)(value ? this._flags | Flags.UsesCcd : this._flags & ~Flags.UsesCcd);
      }
    }
    
    /// <summary>
    /// Each member is a distinct power of two, so any combination fits in one Int32.
    /// </summary>
    [System.Flags]
    public enum Flags : Int32 {
      Ignore = 1,
      IsDynamic = 2,
      IsTrigger = 4,
      UsesCcd = 8,
    }
    
    /// <summary>
    /// Stores the two entry indices and the triangle index. By default it then recomputes the
    /// cached flags. Passing updateCachedState as false leaves IsDynamic and UsesCcd as they were,
    /// so the caller must call UpdateCachedState before reading those flags.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe void SetEntries(Scene3D* scene, Int32 entryIdxA, Int32 entryIdxB, Int32 triIdx = 0, Boolean updateCachedState = true) {
      _entryIdxA = entryIdxA;
      _entryIdxB = entryIdxB;
      _triIdx = triIdx;
      if (updateCachedState) {
        UpdateCachedState(scene);
        CheckCachedStateMatches(scene);
      }
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe void UpdateCachedState(Scene3D* scene) {
      Entry3D* a = (*scene).GetEntryUnchecked(_entryIdxA), b = (*scene).GetEntryUnchecked(_entryIdxB);
      IsDynamic = a->Ref.IsValid && b->Ref.IsValid;
      UsesCcd = a->UsesCcd || b->UsesCcd;
    }
    
    [System.Diagnostics.ConditionalAttribute("DEBUG")]
    public unsafe void CheckCachedStateMatches(Scene3D* scene) {
      Entry3D* a = (*scene).GetEntryUnchecked(_entryIdxA), b = (*scene).GetEntryUnchecked(_entryIdxB);
      Boolean dynamic = a->Ref.IsValid && b->Ref.IsValid, ccd = a->UsesCcd || b->UsesCcd;
      Assert.Check(IsDynamic == dynamic, "Expected 'IsDynamic' {0}: A={1}, B={2}", dynamic, a->Ref, b->Ref);
      Assert.Check(UsesCcd == ccd, "Expected 'UsesCcs' {0}: A={1}, B={2}", ccd, a->UsesCcd, b->UsesCcd);
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe Entry3D* GetEntryA(Scene3D* scene) {
      return (*scene).GetEntryUnchecked(_entryIdxA);
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe Entry3D* GetEntryB(Scene3D* scene) {
      return (*scene).GetEntryUnchecked(_entryIdxB);
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe Boolean TryGetEntryA(Scene3D* scene, out Entry3D* entryA) {
      if ((*scene).EntryIndexIsValid(_entryIdxA)) {
        entryA = (*scene).GetEntryUnchecked(_entryIdxA);
        return true;
      }
      entryA = null;
      return false;
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public unsafe Boolean TryGetEntryB(Scene3D* scene, out Entry3D* entryB) {
      if ((*scene).EntryIndexIsValid(_entryIdxB)) {
        entryB = (*scene).GetEntryUnchecked(_entryIdxB);
        return true;
      }
      entryB = null;
      return false;
    }
  }
  
  /// <summary>
  /// Bundles a manifold pointer with its two resolved entry pointers and an optional triangle
  /// pointer. The pointers must stay consistent with the manifold's stored indices.
  /// </summary>
  internal unsafe struct CollisionManifoldInfo3D {
    public CollisionManifold3D* Manifold;
    public Entry3D* EntryA;
    public Entry3D* EntryB;
    public TriangleCCW* Tri;
    
    /// <summary>
    /// Swaps A and B in the manifold, through SetEntries, and in the cached pointers, keeping the
    /// triangle index. It then toggles NormalInverted rather than negating Normal itself. The
    /// cached flags come out unchanged because both rules are symmetric in A and B.
    /// </summary>
    public void InvertEntries(Scene3D* scene) {
      Manifold->SetEntries(scene, Manifold->EntryIndexB, Manifold->EntryIndexA, Manifold->TriIndex);
      Entry3D* tmp = EntryA;
      EntryA = EntryB;
      EntryB = tmp;
      Manifold->NormalInverted = !Manifold->NormalInverted;
      AssertManifoldInfo(scene);
    }
    
    [System.Diagnostics.ConditionalAttribute("DEBUG")]
    public void AssertManifoldInfo(Scene3D* scene) {
      Assert.Check(Manifold != null);
      Assert.Check(EntryA != null);
      Assert.Check(EntryB != null);
      Entry3D* a;
      Assert.Check(!Manifold->TryGetEntryA(scene, out a) || a->Index == EntryA->Index, Manifold->EntryIndexA, EntryA->Index);
      Entry3D* b;
      Assert.Check(!Manifold->TryGetEntryB(scene, out b) || b->Index == EntryB->Index, Manifold->EntryIndexB, EntryB->Index);
    }
  }
  
  /// <summary>
  /// A 200-byte manifold with an explicit layout. Bytes 0–31 hold the ManifoldData3D header, bytes
  /// 32–47 hold the flags, count and constraint index, bytes 48–79 hold four FP values, bytes
  /// 80–103 hold Normal and bytes 104–199 hold the contact points.
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  internal unsafe struct CollisionManifold3D {
    // offset of _m within CollisionManifold3D
    internal const Int32 MANIFOLD_DATA_OFFSET = 0;
    /// <summary>
    /// Normal spans bytes 80–104, so one FPVector3 takes 24 bytes. Four points therefore take 4 ×
    /// 24 = 96 bytes, which is exactly CONTACT_POINTS_SIZE.
    /// </summary>
    public const Int32 MAX_CONTACT_POINTS = 4;
    // first int within CollisionManifold3D struct
    private const Int32 FIRST_INT_OFFSET = ManifoldData3D.SIZE;
    // first FP within CollisionManifold3D struct
    private const Int32 FIRST_FP_OFFSET = 48;
    // first FPVector3 within CollisionManifold3D struct
    private const Int32 FIRST_VECTOR3_OFFSET = 80;
    // offset of _contactPoints within CollisionManifold3D
    private const Int32 CONTACT_POINTS_OFFSET = 104;
    // size of fixed buffer _contactPoints within CollisionManifold3D
    private const Int32 CONTACT_POINTS_SIZE = 96;
    // size of this struct
    public const Int32 SIZE = CONTACT_POINTS_OFFSET + CONTACT_POINTS_SIZE;
    
    /// <summary>
    /// (Make sure no fields are inserted between this field and the last field in ManifoldData3D)
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    private ManifoldData3D _m;
    /// <summary>
    /// Uses this struct's own Flags enum (Solved, NormalInverted), not the header's.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(32)]
    private Flags _flags;
    [System.Runtime.InteropServices.FieldOffsetAttribute(40)]
    private Int32 _contactPointsCount;
    [System.Runtime.InteropServices.FieldOffsetAttribute(44)]
    private Int32 _constraintDataIdx;
    [System.Runtime.InteropServices.FieldOffsetAttribute(48)]
    public FP Penetration;
    [System.Runtime.InteropServices.FieldOffsetAttribute(56)]
    public FP CombinedRestitution;
    [System.Runtime.InteropServices.FieldOffsetAttribute(64)]
    public FP CombinedStaticFriction;
    [System.Runtime.InteropServices.FieldOffsetAttribute(72)]
    public FP CombinedDynamicFriction;
    [System.Runtime.InteropServices.FieldOffsetAttribute(80)]
    public FPVector3 Normal;
    /// <summary>
    /// Raw storage that the contact-point methods reinterpret as an FPVector3 array indexed by
    /// _contactPointsCount.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(104)]
    internal fixed Byte _contactPoints[CONTACT_POINTS_SIZE];
    
    /// <summary>
    /// Read-only here; change the indices through SetEntries so that the cached header flags follow
    /// them.
    /// </summary>
    public Int32 EntryIndexA {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.EntryIndexA;
      }
    }
    
    public Int32 EntryIndexB {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.EntryIndexB;
      }
    }
    
    public Int32 BucketIndex {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.BucketIndex;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        _m.BucketIndex = value;
      }
    }
    
    public Int32 TriIndex {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.TriIndex;
      }
    }
    
    public Int32 NextInMesh {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.NextInMesh;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        _m.NextInMesh = value;
      }
    }
    
    public Boolean Ignore {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.Ignore;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        _m.Ignore = value;
      }
    }
    
    /// <summary>
    /// Has no setter at this level because the value is derived from the entries inside the header.
    /// </summary>
    public Boolean IsDynamic {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.IsDynamic;
      }
    }
    
    public Boolean UsesCcd {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.UsesCcd;
      }
    }
    
    public FP TimeOfImpact {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _m.TimeOfImpact;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        _m.TimeOfImpact = value;
      }
    }
    
    public Boolean Solved {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return (this._flags & Flags.Solved) == Flags.Solved;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        this._flags = (Flags)(value ? this._flags | Flags.Solved : this._flags & ~Flags.Solved);
      }
    }
    
    /// <summary>
    /// Toggled by CollisionManifoldInfo3D.InvertEntries whenever A and B are swapped. Normal itself
    /// is left unchanged.
    /// </summary>
    public Boolean NormalInverted {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return (this._flags & Flags.NormalInverted) == Flags.NormalInverted;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        this._flags = (Flags)(value ? this._flags | Flags.NormalInverted : this._flags & ~Flags.NormalInverted);
      }
    }
    
    /// <summary>
    /// Grows only through AddContactPoint, which stops at MAX_CONTACT_POINTS.
    /// </summary>
    public Int32 ContactPointsCount {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _contactPointsCount;
      }
    }
    
    public Int32 ConstraintDataIndex {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _constraintDataIdx;
      }
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      set {
        _constraintDataIdx = value;
      }
    }
    
    /// <summary>
    /// Points past MAX_CONTACT_POINTS are dropped; the first ones found are kept.
    /// </summary>
    public static void AddContactPoint(CollisionManifold3D* m, ref FPVector3 point) {
      // Once four points are stored, a fifth call returns here without changing anything.
      if (m->_contactPointsCount >= MAX_CONTACT_POINTS)
        return;
      ((FPVector3*)m->_contactPoints)[m->_contactPointsCount++] = point;
    }
    
    /// <summary>
    /// Casting to UInt32 rejects negative indices in the same comparison. For example, -1 becomes
    /// 4294967295, which is never below the count.
    /// </summary>
    public static FPVector3 GetContactPoint(CollisionManifold3D* m, Int32 index) {
      Assert.Check((UInt32)index < (UInt32)m->_contactPointsCount, index, m->_contactPointsCount);
      return ((FPVector3*)m->_contactPoints)[index];
    }
    
    /// <summary>
    /// Requires at least one point, since the count is the divisor. Each component is summed, then
    /// its raw value is divided by the count with integer division. For example, raw X values 10,
    /// 20 and 31 sum to 61, and 61 / 3 gives 20.
    /// </summary>
    public static FPVector3 GetAverageContactPoint(CollisionManifold3D* m) {
      Assert.Check(m->_contactPointsCount > 0);
      FPVector3 sum = default;
      for (Int32 i = 0; i < m->_contactPointsCount; ++i) {
        sum += ((FPVector3*)m->_contactPoints)[i];
      }
      sum.X.RawValue /= m->_contactPointsCount;
      sum.Y.RawValue /= m->_contactPointsCount;
      sum.Z.RawValue /= m->_contactPointsCount;
      return sum;
    }
    
    [System.Flags]
    public enum Flags : Int32 {
      Solved = 1,
      NormalInverted = 2,
    }
    
    /// <summary>
    /// Unlike the header's overload, triIdx is required here. The call forwards to _m so that the
    /// cached flags are refreshed there.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void SetEntries(Scene3D* scene, Int32 entryIdxA, Int32 entryIdxB, Int32 triIdx, Boolean updateCachedState = true) {
      _m.SetEntries(scene, entryIdxA, entryIdxB, triIdx, updateCachedState);
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Entry3D* GetEntryA(Scene3D* scene) {
      return _m.GetEntryA(scene);
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Entry3D* GetEntryB(Scene3D* scene) {
      return _m.GetEntryB(scene);
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Boolean TryGetEntryA(Scene3D* scene, out Entry3D* entryA) {
      return _m.TryGetEntryA(scene, out entryA);
    }
    
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Boolean TryGetEntryB(Scene3D* scene, out Entry3D* entryB) {
      return _m.TryGetEntryB(scene, out entryB);
    }
  }
  
  /// <summary>
  /// <para>Used to hash an FPVector3.</para>
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  internal struct FPVector3RawInt {
    public const Int32 SIZE = 12;
    public const Int32 ALIGNMENT = 4;
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    public Int32 RawIntX;
    [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
    public Int32 RawIntY;
    [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
    public Int32 RawIntZ;
    
    /// <summary>
    /// Folds each component into the hash with multiplier 31, starting from 17. The unchecked block
    /// lets overflow wrap instead of throwing. For an all-zero vector: 17·31 = 527, then 16337,
    /// then 506447.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 17;
        hash = hash * 31 + RawIntX;
        hash = hash * 31 + RawIntY;
        hash = hash * 31 + RawIntZ;
        return hash;
      }
    }
    
    /// <summary>
    /// Widens each Int32 back into the FP raw value with no scaling, so the result is bit-exact
    /// with what was stored.
    /// </summary>
    public static explicit operator FPVector3(FPVector3RawInt raw) {
      FPVector3 qfp;
      qfp.X.RawValue = raw.RawIntX;
      qfp.Y.RawValue = raw.RawIntY;
      qfp.Z.RawValue = raw.RawIntZ;
      return qfp;
    }
    
    /// <summary>
    /// Each (int) cast keeps only the low 32 bits of the raw value. A round trip through this type
    /// is exact only when every raw component fits in an Int32.
    /// </summary>
    public static explicit operator FPVector3RawInt(FPVector3 fp) {
      return new FPVector3RawInt { RawIntX = (int)fp.X.RawValue, RawIntY = (int)fp.Y.RawValue, RawIntZ = (int)fp.Z.RawValue };
    }
  }
  
  /// <summary>
  /// <para>Used to hash an FPQuaternion.</para>
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  internal struct FPQuaternionRawInt {
    public const Int32 SIZE = 16;
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    public Int32 RawIntX;
    [System.Runtime.InteropServices.FieldOffsetAttribute(4)]
    public Int32 RawIntY;
    [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
    public Int32 RawIntZ;
    [System.Runtime.InteropServices.FieldOffsetAttribute(12)]
    public Int32 RawIntW;
    
    /// <summary>
    /// Uses the same 17/31 polynomial as the vector version, with W folded in last, so the order of
    /// the components changes the result.
    /// </summary>
    public override Int32 GetHashCode() {
      unchecked {
        var hash = 17;
        hash = hash * 31 + RawIntX;
        hash = hash * 31 + RawIntY;
        hash = hash * 31 + RawIntZ;
        hash = hash * 31 + RawIntW;
        return hash;
      }
    }
    
    public static explicit operator FPQuaternion(FPQuaternionRawInt raw) {
      FPQuaternion qfp;
      qfp.X.RawValue = raw.RawIntX;
      qfp.Y.RawValue = raw.RawIntY;
      qfp.Z.RawValue = raw.RawIntZ;
      qfp.W.RawValue = raw.RawIntW;
      return qfp;
    }
    
    /// <summary>
    /// Casts each raw value to int the same way the vector operator does, with the same rule that a
    /// round trip is exact only when each raw value fits in an Int32.
    /// </summary>
    public static explicit operator FPQuaternionRawInt(FPQuaternion fp) {
      return new FPQuaternionRawInt { RawIntX = (int)fp.X.RawValue, RawIntY = (int)fp.Y.RawValue, RawIntZ = (int)fp.Z.RawValue, RawIntW = (int)fp.W.RawValue };
    }
  }
  
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
  internal unsafe partial struct NarrowData3D {
    public FPVector3 Position;
    public FPVector3 RotatedRight;
    public FPVector3 RotatedUp;
    public FPVector3 RotatedForward;
    public FPQuaternion RotationInverse;
    public CustomEdgesBox BoxEdges;
    public CustomPlanesBox BoxPlanes;
    public CustomEdgesBox BoxEdgesRotated;
    public CustomPlanesBox BoxPlanesRotated;
    
    /// <summary>
    /// Builds the shape's world transform from the body transform and passes it to Init. When
    /// deltaTime is given, the transform is first moved forward by one step of linear and angular
    /// velocity. useCachedRot reports whether the shape's local rotation is the identity, in which
    /// case the body rotation is used unchanged.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static void InitFromTransform(NarrowData3D* narrow, Entry3D* entry, FPVector3 tPos, FPQuaternion tRot, out Boolean useCachedRot, FP? deltaTime = null) {
      Assert.Check(entry->Shape != null);
      Assert.Check(entry->Shape->_type != Shape3DType.Compound);
      if (deltaTime != null) {
        // Velocity and AngularVelocity are read from Body3D, so prediction needs a dynamic body.
        Assert.Check(entry->HasDynamicBody);
        FPVector3 dp = entry->Body3D->Velocity * deltaTime.Value;
        FPVector3 daV = entry->Body3D->AngularVelocity * deltaTime.Value;
        // Treats the angular step as Euler angles: Y is yaw, X is pitch and Z is roll.
        FPQuaternion qdYawPitchRoll = FPQuaternion.CreateFromYawPitchRoll(daV.Y, daV.X, daV.Z);
        FPVector3 rComRotated = entry->RotatedCenterOfMass;
        // Rotating the zero vector would give zero anyway, so the rotation is skipped for that
        // common case.
        if (rComRotated != default(FPVector3)) {
          // Rotate center of mass to prepare for removal.
          rComRotated = qdYawPitchRoll * rComRotated;
        }
        
        // Adding the center-of-mass offset and then subtracting its rotated form turns the
        // rotation about the body origin into a rotation about the center of mass. With a zero
        // offset this reduces to a pure translation by dp.
        tPos += dp + entry->RotatedCenterOfMass - rComRotated;
        // The delta rotation is multiplied on the left, so it is applied on top of the existing
        // rotation rather than in the body's local frame.
        tRot = qdYawPitchRoll * tRot;
      }
      
      // Shift transform by local position.
      var localPos = entry->Shape->LocalTransform.Position;
      // The local offset is rotated by the already-predicted tRot, so it follows the body's new
      // orientation.
      if (localPos != default(FPVector3)) {
        tPos += tRot * localPos;
      }
      
      // Check if the rotation is actually relevant because many bodies
      // will not have a local shape rotation applied.
      useCachedRot = FPQuaternion.IsIdentity(entry->Shape->LocalTransform.Rotation);
      // When the local rotation is the identity it is skipped, and the caller can reuse rotation
      // data already computed for the body.
      if (!useCachedRot) {
        // Multiplying on the right applies the shape's local rotation inside the body's frame.
        tRot = tRot * entry->Shape->LocalTransform.Rotation;
      }
      
      // Init
      Init(narrow, entry, tPos, tRot);
    }
  }
  
  /// <summary>
  /// A 184-byte union in which the three query layouts share one block of memory. The first-hit
  /// flag sits at byte 0, Transform covers bytes 8–87 and Shape starts at byte 88. Only the view
  /// that matches the query being run should be read.
  /// </summary>
  [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
  internal struct QueryParameters3D {
    public const int SIZE = 184;
    
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    [FieldOverlapAttribute(0)]
    public ShapeOverlapParameters3D ShapeOverlap;
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    [FieldOverlapAttribute(0)]
    public ShapeCastParameters3D ShapeCast;
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    [FieldOverlapAttribute(0)]
    public LinecastParameters3D Linecast;
    /// <summary>
    /// Overlaps the first-hit field of the ShapeCast and Linecast views. ShapeOverlap maps nothing
    /// at byte 0.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
    [FieldOverlapAttribute(0)]
    private Int32 _firstHitOnly;
    [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
    [FieldOverlapAttribute(0)]
    public Transform3D Transform;
    /// <summary>
    /// Starts at the same offset, 88, as the Shape fields of the ShapeCast and ShapeOverlap views.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffsetAttribute(88)]
    [FieldOverlapAttribute(0)]
    public Shape3D Shape;
    
    /// <summary>
    /// Only a stored 1 counts as true; zero or any other value reads as false.
    /// </summary>
    public Boolean FirstHitOnly {
      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
      get {
        return _firstHitOnly == 1;
      }
    }
    
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct ShapeCastParameters3D {
      public const Int32 SIZE = 184;
      /// <summary>
      /// OffsetPosition and OffsetTransform are both 8 because Start is the first field of the
      /// transform region.
      /// </summary>
      public const Int32 OffsetFho = 0;
      public const Int32 OffsetPosition = 8;
      public const Int32 OffsetTransform = 8;
      public const Int32 OffsetRotation = 32;
      public const Int32 OffsetTranslation = 64;
      public const Int32 OffsetShape = 88;
      
      [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
      private Int32 _firstHitOnly;
      [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
      public FPVector3 Start;
      [System.Runtime.InteropServices.FieldOffsetAttribute(32)]
      public FPQuaternion Rotation;
      [System.Runtime.InteropServices.FieldOffsetAttribute(64)]
      public FPVector3 Translation;
      [System.Runtime.InteropServices.FieldOffsetAttribute(88)]
      public Shape3D Shape;
      
      /// <summary>
      /// Read-only in this view. Linecast has the only setter, which writes exactly 0 or 1.
      /// </summary>
      public Boolean FirstHitOnly {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        get {
          return _firstHitOnly == 1;
        }
      }
    }
    
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct LinecastParameters3D {
      /// <summary>
      /// Ends at End: 64 + 24 = 88 bytes, so a linecast never touches the Shape region.
      /// </summary>
      public const Int32 SIZE = 88;
      
      [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
      private Int32 _firstHitOnly;
      [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
      public FPVector3 Start;
      [System.Runtime.InteropServices.FieldOffsetAttribute(64)]
      public FPVector3 End;
      
      public Boolean FirstHitOnly {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        get {
          return _firstHitOnly == 1;
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        set {
          // Storing exactly 1 or 0 keeps the getter's == 1 test consistent with what was written.
          _firstHitOnly = (value ? 1 : 0);
        }
      }
    }
    
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct ShapeOverlapParameters3D {
      public const Int32 SIZE = 184;
      
      [System.Runtime.InteropServices.FieldOffsetAttribute(8)]
      public FPVector3 Position;
      [System.Runtime.InteropServices.FieldOffsetAttribute(32)]
      public FPQuaternion Rotation;
      [System.Runtime.InteropServices.FieldOffsetAttribute(88)]
      public Shape3D Shape;
    }
  }
}

namespace Quantum.Physics3D {
  using Allocator = Photon.Deterministic.Native.Allocator;

  /// <summary>
  /// An axis-aligned box whose bounds are raw FP values stored as Int32.
  /// </summary>
  internal struct IntAABB {
    public Int32 MinX;
    public Int32 MaxX;
    public Int32 MinY;
    public Int32 MaxY;
    public Int32 MinZ;
    public Int32 MaxZ;
    
    /// <summary>
    /// Returns, as a raw FP value, the length of the half-diagonal, which is the radius of a sphere
    /// around the box center that encloses the box. Each width is halved, squared as a fixed-point
    /// product and summed before the square root. For example, a box 2.0 wide on every axis has
    /// half-widths of 1.0, so the sum is 3.0 and the result is about 1.732.
    /// </summary>
    public Int64 GetBroadRadiusRaw() {
      // The subtraction happens in Int32 before the value is widened to Int64. Only the squaring
      // uses 64-bit arithmetic.
      Int64 hx = (MaxX - MinX) >> 1;
      Int64 hy = (MaxY - MinY) >> 1;
      Int64 hz = (MaxZ - MinZ) >> 1;
      // Shifting each product right by FRACTIONAL_BITS turns a raw-times-raw product back into a
      // raw FP value.
      Int64 len = ((hx * hx) >> FP.FRACTIONAL_BITS) + ((hy * hy) >> FP.FRACTIONAL_BITS) + ((hz * hz) >> FP.FRACTIONAL_BITS);
      return FPMath.SqrtRaw(len);
    }
  }
  
  /// <summary>
  /// Thread's temporary local storage.
  /// </summary>
  internal unsafe struct Tls {
    public PhysicsCommon.ActiveEntryList QueryAll;
    public PhysicsCommon.ActiveEntryList QueryDynamic;
    public PhysicsCommon.ActiveEntryList QueryKinematic;
    public PhysicsCommon.ActiveEntryList QueryKinematicTrigger;
    public PhysicsCommon.ActiveEntryList QueryStatic;
    public PhysicsCommon.ActiveEntryList QueryStaticTrigger;
    public PhysicsCommon.ActiveEntryList Dynamic;
    public PhysicsCommon.ActiveEntryList Kinematic;
    public PhysicsCommon.ActiveEntryList KinematicTrigger;
    public PhysicsCommon.ActiveEntryList Static;
    public PhysicsCommon.ActiveEntryList StaticTrigger;
    public Entry3D Entry;
    
    public CollisionManifold3D Manifold;
    public PhysicsCollider3D Collider3D;
    public Transform3D Transform3D;
    public Gjk3D.SimplexData3D SimplexData;
    public Gjk3D.SimplexDataPointers3D SimplexPointers;
    
    /// <summary>
    /// A per-thread sequence value kept alongside the triangle mailboxes.
    /// </summary>
    public UInt64 OverlapSequence;
    
    /// <summary>
    /// A zeroed UInt64 array owned by this struct. It is allocated by EnsureMailboxesCapacity and
    /// released by Free.
    /// </summary>
    private UInt64* _trianglesMailboxes;
    private Int32 _trianglesMailboxesCapacity;
    /// <summary>
    /// Setting the capacity back to zero makes the next EnsureMailboxesCapacity call allocate
    /// again. Calling Free twice is harmless because of the null check.
    /// </summary>
    public void Free(Allocator allocator) {
      if (_trianglesMailboxes != null) {
        allocator.Free(_trianglesMailboxes);
        _trianglesMailboxes = null;
      }
      _trianglesMailboxesCapacity = 0;
    }
    /// <summary>
    /// The returned pointer stays valid only until a later call grows the array or Free runs.
    /// </summary>
    public UInt64* GetTrianglesMailboxes(Allocator allocator, Int32 ensureCapacity) {
      EnsureMailboxesCapacity(allocator, ensureCapacity);
      return _trianglesMailboxes;
    }
    public void EnsureMailboxesCapacity(Allocator allocator, Int32 capacity) {
      // Reallocates only when the array is missing or too small, so capacity never shrinks. For
      // example, with capacity 100, a request for 50 changes nothing, while a request for 150
      // frees the old array and allocates 150 cleared slots. Earlier contents are not copied over.
      if (_trianglesMailboxesCapacity < capacity || _trianglesMailboxes == null) {
        if (_trianglesMailboxes != null) {
          allocator.Free(_trianglesMailboxes);
        }
        _trianglesMailboxesCapacity = capacity;
        _trianglesMailboxes = (UInt64*)allocator.AllocAndClear(sizeof(UInt64) * _trianglesMailboxesCapacity);
      }
    }
  }
}
