/*
 * Trigger component that hands body entry and exit to the frame's CheckpointManager. On entry it
 * passes the checkpoint's RespawnPoint to UpdateCheckpoint, and on exit it asks for
 * EvaluateCheckpointDirection. An inactive checkpoint, or a frame with no manager, ignores both.
 * DistanceToFinish and StartPoint are only stored and hashed here.
 */
using Photon.Deterministic;

namespace Quantum {
  using Core;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit)]
  public unsafe struct Checkpoint : IComponent {
    [FieldOffset(0)]
    public QBoolean Active;
    [FieldOffset(16)]
    public FP DistanceToFinish;
    [FieldOffset(8)]
    public EntityRef RespawnPoint;
    [FieldOffset(4)]
    public QBoolean StartPoint;

    public override int GetHashCode() {
      unchecked { 
        var hash = 547;
        hash = hash * 31 + Active.GetHashCode();
        hash = hash * 31 + DistanceToFinish.GetHashCode();
        hash = hash * 31 + RespawnPoint.GetHashCode();
        hash = hash * 31 + StartPoint.GetHashCode();
        return hash;
      }
    }
    
     // Called when another entity enters this collider.
    public unsafe void OnBodyEnter(Frame frame, EntityRef triggerEntity, EntityRef otherEntity) {
      // Both callbacks share this guard, so switching Active off stops checkpoint updates and
      // direction checks alike.
      if (!Active) return;
      if (CheckpointManager.TryFind(frame, out var checkpointManager)) {
        checkpointManager->UpdateCheckpoint(frame, triggerEntity, otherEntity, RespawnPoint);
      }
    }
    
    // Called when another entity leaves this collider.
    public unsafe void OnBodyExit(Frame frame, EntityRef triggerEntity, EntityRef otherEntity) {
      // Exit only asks the manager to evaluate direction and passes no respawn point.
      if (!Active) return;
      if (CheckpointManager.TryFind(frame, out var checkpointManager)) {
        checkpointManager->EvaluateCheckpointDirection(frame, triggerEntity, otherEntity);
      }     
    }   
  }
}
