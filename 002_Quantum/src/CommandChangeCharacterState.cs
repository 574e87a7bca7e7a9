/*
 * Switches an entity's state machine to the state with the given hash, and does nothing when the
 * entity has no state machine.
 */
namespace Quantum
{
  using Photon.Deterministic;

  public class CommandChangeCharacterState : BaseCommand
  {
    public int StateHash;
    public EntityRef EntityRef;
    public bool InmediateChange;

    /// <summary>
    /// The serialization order must match on every peer.
    /// </summary>
    public override void Serialize(BitStream stream) {
      stream.Serialize(ref StateHash);
      stream.Serialize(ref EntityRef);
      stream.Serialize(ref InmediateChange);
    }

    public override unsafe void Execute(Frame frame)
    {
      if (EntityUtils.TryGetStateMachine(frame, EntityRef, out StateMachine* stateMachine))
      {
        stateMachine->ChangeState(frame, this.StateHash, InmediateChange);
      }
    }
  }
}
