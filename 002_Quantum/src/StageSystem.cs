/*
 * Drives stage components from the simulation. On init it calls OnInit on every ParentObject, then
 * on DynamicStageElement, LayoutManager and StageSFX, finishing each pass before starting the
 * next. Each update it advances ContinuousRotation, then StageTimeline, then DynamicStageElement
 * in the same fixed order.
 */
using Photon.Deterministic;
namespace Quantum {
  public class StageSystem : SystemMainThread {
    public override unsafe void OnInit(Frame frame) {
      // Init passes do not check whether systems are enabled; only Update returns early when they
      // are disabled.
      var parentObjects = frame.Filter<ParentObject>();
      while (parentObjects.NextUnsafe(out EntityRef entity, out ParentObject* parentObject)) {
        parentObject->OnInit(frame, entity);
      }
      var dynamicStageElements = frame.Filter<DynamicStageElement>();
      while (dynamicStageElements.NextUnsafe(out EntityRef entity, out DynamicStageElement* dynamicStageElement)) {
        dynamicStageElement->OnInit(frame, entity);
      }
      var layoutManagers = frame.Filter<LayoutManager>();
      while (layoutManagers.NextUnsafe(out EntityRef entity, out LayoutManager* layoutManager)) {
        layoutManager->OnInit(frame, entity);
      }
      var stageSfxs = frame.Filter<StageSFX>();
      while (stageSfxs.NextUnsafe(out EntityRef entity, out StageSFX* stageSfx)) {
        stageSfx->OnInit(frame, entity);
      }
    }
    public override unsafe void Update(Frame frame) {
      // When systems are disabled, no rotation, timeline or element advances this frame.
      if (!Utils.SystemsEnabled(frame)) { return; }
      var continuousRotations = frame.Filter<ContinuousRotation>();
      while (continuousRotations.NextUnsafe(out EntityRef entity, out ContinuousRotation* continuousRotation)) {
        continuousRotation->Update(frame, entity);
      }
      var stageTimelines = frame.Filter<StageTimeline>();
      while (stageTimelines.NextUnsafe(out EntityRef entity, out StageTimeline* stageTimeline)) {
        stageTimeline->Update(frame, entity);
      }
      var dynamicStageElements = frame.Filter<DynamicStageElement>();
      while (dynamicStageElements.NextUnsafe(out EntityRef entity, out DynamicStageElement* dynamicStageElement)) {
        dynamicStageElement->Update(frame, entity);
      }
    }
  }
}
