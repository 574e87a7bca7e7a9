/*
 * For each frame with systems enabled, advances every active CustomAnimator, skipping entities
 * whose visibility target is hidden.
 */
namespace Quantum {
  using Photon.Deterministic;
  using Quantum.Collections;

  public unsafe class CustomAnimatorSystem : SystemMainThread {
	  public override void Update(Frame frame) {
      if (Utils.SystemsEnabled(frame) == false) {
        return;
      }
      
      FP deltaTime = GameTimeManager.DeltaTime(frame);
      var animatorFilter = frame.Filter<CustomAnimator>();
      while (animatorFilter.NextUnsafe(out EntityRef animatorEntityRef, out CustomAnimator* animator)) {
        // Any hidden visibility target stops animation, with no AlterCombat flag involved.
        if (EntityUtils.TryGetVisibilityTarget(frame, animatorEntityRef, out VisibilityTarget* visibilityTarget)) {
          if (visibilityTarget->Visible == false) {
            continue;
          }
        }

        if (animator->Active) {
          animator->Update(frame, deltaTime);
        }
      }
    }
  }
}
