namespace Quantum.Core
{
  /// <summary>
  /// Handles instantiation and destruction of entities with prototype materialization when a map is loaded or unloaded (or changed).
  /// </summary>
  public sealed class EntityPrototypeSystem : SystemSignalsOnly, ISignalOnMapChanged
  {
    public override void OnInit(Frame f)
    {
      // The default map ref has no valid id, so the first call only creates entities and does not
      // destroy any.
      OnMapChanged(f, default);
    }
    public void OnMapChanged(Frame f, AssetRefMap previousMap)
    {
      // Old map entities are removed only when a previous map existed, which stops a first load
      // from destroying anything.
      if (previousMap.Id.IsValid)
      {
        foreach (var (entity, _) in f.GetComponentIterator<MapEntityLink>())
        {
          f.Destroy(entity);
        }
      }
      
      // With no map loaded, no entities are created, so the frame is left with no map entities.
      if (f.Map != null)
      {
        f.Create(f.Map.MapEntities, f.Map);
      }
    }
  }
}
