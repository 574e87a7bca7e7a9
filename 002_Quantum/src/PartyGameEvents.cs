/*
 * Declares the simulation events, each a class deriving from EventBase whose constructor passes a
 * fixed numeric ID and a boolean flag to the base. The public fields are the payload: mostly
 * PlayerRef, EntityRef, collider indices, round numbers and fixed-point positions. GetHashCode
 * seeds each class with its own prime and folds fields in declaration order as hash * 31 + field
 * hash. The four classes with no fields return their seed alone. No two classes here share an ID
 * or a seed, so a new event should take an ID not yet in use.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;
  using Quantum.Core;
  using Quantum.Collections;
  using Quantum.Inspector;
  using Core;
  using Byte = System.Byte;
  
  /// <summary>
  /// Passes ID 0 with the flag true. Hashing starts at 37, so the Player step gives 1147 plus the
  /// player's hash before Active is folded in.
  /// </summary>
  public class EventEmoteStateChanged : EventBase {
    public PlayerRef Player;
    public QBoolean Active;
    public EventEmoteStateChanged() : 
        base(0, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 37;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + Active.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// ID 1 with the flag false, unlike the emote and game events around it; the only payload is the
  /// player.
  /// </summary>
  public class EventCheckpointReached : EventBase {
    public PlayerRef Player;
    public EventCheckpointReached() : 
        base(1, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 41;
        hash = hash * 31 + Player.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// ID 2: with RoundNumber 3 the hash is 43 * 31 + 3 = 1336, since an int hashes to itself.
  /// </summary>
  public class EventGameStart : EventBase {
    public int RoundNumber;
    public EventGameStart() : 
        base(2, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 43;
        hash = hash * 31 + RoundNumber.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Same payload as EventGameStart but with ID 3 and seed 47, so for round r the hashes are 1333 +
  /// r and 1457 + r and never collide.
  /// </summary>
  public class EventGameEnd : EventBase {
    public int RoundNumber;
    public EventGameEnd() : 
        base(3, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 47;
        hash = hash * 31 + RoundNumber.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// ID 4 carries a single int, SecondToStart.
  /// </summary>
  public class EventOnGameStarting : EventBase {
    public int SecondToStart;
    public EventOnGameStarting() : 
        base(4, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 53;
        hash = hash * 31 + SecondToStart.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Event when the level is decided
  /// </summary>
  public class EventOnLevelPicked : EventBase {
    public EventOnLevelPicked() : 
        base(5, true) {
    }
    /// <summary>
    /// No payload, so every instance hashes to the constant 59.
    /// </summary>
    public override int GetHashCode() {
      return 59;
    }
  }
  /// <summary>
  /// Event when the level starts to intro.
  /// </summary>
  public class EventOnLevelIntroStart : EventBase {
    public EventOnLevelIntroStart() : 
        base(6, true) {
    }
    /// <summary>
    /// Fieldless like EventOnLevelPicked, giving a constant hash of 61 under ID 6.
    /// </summary>
    public override int GetHashCode() {
      return 61;
    }
  }
  /// <summary>
  /// Event when the timer start.
  /// </summary>
  public class EventOnStartTimer : EventBase {
    public EventOnStartTimer() : 
        base(7, true) {
    }
    /// <summary>
    /// Constant 67 under ID 7; nothing distinguishes one instance's hash from another's.
    /// </summary>
    public override int GetHashCode() {
      return 67;
    }
  }
  /// <summary>
  /// Event of player emote which will be propogated to all clients
  /// </summary>
  public class EventPlayerEmote : EventBase {
    /// <summary>
    /// Player is an EntityRef here, not the PlayerRef used by most player events, so this event
    /// names an entity.
    /// </summary>
    public EntityRef Player;
    public int EmoteID;
    public EventPlayerEmote() : 
        base(8, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 71;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + EmoteID.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// player reset event
  /// </summary>
  public class EventPlayerReset : EventBase {
    public PlayerRef Player;
    public FPVector3 Position;
    /// <summary>
    /// Rotation is a single FP, not a vector, beside the FPVector3 Position.
    /// </summary>
    public FP Rotation;
    public int Type;
    public EventPlayerReset() : 
        base(9, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 73;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        hash = hash * 31 + Rotation.GetHashCode();
        hash = hash * 31 + Type.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// ID 10 with the flag false; carries the player and an FPVector3 position.
  /// </summary>
  public class EventPlayerSpawn : EventBase {
    public PlayerRef Player;
    public FPVector3 Position;
    public EventPlayerSpawn() : 
        base(10, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 79;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Carries two vectors, Position and Normal; the hash folds in Player, then Position, then
  /// Normal.
  /// </summary>
  public class EventPlayerHit : EventBase {
    public PlayerRef Player;
    public FPVector3 Position;
    public FPVector3 Normal;
    public EventPlayerHit() : 
        base(11, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 83;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        hash = hash * 31 + Normal.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Same fields as EventPlayerSpawn and EventPlayerDash, told apart only by ID 12 and seed 89.
  /// </summary>
  public class EventPlayerJump : EventBase {
    public PlayerRef Player;
    public FPVector3 Position;
    public EventPlayerJump() : 
        base(12, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 89;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Pairs a position with an int ColorID and has no player field.
  /// </summary>
  public class EventBlockBreak : EventBase {
    public FPVector3 Position;
    public int ColorID;
    public EventBlockBreak() : 
        base(13, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 97;
        hash = hash * 31 + Position.GetHashCode();
        hash = hash * 31 + ColorID.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// IDs jump from 14 here to 17 in EventPlayerFinished, so the IDs in this file are not
  /// contiguous.
  /// </summary>
  public class EventPlayerDash : EventBase {
    public PlayerRef Player;
    public FPVector3 Position;
    public EventPlayerDash() : 
        base(14, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 101;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// player finish the round
  /// </summary>
  public class EventPlayerFinished : EventBase {
    public PlayerRef Player;
    public int RoundNumber;
    /// <summary>
    /// ID 17 with the flag true, like EventPlayerEliminated, which has the same two fields.
    /// </summary>
    public EventPlayerFinished() : 
        base(17, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 109;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + RoundNumber.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Same Player and RoundNumber payload as EventPlayerFinished; seed 113 and ID 18 keep the two
  /// apart.
  /// </summary>
  public class EventPlayerEliminated : EventBase {
    public PlayerRef Player;
    public int RoundNumber;
    public EventPlayerEliminated() : 
        base(18, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 113;
        hash = hash * 31 + Player.GetHashCode();
        hash = hash * 31 + RoundNumber.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Fieldless, ID 19, constant hash 127.
  /// </summary>
  public class EventRoundReset : EventBase {
    public EventRoundReset() : 
        base(19, true) {
    }
    public override int GetHashCode() {
      return 127;
    }
  }
  /// <summary>
  /// Cannon is an EntityRef, paired with an FPVector3 Position.
  /// </summary>
  public class EventCannonFired : EventBase {
    public EntityRef Cannon;
    public FPVector3 Position;
    public EventCannonFired() : 
        base(20, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 131;
        hash = hash * 31 + Cannon.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// The only payload is an EntityRef named Player.
  /// </summary>
  public class EventRocketFired : EventBase {
    public EntityRef Player;
    public EventRocketFired() : 
        base(21, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 137;
        hash = hash * 31 + Player.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// CannonID is a plain int set by the sender; nothing here limits its range.
  /// </summary>
  public class EventShipFired : EventBase {
    public EntityRef Ship;
    public int CannonID;
    public EventShipFired() : 
        base(22, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 139;
        hash = hash * 31 + Ship.GetHashCode();
        hash = hash * 31 + CannonID.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Identifies its target by an int ColliderIndex plus a position rather than by an entity.
  /// </summary>
  public class EventRaftDestroy : EventBase {
    public int ColliderIndex;
    public FPVector3 Position;
    public EventRaftDestroy() : 
        base(23, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 149;
        hash = hash * 31 + ColliderIndex.GetHashCode();
        hash = hash * 31 + Position.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// This event, hexagon step, hexagon destroy, static destroy and auto jump all carry only
  /// ColliderIndex, so they differ by ID and seed alone.
  /// </summary>
  public class EventStaticSurfaceHit : EventBase {
    public int ColliderIndex;
    public EventStaticSurfaceHit() : 
        base(24, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 151;
        hash = hash * 31 + ColliderIndex.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// EntityRef-only payload under ID 25.
  /// </summary>
  public class EventObstacleFlip : EventBase {
    public EntityRef Obstacle;
    public EventObstacleFlip() : 
        base(25, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 157;
        hash = hash * 31 + Obstacle.GetHashCode();
        return hash;
      }
    }
  }
  public class EventHexagonStep : EventBase {
    public int ColliderIndex;
    public EventHexagonStep() : 
        base(26, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 163;
        hash = hash * 31 + ColliderIndex.GetHashCode();
        return hash;
      }
    }
  }
  public class EventHexagonDestroy : EventBase {
    public int ColliderIndex;
    public EventHexagonDestroy() : 
        base(27, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 167;
        hash = hash * 31 + ColliderIndex.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Carries only an FPVector3; the hash is 173 * 31 plus the position's hash.
  /// </summary>
  public class EventBombExplosion : EventBase {
    public FPVector3 Position;
    public EventBombExplosion() : 
        base(28, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 173;
        hash = hash * 31 + Position.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// The only ColliderIndex event that passes true as the base flag.
  /// </summary>
  public class EventStaticDestroy : EventBase {
    public int ColliderIndex;
    public EventStaticDestroy() : 
        base(29, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 179;
        hash = hash * 31 + ColliderIndex.GetHashCode();
        return hash;
      }
    }
  }
  public class EventStaticSurfaceAutoJump : EventBase {
    public int ColliderIndex;
    public EventStaticSurfaceAutoJump() : 
        base(30, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 181;
        hash = hash * 31 + ColliderIndex.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// IsFake is a QBoolean folded into the hash after Door, matching EventTileOpened's fields under
  /// a different ID.
  /// </summary>
  public class EventDoorOpened : EventBase {
    public EntityRef Door;
    public QBoolean IsFake;
    public EventDoorOpened() : 
        base(31, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 191;
        hash = hash * 31 + Door.GetHashCode();
        hash = hash * 31 + IsFake.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Mirrors EventDoorOpened with a Tile entity, ID 32 and seed 193.
  /// </summary>
  public class EventTileOpened : EventBase {
    public EntityRef Tile;
    public QBoolean IsFake;
    public EventTileOpened() : 
        base(32, true) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 193;
        hash = hash * 31 + Tile.GetHashCode();
        hash = hash * 31 + IsFake.GetHashCode();
        return hash;
      }
    }
  }
  /// <summary>
  /// Last event, ID 33; Type is a plain int hashed after Position.
  /// </summary>
  public class EventDynamicDestroyed : EventBase {
    public FPVector3 Position;
    public int Type;
    public EventDynamicDestroyed() : 
        base(33, false) {
    }
    public override int GetHashCode() {
      unchecked { 
        int hash = 197;
        hash = hash * 31 + Position.GetHashCode();
        hash = hash * 31 + Type.GetHashCode();
        return hash;
      }
    }
  }
}
