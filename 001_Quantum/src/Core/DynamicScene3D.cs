using System;
using System.Runtime.InteropServices;
using Photon.Deterministic;

namespace Quantum.Core {
  public unsafe partial class DynamicScene3D {
    /// <summary>
    /// Indexed in parallel with the scene's bodies; every entry needs valid Transform3D and
    /// DynamicBody pointers before Update runs.
    /// </summary>
    internal DynamicScene3DEntity[] _dynamicEntities;
    internal DynamicSceneSettings* _settings;

    public DynamicScene3DEntity[] DynamicEntities => _dynamicEntities;

    /// <summary>
    /// Reused by every overlap query, so overlap queries on one scene must not run at the same
    /// time.
    /// </summary>
    private DynamicScene3DEntity _overlapEntity = new DynamicScene3DEntity();

    /// <summary>
    /// This constructor leaves _settings and _dynamicEntities unset, so Update and the solver
    /// cannot run until they are assigned.
    /// </summary>
    public DynamicScene3D(FrameContext context) {
      _contextData = context;
      InitCollisionSolvers();
    }

    public DynamicScene3D(DynamicSceneSettings* settings, DynamicScene3DEntity[] dynamicEntities, FrameContext context) {
      _contextData = context;
      _settings = settings;
      _dynamicEntities = dynamicEntities;
      // Init runs before the solver table is built; pair processing needs both.
      Init();
      InitCollisionSolvers();
    }

    public void WakeUpCells(FPVector3 position, FP radius) {
      // The broadphase is built lazily on the first Update, so before that this call does nothing.
      if (_contextData._broadphaseData3D != null) {
        _contextData._broadphaseData3D.WakeUpCells(position, radius);
      }
    }

    /// <summary>
    /// Per-body wrapper used by the broadphase, the narrow phase and the queries. Entity may be
    /// null for entries that are not game entities.
    /// </summary>
    public class DynamicScene3DEntity {
      // The entity.
      public void* Entity;
      // The entity transform.
      public Transform3D* Transform3D;
      // The entity DynamicBody.
      public DynamicBody3D* DynamicBody;
      // The static collider data.
      public StaticColliderData StaticData;
      // The island the entity is attached to.
      public Island3D Island;

      // RotationInverse.
      internal FPQuaternion RotationInverse;
      // MailboxIndex.
      internal int MailboxIndex;
      // OverlapSequence.
      internal ulong OverlapSequence;
      // Calculate rotations.
      internal void CalculateRotations() {
        // Cached so box-box tests can rotate into this body's local space. It must be refreshed
        // whenever the rotation changes, or ChangeBase uses a stale rotation.
        RotationInverse = FPQuaternion.Inverse(Transform3D->Rotation);
      }
    }

    public class Pair {
      // DynamicScene3DEntity A.
      public DynamicScene3DEntity A;
      // DynamicScene3DEntity B.
      public DynamicScene3DEntity B;
      // Manifold.
      public Manifold3D Manifold;
      // Whether to raise a collision event.
      public bool RaiseCollisionEvent;
    }

    [Serializable]
  [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct DynamicScene3DEntityStatic {
      public Transform3D Transform3D;
      public DynamicBody3D DynamicBody;
    }

    /// <summary>
    /// A group of bodies joined through contacts. It is solved as one unit and put to sleep
    /// together. The buffers grow and are kept while the island is pooled.
    /// </summary>
    public class Island3D {
      public const int DefaultIslandBufferSize = 16;
      public DynamicScene3DEntity[] Entities = new DynamicScene3DEntity[DefaultIslandBufferSize];
      public Manifold3D[] Manifolds = new Manifold3D[DefaultIslandBufferSize / 2];

      // Count.
      public int Count;

      // ManifoldCount.
      public int ManifoldCount;

      // Reset method
      public void Reset() {
        // Only the counts are cleared. Old references stay in the arrays and are overwritten on
        // reuse.
        Count = 0;
        ManifoldCount = 0;
      }

      // Add a pair.
      public void Add(Manifold3D manifold, DynamicScene3DEntity e, DynamicScene3D scene) {
        // add the manifold first so we can check the island on the entities further down
        AddInternal(manifold);

        // A contact against an entry with no entity adds only the manifold and never joins that
        // entry to the island.
        if (e.Entity == null) {
          return;
        }
        
        var island = e.Island;
        // The entity is already in this island, so there is nothing to merge.
        if (ReferenceEquals(island, this)) {
          return;
        }

        // The entity belongs to another island. Because the two are now connected by this contact,
        // the whole other island is moved into this one and then emptied. The emptied island stays
        // in the island list with Count 0.
        if (island != null) {
          // release entities/manifolds in other island
          for (int i = island.Count - 1; i >= 0; i--) {
            // AddInternal repoints each moved entity's Island to this island.
            AddInternal(island.Entities[i]);
          }

          // add manifolds
          for (int i = island.ManifoldCount - 1; i >= 0; i--) {
            AddInternal(island.Manifolds[i]);
          }

          island.Reset();
        }
        else {
          AddInternal(e);
        }
      }

      void AddInternal(Manifold3D m) {
        // A manifold is added at most once per island, even when Add is called for both of its
        // bodies.
        if (ReferenceEquals(m.Island, this)) {
          return;
        }

        if (ManifoldCount == Manifolds.Length) {
          // Capacity doubles, for example 8, 16, 32. Nothing is ever removed, only Reset.
          Array.Resize(ref Manifolds, Manifolds.Length + Manifolds.Length);
        }

        Manifolds[ManifoldCount++] = m;
        m.Island = this;
      }

      void AddInternal(DynamicScene3DEntity e) {
        // An entity is added at most once per island.
        if (ReferenceEquals(e.Island, this)) {
          return;
        }

        if (Count == Entities.Length) {
          // Capacity doubles, for example 16, 32, 64.
          Array.Resize(ref Entities, Entities.Length + Entities.Length);
        }

        Entities[Count++] = e;
        e.Island = this;
      }
    }

    [Flags]
    public enum OverlapOptions {
      /// <summary>
      /// Bit 0 is unused here. The values line up with LinecastOptions so the two enums share bit
      /// meanings.
      /// </summary>
      SkipStatic = 1 << 1,
      SkipDynamic = 1 << 2,
    }

    [Flags]
    public enum LinecastOptions {
      /// <summary>
      /// Bit flags. Any combination can be passed, and 0 means every check runs.
      /// </summary>
      SkipNormal = 1 << 0,
      SkipStatic = 1 << 1,
      SkipDynamic = 1 << 2,
    }

    /// <summary>
    /// Pooled collision result for one pair. Fields must be cleared by ReleasePair before the
    /// manifold is reused.
    /// </summary>
    public class Manifold3D {

      private Manifold3D _next;
      internal bool RaiseCollisionEvent;
      /// <summary>
      /// True when the normal from the box-box SAT test is expressed in B's space instead of A's.
      /// </summary>
      internal bool flipped;
      
      // The pool index.
      internal int Pooled;
    
      // The contact points.
      internal Contact3D[] contactPoints = new Contact3D[4];

      // The contact points count.
      internal int contactPointsSize;

      // AddContactPoint.
      internal void AddContactPoint(FPVector3 v) {
        // Capacity is fixed at 4. Further points are dropped silently.
        if (contactPointsSize >= contactPoints.Length)
          return;
        contactPoints[contactPointsSize++].point = v;
      }

      // Island version
      internal Island3D Island;

      // AvgContact.
      internal FPVector3 AvgContact {
        get {
          // Mean of the contact points. It divides by contactPointsSize, so callers must ensure
          // there is at least one point; ApplyImpulse checks this first.
          FPVector3 avgContact = new FPVector3();
          for (int i = 0; i < contactPointsSize; i++) {
            avgContact += contactPoints[i].point;
          }
          return avgContact / contactPointsSize;
        }
      }

      /// <summary>The DynamicScene3DEntity A.</summary>
      public DynamicScene3DEntity A;
      /// <summary>The DynamicScene3DEntity B.</summary>
      public DynamicScene3DEntity B;
      /// <summary>The contact normal.</summary>
      public FPVector3 ContactNormal;
      /// <summary>The penetration depth.</summary>
      public FP Penetration;
      /// <summary>Whether simulation should ignore this contact between the two bounding volumes.</summary>
      public bool Ignore;
    }

    /// <summary>
    /// Square table indexed [type of A][type of B]. Both shape types must be below 5.
    /// </summary>
    private FindCollisionBetweenDelegate[][] _collisionSolvers;

    internal FindCollisionBetweenDelegate[][] CollisionSolvers => _collisionSolvers;

    internal delegate void FindCollisionBetweenDelegate(DynamicScene3DEntity a, DynamicScene3DEntity b, bool detailedManifold, Manifold3D m);

    /// <summary>
    /// Each cell defaults to the no-op solver, so unsupported shape pairs produce an empty manifold
    /// that is not ignored and has no contact points.
    /// </summary>
    private void InitCollisionSolvers() {
      
      // Must exceed every DynamicShape3DType value used as an index, or the lookup throws.
      var shapeTypeNumber = 5;
      _collisionSolvers = new FindCollisionBetweenDelegate[shapeTypeNumber][];
      for (int i = 0; i < _collisionSolvers.Length; i++) {
        _collisionSolvers[i] = new FindCollisionBetweenDelegate[shapeTypeNumber];
        for (int j = 0; j < _collisionSolvers[i].Length; j++) {
          _collisionSolvers[i][j] = DummyCollision;
        }
      }

      _collisionSolvers[(int)DynamicShape3DType.Sphere][(int)DynamicShape3DType.Sphere] = Sphere_Sphere;
      _collisionSolvers[(int)DynamicShape3DType.Sphere][(int)DynamicShape3DType.Terrain] = Sphere_Terrain;
      _collisionSolvers[(int)DynamicShape3DType.Sphere][(int)DynamicShape3DType.Box] = Sphere_Box;

      // The mirrored entry swaps the arguments so the sphere is always first. The manifold then
      // has A as the sphere, which can be opposite to the pair's own order.
      _collisionSolvers[(int)DynamicShape3DType.Terrain][(int)DynamicShape3DType.Sphere] =
        (FindCollisionBetweenDelegate)((a, b, dm, m) => { Sphere_Terrain(b, a, dm, m); });
      _collisionSolvers[(int)DynamicShape3DType.Terrain][(int)DynamicShape3DType.Box] = DummyCollision;

      _collisionSolvers[(int)DynamicShape3DType.Box][(int)DynamicShape3DType.Box] = Box_Box;
      // Same swap as above. The normal points from the sphere toward the box.
      _collisionSolvers[(int)DynamicShape3DType.Box][(int)DynamicShape3DType.Sphere] = (FindCollisionBetweenDelegate)((a, b, dm, m) => { Sphere_Box(b, a, dm, m); });
      _collisionSolvers[(int)DynamicShape3DType.Box][(int)DynamicShape3DType.Terrain] = DummyCollision;
    }

    private void DummyCollision(DynamicScene3DEntity aEntity, DynamicScene3DEntity bEntity, bool detailedManifold, Manifold3D m) {
    }
    
    // Gets called by the engine to invoke the collision solvers
    public void ProcessPair(object threadedLocal, object o) {
      // Trigger pairs skip the detailed manifold. Only overlap matters for them.
      var p = (Manifold3D)o;
      var isTrigger = p.A.DynamicBody->IsTrigger || p.B.DynamicBody->IsTrigger;
      // Runs on worker threads when multithreaded, so each call may write only to its own
      // manifold.
      _collisionSolvers[(int)p.A.DynamicBody->Shape.Type][(int)p.B.DynamicBody->Shape.Type](p.A, p.B, !isTrigger, p);
    }

    // Gets called by the engine to process islands, used when SolveInIslands config is set
    public void ProcessIsland(object threadedLocal, object o) {
      var i = (Island3D)o;
      // Islands are independent of each other, so they can be solved in parallel. Within one
      // island the iterations stay sequential.
      for (int its = _settings->SolverIterations - 1; its >= 0; its--) {
        for (int j = i.ManifoldCount - 1; j >= 0; j--) {
          // sequential solver, order is important
          ApplyImpulse(i.Manifolds[j], deltaTime);
        }
      }
    }

    /// <summary>
    /// The terrain asset is looked up by id. The sphere must be A.
    /// </summary>
    private void Sphere_Terrain(DynamicScene3DEntity aEntity, DynamicScene3DEntity bEntity, bool detailedManifold, Manifold3D m) {
      var aSphere = aEntity.DynamicBody->Shape.Sphere;
      var cs = ((TerrainCollider)DB.FastUnsafe[bEntity.DynamicBody->Shape.Terrain.AssetId]);
      if (cs.SphereIntersects(aEntity.Transform3D->Position, aSphere.Radius, m)) {
        // The normal is taken from the sphere centre toward the mean terrain contact. For example,
        // a centre at (0,1,0) and mean contact (0,0.8,0) give backtrack (0,0.2,0), normal
        // (0,-1,0), and penetration radius-0.2.
        FPVector3 mids = new FPVector3();
        for (int i = 0; i < m.contactPointsSize; i++) {
          mids += m.contactPoints[i].point;
        }
        // This divides by the contact count, which is relied on to be non-zero when
        // SphereIntersects returns true.
        var backtrack = aEntity.Transform3D->Position - mids / m.contactPointsSize;
        m.A = aEntity;
        m.B = bEntity;
        m.ContactNormal = -backtrack.Normalized;
        m.Penetration = aSphere.Radius - backtrack.Magnitude;
      } else {
        m.Ignore = true;
      }
    }

    private void Sphere_Sphere(DynamicScene3DEntity aEntity, DynamicScene3DEntity bEntity, bool detailedManifold, Manifold3D m) {
      DynamicBody3D* a = aEntity.DynamicBody;
      DynamicBody3D* b = bEntity.DynamicBody;
      // Works in raw 16.16 fixed point. Each product is shifted right by 16 to stay in FP scale,
      // so (1.0)^2 raw is 65536.
      long NDx = bEntity.Transform3D->Position.X.RawValue - aEntity.Transform3D->Position.X.RawValue;
      long NDz = bEntity.Transform3D->Position.Z.RawValue - aEntity.Transform3D->Position.Z.RawValue;
      long NDy = bEntity.Transform3D->Position.Y.RawValue - aEntity.Transform3D->Position.Y.RawValue;
      // Squared distance between centres, in raw FP.
      long dl = (NDx * NDx >> 16) + (NDz * NDz >> 16) + (NDy * NDy >> 16);
      long radi = a->Shape.Sphere.Radius.RawValue + b->Shape.Sphere.Radius.RawValue;

      // Compares squared values so no square root is needed for the separation test. Touching
      // (equal) counts as separated.
      if (dl >= radi * radi >> 16) {
        m.Ignore = true;
      }

      m.A = aEntity;
      m.B = bEntity;
      // Despite the name, this holds the centre distance, not its inverse.
      var invSqrtL = FPMath.SqrtRaw(dl);
      // For coincident centres there is no direction. A fixed Right normal and a penetration of
      // A's radius are used instead of dividing by zero.
      if (invSqrtL <= FP.Epsilon.RawValue) {
        m.Penetration = a->Shape.Sphere.Radius;
        m.ContactNormal = FPVector3.Right;
        m.AddContactPoint(aEntity.Transform3D->Position);
      } else {
        // For example, radii 1 and 1 with distance 1.5 give a penetration of 0.5.
        m.Penetration.RawValue = radi - invSqrtL;
        // The unit normal points from A to B. Shifting left by 16 keeps the quotient in FP scale.
        m.ContactNormal.X.RawValue = (NDx << 16) / invSqrtL;
        m.ContactNormal.Y.RawValue = (NDy << 16) / invSqrtL;
        m.ContactNormal.Z.RawValue = (NDz << 16) / invSqrtL;
        FPVector3 p = new FPVector3();
        // The contact point sits on A's surface along the normal.
        p.X.RawValue = (m.ContactNormal.X.RawValue * a->Shape.Sphere.Radius.RawValue >> 16) + aEntity.Transform3D->Position.X.RawValue;
        p.Y.RawValue = (m.ContactNormal.Y.RawValue * a->Shape.Sphere.Radius.RawValue >> 16) + aEntity.Transform3D->Position.Y.RawValue;
        p.Z.RawValue = (m.ContactNormal.Z.RawValue * a->Shape.Sphere.Radius.RawValue >> 16) + aEntity.Transform3D->Position.Z.RawValue;
        m.AddContactPoint(p);
      }
    }

    internal void Sphere_Box(DynamicScene3DEntity aEntity, DynamicScene3DEntity bEntity, bool detailedManifold, Manifold3D manifold) {
      var boxShape = bEntity.DynamicBody->Shape.Box;
      var sphereShape = aEntity.DynamicBody->Shape.Sphere;

      // The sphere must be A and the box must be B. The mirrored table entry guarantees this.
      var tb = bEntity.Transform3D;
      var ta = aEntity.Transform3D;

      // assuming box with extents
      FPVector3 min = -boxShape.Extents;
      FPVector3 max = boxShape.Extents;

      // take coordinate in box space
      FPVector3 coord = FPQuaternion.Inverse(tb->Rotation) * (ta->Position - tb->Position);

      // check if sphere center is inside box
      if (Inside(coord, boxShape.Extents)) {
        manifold.ContactNormal = tb->Rotation * FPVector3.Up;
        manifold.AddContactPoint(tb->Rotation * coord + tb->Position);
        manifold.Penetration = sphereShape.Radius;
        manifold.A = aEntity;
        manifold.B = bEntity;
        return;
      }

      // The closest point on the box to the sphere centre, in box space.
      FPVector3 c = Clamp(coord, min, max);
      // Touching (distance equal to radius) still counts as contact.
      if (FPVector3.Distance(c, coord) <= sphereShape.Radius) {
        FPVector3 normal = c - coord;
        FP distance = normal.Magnitude;
        // This normal points from the sphere centre to the box surface, that is from A toward B.
        normal = normal.Normalized;

        // convert angle in to world space
        normal = tb->Rotation * normal;

        manifold.AddContactPoint(tb->Rotation * c + tb->Position);
        // For example, radius 0.5 at distance 0.3 from the box gives a penetration of 0.2.
        manifold.Penetration = sphereShape.Radius - distance;
        manifold.ContactNormal = normal;
        manifold.A = aEntity;
        manifold.B = bEntity;
      }
      else {
        manifold.Ignore = true;
      }
    }

    /// <summary>
    /// The normal is only normalised when a detailed manifold is requested. Trigger and overlap
    /// paths keep the raw SAT axis, whose length is the box's full width.
    /// </summary>
    private void Box_Box(DynamicScene3DEntity a, DynamicScene3DEntity b, bool detailedManifold, Manifold3D m) {
      bool collides = CollisionCheckBox(a, b, m);
      if (collides) {
        m.A = a;
        m.B = b;

        if (detailedManifold) {
          m.ContactNormal = m.ContactNormal.Normalized;
        }
      }
      else {
        m.Ignore = true;
      }
    }

    /// <summary>
    /// Checks the three face axes of each box, six axes in all. Edge-cross axes are not tested.
    /// </summary>
    private bool CollisionCheckBox(DynamicScene3DEntity A, DynamicScene3DEntity B, Manifold3D data) {
      // The Separating Axis Theorem will be used in this method.
      // Also, ContactPoints are represented as Vertices of the Box
      // for readability purposes.

      // Initialize data values
      data.Penetration = FP.MaxValue;
      // Penetration starts at MaxValue so the first overlapping axis always replaces it. Each
      // later axis keeps whichever overlap is smaller.
      data.ContactNormal = FPVector3.Zero;

      //clear the contact list
      for (int i = 0; i < data.contactPoints.Length; i++) {
        // Every slot is cleared because FindContactPoint writes both the point and the flipped
        // flag by index.
        data.contactPoints[i].Reset();
      }

      data.contactPointsSize = 0;
      data.flipped = false;

      //translation in the world coordinates
      var WorldT = A.Transform3D->Position - B.Transform3D->Position;

      // Check if these Boxes are close enough for collision
      var radiC = A.DynamicBody->Shape.BroadRadius + B.DynamicBody->Shape.BroadRadius;
      // A cheap bounding-sphere reject before SAT. For example, broad radii 1 and 2 need the
      // centres closer than 3.
      if (WorldT.SqrMagnitude >= radiC * radiC) {
        return false;
      }

      // if false then no collision between them, since SAT needs to
      // have one side free for certain to conclude about collision
      if (!CollideOrdered(A, B, false, data)) {
        return false;
      }

      // The second pass tests A in B's frame. A smaller overlap found here sets flipped, so the
      // normal and contact points are read in B's space.
      if (!CollideOrdered(B, A, true, data)) {
        return false;
      }

      // convert normal into worldspace
      if (data.flipped) {
        data.ContactNormal = B.Transform3D->Rotation * data.ContactNormal;
      } else {
        data.ContactNormal = A.Transform3D->Rotation * data.ContactNormal;
      }

      for (int i = 0; i < data.contactPointsSize; i++) {
        // Each point remembers which box's local frame it was recorded in.
        if (data.contactPoints[i].flipped) {
          // convert contact point into worldspace
          FPVector3 point = B.Transform3D->Rotation * data.contactPoints[i].point;
          data.contactPoints[i].point = new FPVector3() {
            X = point.X + B.Transform3D->Position.X,
            Y = point.Y + B.Transform3D->Position.Y,
            Z = point.Z + B.Transform3D->Position.Z
          };
        } else {
          FPVector3 point = A.Transform3D->Rotation * data.contactPoints[i].point;
          data.contactPoints[i].point = new FPVector3() {
            X = point.X + A.Transform3D->Position.X,
            Y = point.Y + A.Transform3D->Position.Y,
            Z = point.Z + A.Transform3D->Position.Z
          };
        }
      }

      // all the axies were checked and collison was good
      return true;
    }
    
    // This method will construct a Collison Data object
    // for collision between two Boxes
    // First assume that the Collider is lying dead in the origin
    // with it's normal axis pointing directly at us...
    // Everything else is relative to that axis.

    private bool CollideOrdered(DynamicScene3DEntity A, DynamicScene3DEntity B, bool flipped, Manifold3D data) {
      Box3DData B_relB = new Box3DData();
      // Needs A.RotationInverse to be current.
      B_relB = ChangeBase(A, B);

      // * 2 because extend is not full width
      if (!Project(FPVector3.Right * 2 * A.DynamicBody->Shape.Box.Extents.X, B_relB, flipped, data)) {
        return false;
      }

      if (!Project(FPVector3.Up * 2 * A.DynamicBody->Shape.Box.Extents.Y, B_relB, flipped, data)) {
        return false;
      }

      if (!Project(FPVector3.Forward * 2 * A.DynamicBody->Shape.Box.Extents.Z, B_relB, flipped, data)) {
        return false;
      }

      // ok nothing separating
      FindContactPoint(ref A.DynamicBody->Shape.Box.Extents, ref B_relB, flipped, data);
      return true;
    }
    
    // This method will express the Collider in Item parameter
    // in World Space then in Original Space of CollidOnScene
    private Box3DData ChangeBase(DynamicScene3DEntity reference, DynamicScene3DEntity target) {
      // Coordinates from target space into world space.
      Box3DData Target_World = new Box3DData();

      Target_World.Set(target.DynamicBody->Shape.Box.Extents);
      Target_World.Rotate(target.Transform3D->Rotation);

      FPVector3 sT = target.Transform3D->Position - reference.Transform3D->Position;
      Target_World.Translate(sT);

      // Coordinates from world space into reference box space.
      Target_World.Rotate(reference.RotationInverse);

      // This Box is done translating into other space, has
      // been Rotated into WorldSpace and then Rotated into
      // Reference Collider's Space thus it's represented
      // as if the Reference Collider is on the Origin and it's
      // Normal Axis if the Major one (X-axis)
      return Target_World;
    }
    
    // Check intersection on axis
    private bool Project(FPVector3 axis, Box3DData other, bool flipped, Manifold3D data) {
      // what min max of the Reference BOX
      FP min1;
      FP max1;

      // other box
      FP min2 = FP.MaxValue;
      FP max2 = FP.MinValue;

      // project based on major axis
      if (axis.X == FP._0 && axis.Z == FP._0) {
        min2.RawValue = (other).MinY().RawValue;
        max2.RawValue = (other).MaxY().RawValue;
        min1.RawValue = -axis.Y.RawValue / 2;
        max1.RawValue = axis.Y.RawValue / 2;
      } else if (axis.Z == FP._0 && axis.Y == FP._0) {
        min2.RawValue = (other).MinX().RawValue;
        max2.RawValue = (other).MaxX().RawValue;
        min1.RawValue = -axis.X.RawValue / 2;
        max1.RawValue = axis.X.RawValue / 2;
      } else {
        // (I.X == 0.0f && I.Y == 0.0f)
        min2.RawValue = (other).MinZ().RawValue;
        max2.RawValue = (other).MaxZ().RawValue;
        min1.RawValue = -axis.Z.RawValue / 2;
        max1.RawValue = axis.Z.RawValue / 2;
      }

      // The intervals overlap, touching included. A gap on this axis proves separation.
      if (min2.RawValue <= max1.RawValue && max2.RawValue >= min1.RawValue) {
        // calculate the smallest intersection set for this axis and
        // see if it's smaller then previous one...
        var d1 = max1.RawValue - min2.RawValue;
        var d2 = max2.RawValue - min1.RawValue;

        // The overlap depth along this axis. For example, A in [-1, 1] and B in [0.5, 3] give
        // min(0.5, 3) = 0.5.
        long smallestIntersectionSet = Math.Min(d1, d2);

        if (smallestIntersectionSet < data.Penetration.RawValue) {
          data.flipped = flipped;

          data.ContactNormal = axis;
          // Turns the normal around so it points from A toward B. Which side counts as positive
          // depends on flipped. The first operator is a non-short-circuit &, which gives the same
          // result here.
          if ((min2.RawValue > min1.RawValue) & flipped ||
              (min2.RawValue < min1.RawValue) && !flipped) {
            data.ContactNormal = -axis;
          }

          data.Penetration.RawValue = smallestIntersectionSet;
        }

        return true;
      } else {
        return false;
      }
    }
    
    /// <summary>
    /// Stops once the four contact slots are full. Corners are tried in a fixed order so the chosen
    /// points are deterministic.
    /// </summary>
    private void FindContactPoint(ref FPVector3 extents, ref Box3DData other, bool flipped, Manifold3D data) {
      if (data.contactPointsSize >= data.contactPoints.Length) {
        return;
      }

      // test all vertices of the other box
      if (CheckInside(other.LLR, ref extents, flipped, data)) {
        return;
      }

      if (CheckInside(other.LLF, ref extents, flipped, data)) {
        return;
      }

      if (CheckInside(other.LRR, ref extents, flipped, data)) {
        return;
      }

      if (CheckInside(other.LRF, ref extents, flipped, data)) {
        return;
      }

      //vertices of the reference collider that we are checking on
      if (CheckInside(other.ULR, ref extents, flipped, data)) {
        return;
      }

      if (CheckInside(other.ULF, ref extents, flipped, data)) {
        return;
      }

      if (CheckInside(other.URR, ref extents, flipped, data)) {
        return;
      }

      // The last corner, so its result is not needed.
      CheckInside(other.URF, ref extents, flipped, data);
    }
    
    // check which vertices are inside reference Collider and add
    // them to the list of contacts
    private bool CheckInside(FPVector3 point, ref FPVector3 extents, bool flipped, Manifold3D data) {
      // Points on a face count as inside.
      if (Inside(point, extents)) {
        data.contactPoints[data.contactPointsSize].point = point;
        data.contactPoints[data.contactPointsSize++].flipped = flipped;
      }

      // Returns true when all four slots are full so the caller stops testing corners.
      if (data.contactPointsSize >= data.contactPoints.Length) return true;
      return false;
    }
    
    /// <summary>
    /// An axis-aligned box centred on the origin, with closed bounds.
    /// </summary>
    private bool Inside(FPVector3 point, FPVector3 extents) {
      // coordinates are bound to the box now
      return (
          -extents.X <= point.X && point.X <= extents.X &&
          -extents.Y <= point.Y && point.Y <= extents.Y &&
          -extents.Z <= point.Z && point.Z <= extents.Z
      );
    }

    private FPVector3 Clamp(FPVector3 value, FPVector3 min, FPVector3 max) {
      FPVector3 v = value;
      v.X = FPMath.Clamp(v.X, min.X, max.X);
      v.Y = FPMath.Clamp(v.Y, min.Y, max.Y);
      v.Z = FPMath.Clamp(v.Z, min.Z, max.Z);
      return v;
    }

    public static FPVector3 MemberwiseMultiply(FPVector3 u, FPVector3 v) {
      u.X = u.X * v.X;
      u.Y = u.Y * v.Y;
      u.Z = u.Z * v.Z;
      return u;
    }

    /// <summary>
    /// Always returns false. No ellipsoid intersection is computed.
    /// </summary>
    public bool ElipsoidIntersects(DynamicShape3D.ElipsoidShape elipsoid, CCWTri triangle, FPVector3 coordinateSpaceBase, FPVector3 elpsoidVelocity) {
      return false;
    }

    // This method calculates the coordinate space of Elipsoids.
    // In that space the Elipsoid looks like Shpere (Radius R=all values).

    private void Elipsoid_Terrain(DynamicScene3DEntity a, DynamicScene3DEntity b, bool detailedManifold) {
      var ellipsoid = a.DynamicBody->Shape.Elipsoid;
      _ = b.DynamicBody->Shape.Terrain.Collider;

      FPVector3 coordSysBase = new FPVector3(FP._1 / ellipsoid.Extents.X, FP._1 / ellipsoid.Extents.Y, FP._1 / ellipsoid.Extents.Z);

      // The returned vector is discarded, so the body's velocity is left unchanged.
      MemberwiseMultiply(a.DynamicBody->Velocity, coordSysBase);
    }
  }
}
