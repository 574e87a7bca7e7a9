/*
 * Starts a new round on another map. It destroys every entity without a FallGirl component, so
 * players carry over, then switches the frame to the map asset whose GUID it carries and rebuilds
 * 3D physics. It then calls OnReset on every system implementing IRoundReset and raises the
 * RoundReset event.
 */
using System.Collections.Generic;
using Photon.Deterministic;

namespace Quantum
{
  public class CommandRoundStart : DeterministicCommand
  {
    public long mapGUID;

    public override void Serialize(BitStream stream)
    {
      stream.Serialize(ref mapGUID);
    }

    public unsafe void Execute(Frame f)
    {
      // All entity refs are gathered first, so destruction does not happen while entities are
      // being enumerated.
      var entities = new List<EntityRef>();
      f.GetAllEntityRefs(entities);
      for (int i = 0; i < entities.Count; i++)
      {
        if (!f.Unsafe.TryGetPointer<FallGirl>(entities[i], out var fg))
        {
          f.Destroy(entities[i]);
        }
      }

      var map = f.FindAsset<Map>((AssetGuid)mapGUID);
      f.Map = map;
      // Physics is reset and reinitialised after the map is assigned, so static colliders come
      // from the new map before systems reset.
      f.Physics3D.ResetMap();
      f.Physics3D.Init();

      foreach (var system in f.SystemsAll)
      {
        var roundReset = system as IRoundReset;
        if (roundReset != null)
        {
          roundReset.OnReset(f);
        }
      }

      f.Events.RoundReset();
      Log.Info("start new map during quantum simulation");
    }
  }
}
