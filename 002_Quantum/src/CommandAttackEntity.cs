/*
 * Serialized command that runs a simple attack, identified by hash, from the instigator entity
 * onto the target entity.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandAttackEntity : BaseCommand
  {
    public int AttackHash;
    public EntityRef TargetRef;
    public EntityRef InstigatorRef;

    /// <summary>
    /// The field order here defines the serialized layout.
    /// </summary>
    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref AttackHash);
      stream.Serialize(ref TargetRef);
      stream.Serialize(ref InstigatorRef);
    }

    public override void Execute(Frame frame)
    {
      CombatUtils.ExecuteSimpleAttack(frame, AttackHash, this.InstigatorRef, this.TargetRef);
    }
  }
}
