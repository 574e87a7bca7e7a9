/*
 * Materializes the hazards race manager component from editor data. Timers, counts and flags are
 * copied as they are, the spawn direction prototype is cast to its runtime enum, and the array of
 * hazard spawn area map entities becomes a frame list of resolved entity references.
 */
using Photon.Deterministic;
using Quantum;
using Quantum.Core;
using System;
#pragma warning disable 1591

namespace Quantum.Prototypes {
  [Prototype(typeof(HazardsRaceGameModeManager))]
  [Serializable]
  public unsafe sealed class HazardsRaceGameModeManager_Prototype : ComponentPrototype<HazardsRaceGameModeManager>
{
    public FP CurrentHazardsTimer;
    public FP HazardsWarningTimer;
    public FP ItemSpawnCooldown;
    public FP AmountOfHazardsToSpawn;
    [Inspector.DynamicCollection]
    public MapEntityId[] HazardSpawnAreaList = new MapEntityId[0];
    public HazardSpawnDirection_Prototype SpawnDirection;
    public QBoolean HazardsWarningActive;
    public QBoolean SpawnDirectionSet;
    /// <summary>
    /// RandomHazardIndex is fixed-point, not an integer, and though hidden in the inspector it is
    /// still copied by Materialize.
    /// </summary>
    [Inspector.HideInInspector]
    public FP RandomHazardIndex;
    public override Boolean AddToEntity(FrameBase f, EntityRef entity, in PrototypeMaterializationContext context) {
      var instance = new HazardsRaceGameModeManager();
      Materialize((Frame)f, ref instance, in context);
      return f.Set(entity, instance) == SetResult.ComponentAdded;
    }
    public void Materialize(Frame frame, ref HazardsRaceGameModeManager result, in PrototypeMaterializationContext context) {
      result.AmountOfHazardsToSpawn = this.AmountOfHazardsToSpawn;
      result.CurrentHazardsTimer = this.CurrentHazardsTimer;
      // No spawn areas means the list handle stays default and no frame list is allocated.
      if ((HazardSpawnAreaList.Length == 0)) {
        result.HazardSpawnAreaList = default;
      } else {
        // Each MapEntityId is resolved through FindMapEntity into a default EntityRef and
        // appended; for example three spawn areas give a three-entry list in the same order.
        var list = frame.AllocateList<EntityRef>(result.HazardSpawnAreaList, HazardSpawnAreaList.Length);
        for (int i = 0; i < HazardSpawnAreaList.Length; i++) {
          EntityRef item = default;
          PrototypeValidator.FindMapEntity(HazardSpawnAreaList[i], context, out item);
          list.Add(item);
        }
        result.HazardSpawnAreaList = list;
      }
      result.HazardsWarningActive = this.HazardsWarningActive;
      result.HazardsWarningTimer = this.HazardsWarningTimer;
      result.ItemSpawnCooldown = this.ItemSpawnCooldown;
      result.RandomHazardIndex = this.RandomHazardIndex;
      result.SpawnDirection = (HazardSpawnDirection)this.SpawnDirection;
      result.SpawnDirectionSet = this.SpawnDirectionSet;
    }
    public override void Dispatch(ComponentPrototypeVisitorBase visitor) {
      ((ComponentPrototypeVisitor)visitor).Visit(this);
    }
  }
}
#pragma warning restore 1591
