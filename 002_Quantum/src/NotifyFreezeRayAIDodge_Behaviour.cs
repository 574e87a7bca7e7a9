/*
 * Warns AI-controlled characters about a freeze ray from the target entity so they can dodge it.
 * On execute it checks each playable character other than the shooter that has an NPC component, a
 * physics body and a transform. An NPC within 3 units vertically, on the side of the shooter its
 * running direction points to, slides if grounded or jumps if airborne. Exit clears both dodge
 * states on every NPC.
 */
namespace Quantum
{
  using System.Collections.Generic;
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public class NotifyFreezeRayAIDodge_Behaviour : StateBehaviourWithEndFrame
  {

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      
    }

    protected override unsafe void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      List<EntityRef> playerEntities = CharacterUtils.GetAllPlayableCharacters(frame);
      foreach (var npc in playerEntities)
      {
        if (npc == targetEntityData.Entity)
        {
          continue;
        }
        SpeedRunnersNPC* speedRunnersNpc;
        bool hasNPC = EntityUtils.TryGetSpeedRunnersNPC(frame, npc, out speedRunnersNpc);
        if (!hasNPC)
        {
          continue;
        }
        PhysicsBody* physicsBody;
        Transform2D* transform;
        bool hasPhysics = EntityUtils.TryGetPhysicsBody(frame, npc, out physicsBody);
        bool hasTransform = EntityUtils.TryGetTransform(frame, npc, out transform);
        if (!hasPhysics || !hasTransform)
        {
          continue;
        }
        bool isFacingCorrectDirection = true;

        // An NPC running Right at X 5 with the shooter at X 8 is skipped, but at X 10 it
        // qualifies; the Left case mirrors this. Any other direction value counts as correct.
        if (speedRunnersNpc->RunningDirection == RunningDirection.Right && transform->Position.X < targetEntityData.Transform->Position.X)
        {
          isFacingCorrectDirection = false;
        }else if (speedRunnersNpc->RunningDirection == RunningDirection.Left && transform->Position.X > targetEntityData.Transform->Position.X)
        {
          isFacingCorrectDirection = false;
        }
        
        // The band is strict: with the shooter at Y 2, NPCs with Y strictly between -1 and 5
        // qualify.
        bool isNearRay =
          targetEntityData.Transform->Position.Y - 3 < transform->Position.Y &&
          targetEntityData.Transform->Position.Y + 3 > transform->Position.Y &&
          isFacingCorrectDirection;
        if (isNearRay)
        {
          if (physicsBody->Grounded)
          {
            speedRunnersNpc->TriggerSlideDodge(frame, 160);
          }
          else
          {
            speedRunnersNpc->JumpingDodge(frame, true);
          }
        }
        continue;
      }
    }

    protected override unsafe void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData)
    {
      List<EntityRef> playerEntities = CharacterUtils.GetAllPlayableCharacters(frame);
      foreach (var npc in playerEntities)
      {
        if (npc == targetEntityData.Entity)
        {
          continue;
        }
        SpeedRunnersNPC* speedRunnersNpc;
        bool hasNPC = EntityUtils.TryGetSpeedRunnersNPC(frame, npc, out speedRunnersNpc);
        if (!hasNPC)
        {
          continue;
        }
        // Clears dodges on every NPC, including ones that were never told to dodge.
        speedRunnersNpc->JumpingDodge(frame, false);
        speedRunnersNpc->ClearSlidingDodge();
      }
      
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame)
    {
    }
    
  }
}
