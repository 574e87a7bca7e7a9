/*
 * Runs player commands each frame and, while frame-by-frame mode is on, steps that mode. It also
 * creates a PlayerManager for a player whose data is set, but only when no PlayerManager with that
 * PlayerRef exists yet.
 */
using Photon.Deterministic;
using Quantum.Collections;

namespace Quantum {
  public unsafe class MatchSystem : SystemMainThread, ISignalOnPlayerDataSet {

    public override void Update(Frame frame) {
      // Commands run before any frame-by-frame stepping.
      CheckCommands(frame);
      
      if (frame.Global->FrameByFrameActive) {
        FrameByFrameUpdate(frame);
      }
      
      bool systemsEnabled = Utils.SystemsEnabled(frame);
    }

    public void OnPlayerDataSet(Frame frame, PlayerRef playerRef) {
      var filter = frame.Filter<PlayerManager>();

      while (filter.NextUnsafe(out EntityRef entity, out PlayerManager* playerManager)) {
        if (playerManager->PlayerRef != playerRef) {
          continue;
        }
        
        return;
      }

      PlayerManager.Create(frame, playerRef);
    }
    
    public void CheckCommands(Frame frame) {
      var filter = frame.Filter<PlayerManager>();
      while (filter.NextUnsafe(out EntityRef entity, out PlayerManager* playerManager)) {
        // Each PlayerManager's player can have one command run per frame; a null result means
        // there is no command.
        var command = (BaseCommand)frame.GetPlayerCommand(playerManager->PlayerRef);

        if (command != null) {
          command.Execute(frame);
        }
      }
    }
    
    public void FrameByFrameUpdate(Frame frame) {
      var frameByFrameFilter = frame.Filter<FrameByFrame>();

      // Only the first FrameByFrame entity found is used.
      if (frameByFrameFilter.NextUnsafe(out var frameByFrameEntity, out FrameByFrame* frameByFrame)) {
        if (frameByFrame != null && frameByFrame->AdvancingFrame) {
          var advanceFrameDelta = frameByFrame->AdvanceFrameDelta;
          var maxDelta = (FP)1 / frame.SessionConfig.UpdateFPS;
          
          // Global DeltaTime accumulates until it reaches one update interval, 1 / UpdateFPS
          // (about 0.0167 at 60), after which the frame-by-frame speed modifier is added and
          // advancing stops.
          if (advanceFrameDelta < maxDelta) {
            frameByFrame->AdvanceFrameDelta = frameByFrame->AdvanceFrameDelta + frame.Global->DeltaTime;
                
            return;
          }

          var gameSpeedModifiers = frame.SimulationConfig.GetGameSpeedModifiersData(frame);
          GameTimeManager.AddSpeedModifier(frame, gameSpeedModifiers.FrameByFrameModifier);
          frameByFrame->AdvancingFrame = false;
        }
      }
    }
  }
}
