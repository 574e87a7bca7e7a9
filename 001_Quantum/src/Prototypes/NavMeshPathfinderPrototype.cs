/*
 * Creates a NavMeshPathfinder from an agent config and, optionally, an initial target. AddToEntity
 * builds the component through NavMeshPathfinder.Create with the config asset. Materialize then
 * resolves which navmesh the target belongs to and sets the target. Only after that is the
 * component stored on the entity.
 */
using Photon.Deterministic;
using Quantum.Core;
using Quantum.Inspector;
using System;

namespace Quantum.Prototypes {
  /// <summary>
  /// <seealso cref="NavMeshPathfinder_Prototype"/>
  /// </summary>
  public unsafe partial class ComponentPrototypeVisitorBase {
    public virtual void Visit(NavMeshPathfinder_Prototype prototype) => VisitFallback(prototype);
  }

  /// <summary>
  /// Generated prototype for <see cref="Quantum.NavMeshPathfinder"/>. 
  /// This class is user extendable and it is never overridden by code-gen, see also <see cref="ComponentPrototype"/>
  /// </summary>
  [Serializable()]
  [Prototype(typeof(Quantum.NavMeshPathfinder))]
  public sealed unsafe partial class NavMeshPathfinder_Prototype : ComponentPrototype<Quantum.NavMeshPathfinder> {
    public AssetRefNavMeshAgentConfig AgentConfig;
    [Space(8f)]
    public NullableFPVector3 InitialTarget;
    public AssetRefNavMesh InitialTargetNavMesh;
    [DrawIf("InitialTargetNavMesh.Id.Value", 0L, DrawIfCompareOperator.Equal, DrawIfHideType.ReadOnly)]
    public String InitialTargetNavMeshName;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      NavMeshPathfinder component = NavMeshPathfinder.Create(f, entity, AssetRefNavMeshAgentConfigExt.FindAsset(f, AgentConfig));
      Materialize(f, entity, ref component);
      var addResult = f.Set(entity, component);
      return addResult == SetResult.ComponentAdded;
    }
    public void Materialize(FrameBase frame, EntityRef entity, ref NavMeshPathfinder result) {
      // Without an initial target, the pathfinder is left exactly as Create built it.
      if (InitialTarget.HasValue) {
        NavMesh navMesh = null;
        // The asset reference takes priority over the name, which is looked up only when no valid
        // asset id is set. A failed lookup by either route logs an error and leaves navMesh null.
        if (InitialTargetNavMesh.Id.IsValid) {
          navMesh = AssetRefNavMeshExt.FindAsset(frame, InitialTargetNavMesh);
          if (navMesh == null) {
            Log.Error($"NavMesh with id {InitialTargetNavMesh} not found");
          }
        } else if (!String.IsNullOrEmpty(InitialTargetNavMeshName)) {
          navMesh = frame.Map.GetNavMesh(InitialTargetNavMeshName);
          if (navMesh == null) {
            Log.Error($"NavMesh with name {InitialTargetNavMeshName} not found");
          }
        }
        // With no resolved navmesh the target is dropped. If neither a reference nor a name is
        // set, this happens without any log entry.
        if (navMesh != null) {
          result.SetTarget(frame, InitialTarget.Value, navMesh);
        }
      }
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) => visitor.Visit(this);
  }
}
