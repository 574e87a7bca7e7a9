/*
 * Lays out per-pair collision data for a 2D physics scene as fixed-offset structs that are reached
 * through raw pointers. ManifoldData2D holds the two scene entry indices, a time-of-impact value
 * and a flag word. It also caches two flags derived from the entries, which SetEntries recomputes
 * and DEBUG builds verify. CollisionManifold2D embeds that block at offset 0 and appends its own
 * flags, contact count, constraint index, combined material values, a normal and an inline buffer
 * for up to two contact points. CollisionManifoldInfo2D pairs a manifold pointer with its two
 * entry pointers and can swap A and B while keeping indices, pointers and the normal-inverted bit
 * in step.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;

  /// <summary>
  /// The explicit layout places _flags at 0, the entry indices at 4 and 8, and TimeOfImpact at 16,
  /// which reaches SIZE 24 and leaves bytes 12 to 15 unused.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  internal struct ManifoldData2D {

    /// <summary>
    /// This value must stay equal to the real extent of the fields below, because
    /// CollisionManifold2D starts its own fields at ManifoldData2D.SIZE; growing this block without
    /// raising SIZE would make the two overlap.
    /// </summary>
    public const Int32 SIZE = 4 * 2 + 8 + 8;

    /// <summary>
    /// These bits belong to this block's own flag word and are independent of
    /// CollisionManifold2D.Flags, which reuses the same bit values for other meanings.
    /// </summary>
    [FlagsAttribute]
    public enum Flags : Int32 {
      Ignore     = 1 << 0,
      IsDynamic  = 1 << 1,
      IsTrigger  = 1 << 2,
      UsesCcd    = 1 << 3,
    }

    [FieldOffset(0)] private Flags _flags;

    [FieldOffset(0 * 4 + 4)] private Int32 _entryIdxA;
    [FieldOffset(1 * 4 + 4)] private Int32 _entryIdxB;

    [FieldOffset(2 * 4 + 8)] public FP TimeOfImpact;

    public Int32 EntryIndexA {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _entryIdxA;
    }

    public Int32 EntryIndexB {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _entryIdxB;
    }

    /// <summary>
    /// Each flag setter sets or clears only its own bit and keeps the rest, so setting Ignore on
    /// flags 0b0110 gives 0b0111 and clearing it gives 0b0110 back.
    /// </summary>
    public Boolean Ignore {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => (_flags & Flags.Ignore) == Flags.Ignore;
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      set => _flags = value ? (_flags | Flags.Ignore) : (_flags & ~Flags.Ignore);
    }
    
    /// <summary>
    /// The setter is private, and in this file only UpdateCachedState writes IsDynamic and UsesCcd,
    /// so outside code sees them as read-only caches of the entries' state.
    /// </summary>
    public Boolean IsDynamic {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => (_flags & Flags.IsDynamic) == Flags.IsDynamic;
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      private set => _flags = value ? (_flags | Flags.IsDynamic) : (_flags & ~Flags.IsDynamic);
    }
    
    public Boolean IsTrigger {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => (_flags & Flags.IsTrigger) == Flags.IsTrigger;
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      set => _flags = value ? (_flags | Flags.IsTrigger) : (_flags & ~Flags.IsTrigger);
    }

    public Boolean UsesCcd {
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => (_flags & Flags.UsesCcd) == Flags.UsesCcd;
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      private set => _flags = value ? (_flags | Flags.UsesCcd) : (_flags & ~Flags.UsesCcd);
    }

    /// <summary>
    /// Stores both indices before recomputing, so the cached flags describe the new pair. Passing
    /// updateCachedState false leaves IsDynamic and UsesCcd as they were for the previous pair, so
    /// the caller must know they still hold.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe void SetEntries(Scene2D* scene, int entryIdxA, int entryIdxB, bool updateCachedState = true) {
      _entryIdxA = entryIdxA;
      _entryIdxB = entryIdxB;
      if (updateCachedState) {
        UpdateCachedState(scene);
        CheckCachedStateMatches(scene);
      }
    }

    /// <summary>
    /// Looks up both entries without bounds checks, so both indices must be valid in scene.
    /// IsDynamic needs a valid Ref on both entries while UsesCcd needs UseCCD on either one. For
    /// example, A valid and B invalid gives IsDynamic false. Both rules are symmetric, so swapping
    /// A and B yields the same flags.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe void UpdateCachedState(Scene2D* scene) {
      var entryA = scene->GetEntryUnchecked(_entryIdxA);
      var entryB = scene->GetEntryUnchecked(_entryIdxB);
      IsDynamic = entryA->Ref.IsValid && entryB->Ref.IsValid;
      UsesCcd   = entryA->UseCCD || entryB->UseCCD;
    }
    
    /// <summary>
    /// Recomputes both flags independently and asserts that they match the cache;
    /// Conditional("DEBUG") removes every call to it when DEBUG is not defined.
    /// </summary>
    [Conditional("DEBUG")]
    public unsafe void CheckCachedStateMatches(Scene2D* scene) {
      var entryA = scene->GetEntryUnchecked(_entryIdxA);
      var entryB = scene->GetEntryUnchecked(_entryIdxB);
      bool isDynamic = entryA->Ref.IsValid && entryB->Ref.IsValid;
      bool usesCcd   = entryA->UseCCD || entryB->UseCCD;
      Assert.Check(IsDynamic == isDynamic, "Expected 'IsDynamic' {0}: A={1}, B={2}", isDynamic, entryA->Ref, entryB->Ref);
      Assert.Check(   UsesCcd ==    usesCcd,  "Expected 'UsesCcs' {0}: A={1}, B={2}",    usesCcd, entryA->UseCCD, entryB->UseCCD);
    }

    /// <summary>
    /// These unchecked lookups return whatever the scene holds at the stored index; TryGetEntryA
    /// and TryGetEntryB validate the index first.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Entry2D* GetEntryA(Scene2D* scene) {
      return scene->GetEntryUnchecked(_entryIdxA);
    }

    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Entry2D* GetEntryB(Scene2D* scene) {
      return scene->GetEntryUnchecked(_entryIdxB);
    }
    
    /// <summary>
    /// If the scene rejects the index, entryA is set to null and false is returned, so callers must
    /// test the result before dereferencing.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Boolean TryGetEntryA(Scene2D* scene, out Entry2D* entryA) {
      if (scene->EntryIndexIsValid(_entryIdxA)) {
        entryA = scene->GetEntryUnchecked(_entryIdxA);
        return true;
      } else {
        entryA = null;
        return false;
      }
    }

    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Boolean TryGetEntryB(Scene2D* scene, out Entry2D* entryB) {
      if (scene->EntryIndexIsValid(_entryIdxB)) {
        entryB = scene->GetEntryUnchecked(_entryIdxB);
        return true;
      } else {
        entryB = null;
        return false;
      }
    }
  }

  /// <summary>
  /// Holds raw pointers to a manifold and its two entries without owning any of them; EntryA and
  /// EntryB are meant to match the manifold's stored indices, as AssertManifoldInfo checks.
  /// </summary>
  internal struct CollisionManifoldInfo2D {

    public unsafe CollisionManifold2D* Manifold;
    public unsafe Entry2D*             EntryA;
    public unsafe Entry2D*             EntryB;

    public unsafe CollisionManifoldInfo2D(CollisionManifold2D* m, Entry2D* entryA, Entry2D* entryB) {
      Manifold = m;
      EntryA   = entryA;
      EntryB   = entryB;
    }

    /// <summary>
    /// Swaps A and B in three places that must stay consistent: the manifold's indices through
    /// SetEntries, which also recomputes the cached flags; the local entry pointers; and the
    /// NormalInverted bit. The Normal vector itself is left untouched, and calling this twice
    /// restores the original state.
    /// </summary>
    public unsafe void InvertEntries(Scene2D* scene) {
      Manifold->SetEntries(scene, Manifold->EntryIndexB, Manifold->EntryIndexA);

      var temp = EntryA;
      EntryA   = EntryB;
      EntryB   = temp;

      Manifold->NormalInverted = !Manifold->NormalInverted;

      AssertManifoldInfo(scene);
    }

    /// <summary>
    /// The null checks run first. An index is compared only when the manifold's stored index is
    /// valid in the scene, so an invalid index passes without any assertion firing.
    /// </summary>
    [Conditional("DEBUG")]
    public unsafe void AssertManifoldInfo(Scene2D* scene) {
      Assert.Check(Manifold != null);
      Assert.Check(EntryA   != null);
      Assert.Check(EntryB   != null);
      Assert.Check(!Manifold->TryGetEntryA(scene, out var entryA) || entryA->Index == EntryA->Index, 
                   Manifold->EntryIndexA, EntryA->Index);
      Assert.Check(!Manifold->TryGetEntryB(scene, out var entryB) || entryB->Index == EntryB->Index, 
                   Manifold->EntryIndexB, EntryB->Index);
    }
  }

  /// <summary>
  /// Offsets follow from ManifoldData2D.SIZE 24: the int fields sit at 28, 32 and 36, leaving bytes
  /// 24 to 27 unused. The FP fields sit at 40, 48, 56 and 64, Normal starts at 72, and the contact
  /// buffer follows Normal. As a result, SIZE equals 72 plus three times FPVector2.SIZE.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  internal unsafe struct CollisionManifold2D {
    public const Int32 MAX_CONTACT_POINTS = 2;
    public const Int32 SIZE = CONTACT_POINTS_OFFSET + CONTACT_POINTS_SIZE;

    internal const Int32 MANIFOLD_DATA_OFFSET = 0;

    /// <summary>
    /// This enum is separate from ManifoldData2D.Flags and lives in its own word, so bit 1 &lt;&lt;
    /// 1 means NormalInverted here but IsDynamic in the embedded block.
    /// </summary>
    [FlagsAttribute]
    public enum Flags : Int32 {
      Solved         = 1 << 0,
      NormalInverted = 1 << 1,
    }

    [FieldOffset(MANIFOLD_DATA_OFFSET + 0)] private ManifoldData2D _m;

    private const Int32 FIRST_INT_OFFSET = ManifoldData2D.SIZE;

    [FieldOffset(FIRST_INT_OFFSET + 1 * 4)] private Flags _flags;
    [FieldOffset(FIRST_INT_OFFSET + 2 * 4)] private Int32 _contactPointsCount;
    [FieldOffset(FIRST_INT_OFFSET + 3 * 4)] private Int32 _constraintDataIdx;
    // FP
    private const Int32 FIRST_FP_OFFSET = FIRST_INT_OFFSET + 4 * 4;
    [FieldOffset(FIRST_FP_OFFSET + 0 * 8)] public FP Penetration;
    [FieldOffset(FIRST_FP_OFFSET + 1 * 8)] public FP CombinedRestitution;
    [FieldOffset(FIRST_FP_OFFSET + 2 * 8)] public FP CombinedStaticFriction;
    [FieldOffset(FIRST_FP_OFFSET + 3 * 8)] public FP CombinedDynamicFriction;
    // FPVector2
    private const Int32 FIRST_VECTOR2_OFFSET = FIRST_FP_OFFSET + 4 * 8;
    [FieldOffset(FIRST_VECTOR2_OFFSET + 0 * FPVector2.SIZE)] public FPVector2 Normal;
    // Array
    private const Int32 CONTACT_POINTS_OFFSET = FIRST_VECTOR2_OFFSET + 1 * FPVector2.SIZE;
    private const Int32 CONTACT_POINTS_SIZE   = FPVector2.SIZE * MAX_CONTACT_POINTS;
    /// <summary>
    /// Raw bytes that AddContactPoint reinterprets as an FPVector2 array; only the first
    /// ContactPointsCount entries hold points.
    /// </summary>
    [FieldOffset(CONTACT_POINTS_OFFSET)] internal fixed byte _contactPoints[CONTACT_POINTS_SIZE];

    /// <summary>
    /// Entry and cached-state accessors forward to _m, and IsDynamic and UsesCcd stay read-only
    /// here because only SetEntries refreshes them.
    /// </summary>
    public Int32 EntryIndexA {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _m.EntryIndexA;
    }

    public Int32 EntryIndexB {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _m.EntryIndexB;
    }

    public Boolean Ignore {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _m.Ignore;
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      set => _m.Ignore = value;
    }
    
    public Boolean IsDynamic {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _m.IsDynamic;
    }
    
    public Boolean UsesCcd {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _m.UsesCcd;
    }
    
    public FP TimeOfImpact {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _m.TimeOfImpact;
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      set => _m.TimeOfImpact = value;
    }

    public Boolean Solved {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      set => _flags = value ? (_flags | Flags.Solved) : (_flags & ~Flags.Solved);
    }

    public Boolean NormalInverted {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => (_flags & Flags.NormalInverted) == Flags.NormalInverted;
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      set => _flags = value ? (_flags | Flags.NormalInverted) : (_flags & ~Flags.NormalInverted);
    }

    public Int32 ContactPointsCount {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _contactPointsCount;
    }
    
    public Int32 ConstraintDataIndex {
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      get => _constraintDataIdx;
      [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
      set => _constraintDataIdx = value;
    }

    /// <summary>
    /// Points past MAX_CONTACT_POINTS are dropped.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public static unsafe void AddContactPoint(CollisionManifold2D* m, ref FPVector2 point) {
      // Writes at the slot given by the current count and then increments it, so with count 1 the
      // point lands in slot 1 and the count becomes 2.
      if (m->_contactPointsCount < MAX_CONTACT_POINTS) {
        ((FPVector2*)m->_contactPoints)[m->_contactPointsCount++] = point;
      }
    }

    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public void ClearContactPoints() {
      // Only the count is reset; the earlier point bytes stay in the buffer but lie past the
      // count, so they are never read as points.
      _contactPointsCount = 0;
    }

    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe void SetEntries(Scene2D* scene, int entryIdxA, int entryIdxB, bool updateCachedState = true) {
      // Forwards to the embedded block, which by default recomputes IsDynamic and UsesCcd for the
      // new pair.
      _m.SetEntries(scene, entryIdxA, entryIdxB, updateCachedState);
    }

    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Entry2D* GetEntryA(Scene2D* scene) {
      return _m.GetEntryA(scene);
    }

    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Entry2D* GetEntryB(Scene2D* scene) {
      return _m.GetEntryB(scene);
    }
    
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Boolean TryGetEntryA(Scene2D* scene, out Entry2D* entryA) {
      return _m.TryGetEntryA(scene, out entryA);
    }

    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public unsafe Boolean TryGetEntryB(Scene2D* scene, out Entry2D* entryB) {
      return _m.TryGetEntryB(scene, out entryB);
    }
  }
}
