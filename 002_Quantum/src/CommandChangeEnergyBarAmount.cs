/*
 * Command that adds energy to, or removes energy from, an entity's energy bar. The operation is
 * sent as a single byte and cast back on read.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandChangeEnergyBarAmount : BaseCommand
  {
    public EntityRef Entity;
    public FP EnergyAmountToChange;
    public MathOperationMethod Operation;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref this.Entity);
      stream.Serialize(ref this.EnergyAmountToChange);

      if (stream.Writing == true)
      {
        stream.WriteByte((byte)this.Operation);
      }
      else if (stream.Reading == true)
      {
        this.Operation = (MathOperationMethod)stream.ReadByte();
      }
    }

    /// <summary>
    /// Subtraction reuses AddEnergy with the amount negated, so 10 becomes -10. An operation other
    /// than Add or Substract, or an entity with no energy bar, changes nothing.
    /// </summary>
    public unsafe override void Execute(Frame frame)
    {
      if (EntityUtils.TryGetEnergyBar(frame, this.Entity, out EnergyBar* energyBar))
      {
        switch (this.Operation)
        {
          case MathOperationMethod.Add:
            energyBar->AddEnergy(frame, this.Entity, this.EnergyAmountToChange);
            break;

          case MathOperationMethod.Substract:
            energyBar->AddEnergy(frame, this.Entity, -this.EnergyAmountToChange);
            break;
        }
      }
    }
  }
}
