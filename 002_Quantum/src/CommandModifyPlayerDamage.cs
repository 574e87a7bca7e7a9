/*
 * Command that raises or lowers an entity's combat damage by a fixed amount. The new total is
 * computed here and passed to UpdateDamage.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandModifyPlayerDamage : BaseCommand
  {
    public EntityRef Entity;
    public FP DamageAmountToChange;
    public MathOperationMethod Operation;

    public unsafe override void Execute(Frame frame)
    {
      //Get combat damage
      if (EntityUtils.TryGetCombatDamage(frame, this.Entity, out CombatDamage* combatDamage))
      {
        // The new value is the current damage plus or minus the amount: damage 30 with amount 12
        // gives 42 for Add and 18 for Substract. Any other operation, or an entity without
        // CombatDamage, leaves the damage unchanged.
        switch (this.Operation)
        {
          case MathOperationMethod.Add:
            combatDamage->UpdateDamage(frame, this.Entity, combatDamage->Damage + this.DamageAmountToChange);
            break;
          case MathOperationMethod.Substract:
            combatDamage->UpdateDamage(frame, this.Entity, combatDamage->Damage - this.DamageAmountToChange);
            break;
        }
      }
    }

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.Entity);
      stream.Serialize(ref this.DamageAmountToChange);

      if (stream.Writing == true)
      {
        // The operation is sent as a single byte and cast back to the enum on read.
        stream.WriteByte((byte)this.Operation);
      }
      else if (stream.Reading == true)
      {
        this.Operation = (MathOperationMethod)stream.ReadByte();
      }
    }
  }
}
