/*
 * Command that adds a game speed modifier through GameTimeManager. The modifier is sent as a
 * string from Utils.ObjectToString and rebuilt with Utils.StringToObject on the reading side.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandAddGameSpeedModifier : BaseCommand
  {
    public GameSpeedModifier GameSpeedModifier;

    public override void Execute(Frame frame)
    {
      GameTimeManager.AddSpeedModifier(frame, this.GameSpeedModifier);
    }

    public override void Serialize(BitStream stream)
    {
      if (stream.Writing == true)
      {
        stream.WriteString(Utils.ObjectToString(this.GameSpeedModifier));
      }
      else if (stream.Reading == true)
      {
        this.GameSpeedModifier = Utils.StringToObject<GameSpeedModifier>(stream.ReadString());
      }
    }
  }
}
