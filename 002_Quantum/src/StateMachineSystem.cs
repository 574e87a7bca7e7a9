/*
 * Ticks each active StateMachine every frame, throttling those whose VisibilityTarget has
 * AlterStateMachine set.
 */
namespace Quantum {
  public class StateMachineSystem : SystemMainThread {
    public override unsafe void Update(Frame frame) {
      if (!Utils.SystemsEnabled(frame)) { return; }
      var stateMachines = frame.Filter<StateMachine>();
      while (stateMachines.NextUnsafe(out EntityRef entity, out StateMachine* stateMachine)) {
        if (stateMachine->Active) {
          // Machines without such a target, or with the flag off, update every frame.
          if (EntityUtils.TryGetVisibilityTarget(frame, entity, out VisibilityTarget* visibilityTarget)
            && visibilityTarget->AlterStateMachine) {
            // Visible machines reset their cooldown and update every frame. Hidden ones count the
            // cooldown down and accumulate TimeSinceLastUpdate. They update only once the
            // countdown rounds up to 0 or less, then restart it from StateMachineUpdateCooldown.
            if (visibilityTarget->Visible) {
              stateMachine->UpdateCooldown = 0;
            } else {
              stateMachine->UpdateCooldown = FrameCountUtils.UpdateFrameCountdown(frame, stateMachine->UpdateCooldown);
              stateMachine->TimeSinceLastUpdate = FrameCountUtils.UpdateFrameCounter(frame, stateMachine->TimeSinceLastUpdate);
            }
            if (!FrameCountUtils.IsFrameCountDownComplete(stateMachine->UpdateCooldown)) { continue; }
            stateMachine->UpdateCooldown = visibilityTarget->StateMachineUpdateCooldown;
          }
          stateMachine->Update(frame);
        }
      }
    }
  }
}
