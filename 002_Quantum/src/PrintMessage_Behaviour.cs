/*
 * Builds a log message on execute by joining the configured parts in order, each being either
 * literal text or the current value of an entity variable. It then writes the message to the log
 * at info or error level, or nowhere.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum;

  [System.Serializable]
  public unsafe class PrintMessage_Behaviour : StateBehaviour {
    public enum MessageOutput {
      None,
      ConsoleDefault,
      ConsoleError
    }
    /// <summary>
    /// Defaults to one slot; an empty array produces an empty message that is still logged unless
    /// Output is None.
    /// </summary>
    public MessagePart[] MessageParts = new MessagePart[1];
    public MessageOutput Output = MessageOutput.ConsoleError;

    protected override void OnEnter(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnExecute(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
      string message = "";
      for (int i = 0; i < MessageParts.Length; i++) {
        switch (MessageParts[i].MessagePartType) {
          case MessagePartType.Text:
            message += MessageParts[i].Text; break;
          case MessagePartType.Variable:
            // Variable values are read against the target entity at the moment of execution and
            // turned into text with ToString.
            message += MessageParts[i].Variable.GetValue(frame, targetEntityData).ToString(); break;
        }
      }

      // None matches no case, so the message is built but never written.
      switch (Output) {
        case MessageOutput.ConsoleDefault:
          Log.Info(message);
          break;
        case MessageOutput.ConsoleError:
          Log.Error(message);
          break;
      }
    }

    protected override void OnExit(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData) {
    }

    protected override void OnUpdate(Frame frame, CachedEntityData stateMachineOwner, CachedEntityData targetEntityData, int currentFrame) {
    }
  }
}
