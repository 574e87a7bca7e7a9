/*
 * Clears an entity's edge grab, grab, hit lag, hit stun and armor, returning it to a neutral
 * combat state. Each reset runs only when the matching component exists, so any subset of these
 * components can be present.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandResetEntityStatus : BaseCommand
  {
    public EntityRef EntityRef;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref EntityRef);
    }

    public override unsafe void Execute(Frame frame)
    {
      if (EntityUtils.TryGetEdgeGrab(frame, this.EntityRef, out EdgeGrab* edgeGrab))
      {
        edgeGrab->StopEdgeGrab(frame);
        edgeGrab->EdgeGrabCooldown = 0;
      }

      if (EntityUtils.TryGetGrab(frame, this.EntityRef, out Grab* grab))
      {
        grab->StopGrab(frame, false);
      }

      if (EntityUtils.TryGetCombat(frame, this.EntityRef, out Combat* combat))
      {
        combat->HitLagFrames = 0;
        combat->HitStunFrames = 0;
      }

      if (EntityUtils.TryGetCombatArmor(frame, this.EntityRef, out CombatArmor* combatArmor))
      {
        combatArmor->Armor = 0;
        combatArmor->SuperArmor = false;
      }
    }
  }
}
