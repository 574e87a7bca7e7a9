/*
 * Declares plain structs that each bundle an entity reference with unsafe pointers to that
 * entity's transform, an optional physics body or collider, and one gameplay component. The
 * structs hold no logic and share no state. Dereferencing a pointer field reads or writes the
 * component it addresses in place, not a copy. Every struct begins with the entity handle, and all
 * but one put the transform second.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Collections;
using Quantum.Physics3D;

namespace Quantum {
  /// <summary>
  /// Carries a body pointer next to the transform, unlike groups such as MovingObstacles that hold
  /// only the transform and their component.
  /// </summary>
  public struct HingeObstacles {
    /// <summary>
    /// Identifies the entity whose components the pointer fields below address.
    /// </summary>
    public EntityRef e;
    /// <summary>
    /// Pointer fields make the struct usable only in an unsafe context, and writes through them
    /// change the component data directly rather than a copy.
    /// </summary>
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe HingeObstacle* ho;
  }
  public struct DoorObstacles {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe DoorObstacle* d;
  }
  /// <summary>
  /// Has no physics body pointer, so code using this struct can reach only the transform and the
  /// obstacle component.
  /// </summary>
  public struct MovingObstacles {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe MovingObstacle* mo;
  }
  public struct MovingBlocks {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe MovingBlock* mb;
  }
  public struct SwingingObstacles {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe SwingingObstacle* so;
  }
  public struct RotatingObstacles {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe RotatingObstacle* ro;
  }
  public struct PhysicsObstacles {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe PhysicsObstacle* po;
  }
  public struct PowerupPickup {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe Powerup* p;
  }
  public struct LaserSpawners {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe LaserSpawner* l;
  }
  public struct ForceFields {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe ForceField* ff;
  }
  public struct BlockPhaseSpawners {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe BlockPhaseSpawner* bp;
  }
  public struct BallSpawners {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe BallSpawner* bs;
  }
  public struct ArrowTraps {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe ArrowTrap* at;
  }
  public struct FallGirlFilter {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe FallGirl* fg;
  }
  public struct Ships {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe Ship* ship;
  }
  public struct Cannons {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe Cannon* bs;
  }
  public struct Bullets {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe Bullet* bullet;
  }
  public struct Bombs {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe Bomb* bomb;
  }
  public struct RocketTargets {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe RocketTarget* target;
  }
  /// <summary>
  /// Takes a collider pointer instead of a body, so the collision shape is reachable here but body
  /// velocity and forces are not.
  /// </summary>
  public struct FollowObstacles {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsCollider3D* c;
    public unsafe FollowObstacle* fo;
  }
  public struct FootballGoals {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe FootballGoal* g;
  }
  public struct FootBalls {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe Football* fb;
  }
  public struct Pushables {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe Pushable* pb;
  }
  public struct CaptureAreas {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe CaptureArea* area;
  }
  public struct FlippingObstacles {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe FlippingObstacle* fo;
  }
  public struct SinkingPlatforms
  {
    public EntityRef e;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe SinkingPlatform* sp;
  }
  /// <summary>
  /// The only struct here with both a body and a collider pointer, and the only one that lists its
  /// component before the transform.
  /// </summary>
  public struct FallingPlatformFilter {
    public EntityRef e;
    public unsafe FallingPlatform* fp;
    public unsafe Transform3D* t;
    public unsafe PhysicsBody3D* b;
    public unsafe PhysicsCollider3D* c;
  }
}
