/*
 * Scratch state for 2D physics. It holds six query entry lists and five body-kind entry lists,
 * working copies of an entry, a collision manifold, a collider and a transform, box vertex and
 * normal pointers, and the simplex data and pointers used by Gjk2D.
 */
namespace Quantum.Physics2D {
  using System;
  using System.Runtime.CompilerServices;
  using Core;
  using Photon.Deterministic;
  using static Core.FrameBase;
  using static NumericConstants2D;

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

    public Entry2D Entry;
    public CollisionManifold2D CollisionManifold;
    public PhysicsCollider2D Collider;
    public Transform2D Transform;
    public FPVector2* BoxVertices;
    public FPVector2* BoxNormals;
    public Gjk2D.SimplexData2D SimplexData;
    public Gjk2D.SimplexDataPointers2D SimplexPointers;
  }
}
