/*
 * Creates and looks up PlayerManager components, each on its own entity. Each Create overload
 * makes a fresh entity and sets either the PlayerRef or the IsNPC flag with an NPC number. Each
 * TryFind overload scans every PlayerManager in the frame and returns the first match as a pointer
 * plus its entity, or default and EntityRef.None when nothing matches. The string lookup compares
 * against GetPlayerID, and the character lookup chains into it through the character's PlayerID.
 */
namespace Quantum {
  public unsafe partial struct PlayerManager {
    public static void Create(Frame frame, PlayerRef playerRef) {
      var entity = frame.Create();
      
      var player = new PlayerManager();
      player.PlayerRef = playerRef;
      frame.Set(entity, player);
    }
    
    public static void Create(Frame frame, int npcID) {
      var entity = frame.Create();
      
      var player = new PlayerManager();
      player.IsNPC = true;
      player.NPCID = npcID;
      frame.Set(entity, player);
    }
    
    /// <summary>
    /// IDs are built as "NPC n" or "Player n", so a human and an NPC never match the same string.
    /// Two records that produce the same ID resolve to whichever one the filter yields first.
    /// </summary>
    public static bool TryFind(Frame frame, string playerID, out PlayerManager* playerManager, out EntityRef entityRef) {
      var filter = frame.Filter<PlayerManager>();
      while (filter.NextUnsafe(out var entity, out var component)) {
        if (component->GetPlayerID() != playerID) continue;
        playerManager = component;
        entityRef = entity;
        return true;
      }
      playerManager = default;
      entityRef = EntityRef.None;
      return false;
    }
    
    public static bool TryFind(Frame frame, PlayerRef playerRef, out PlayerManager* playerManager, out EntityRef entityRef) {
      var filter = frame.Filter<PlayerManager>();
      while (filter.NextUnsafe(out var entity, out var component)) {
        if (component->PlayerRef != playerRef) continue;
        playerManager = component;
        entityRef = entity;
        return true;
      }
      playerManager = default;
      entityRef = EntityRef.None;
      return false;
    }
    
    /// <summary>
    /// NPCID is 0 on human players too, so records that are not NPCs are skipped.
    /// </summary>
    public static bool TryFind(Frame frame, int npcID, out PlayerManager* playerManager, out EntityRef entityRef) {
      var filter = frame.Filter<PlayerManager>();
      while (filter.NextUnsafe(out var entity, out var component)) {
        if (!component->IsNPC || component->NPCID != npcID) continue;
        playerManager = component;
        entityRef = entity;
        return true;
      }
      playerManager = default;
      entityRef = EntityRef.None;
      return false;
    }
    
    public static bool TryFind(Frame frame, EntityRef characterEntity, out PlayerManager* playerManager, out EntityRef entityRef) {
      // Both steps must succeed. A failure in either falls through to the None result, including
      // when the character exists but no manager's ID equals its PlayerID.
      if (EntityUtils.TryGetStellarCharacter(frame, characterEntity, out var character) && TryFind(frame, character->PlayerID, out playerManager, out entityRef)) {
        return true;
      }
      
      playerManager = default;
      entityRef = EntityRef.None;
      return false;
    }
    
    public string GetPlayerID() {
      if (IsNPC) {
        return "NPC " + NPCID.ToString();
      } else {
        // Uses the PlayerRef's raw index, so a player whose index is 2 is named "Player 2", while
        // the NPC form for NPCID 5 is "NPC 5".
        return "Player " + PlayerRef._index.ToString();
      }
    }
  }
}
