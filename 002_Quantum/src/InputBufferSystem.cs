/*
 * For each frame with systems enabled, copies each player's current input into the active input
 * buffer of their character, clamping stick values with configured bounds, and saves it into the
 * buffer.
 */
namespace Quantum {
  using Photon.Deterministic;
  public unsafe class InputBufferSystem : SystemMainThread {
    public override void Update(Frame frame) {
      if (Utils.SystemsEnabled(frame) == false) {
        return;
      }
      
      var gameplayInputSettingsData = frame.SimulationConfig.GetGameplayInputSettingsData(frame);
      var inputBufferFilter = frame.Filter<StellarCharacter, InputBuffer>();
      while (inputBufferFilter.NextUnsafe(out EntityRef stellarCharacterEntityRef, out StellarCharacter* character,
               out InputBuffer* inputBuffer)) {
        if (inputBuffer->Active) {
          Input* input = null;

          // A character without a valid PlayerRef records no input this frame and makes no save
          // call.
          if (character->PlayerRef.IsValid) {
            input = frame.GetPlayerInput(character->PlayerRef);
          
            // Stick values are cast to FP before they are passed along with the configured minimum
            // and maximum.
            inputBuffer->UpdateCurrentInput(input->InputFlag, (FP) input->LeftStickX, (FP) input->LeftStickY, 
              gameplayInputSettingsData.StickMinValues, gameplayInputSettingsData.StickMaxValues);
            inputBuffer->SaveCurrentInputInBuffer();
          }
        }
      }
    }
  }
}
