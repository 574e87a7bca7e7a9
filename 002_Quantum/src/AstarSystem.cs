/*
 * Rebuilds a passability grid in the frame globals on every tick when the map's MapConfig asset
 * has an A* grid. Cell y*gridWidth+x is set to 1 (blocked) or 0 (passable). BombSystem adds
 * destroyed static colliders to DisabledColliders, which turns their cells passable. Both lists
 * are allocated in OnInit and emptied on round reset.
 */
using Photon.Deterministic;
using System.Linq;

namespace Quantum
{
  public unsafe class AstarSystem : SystemMainThread, IRoundReset
  {
    public void OnReset(Frame f)
    {
      var list = f.ResolveList(f.Global->DisabledColliders);
      list.Clear();
      f.ResolveList(f.Global->AstarGrid).Clear();
    }
    public override void OnInit(Frame f)
    {
      f.Global->DisabledColliders = f.AllocateList<int>(8);
      f.Global->AstarGrid = f.AllocateList<int>(8);
    }

    public override void Update(Frame f)
    {
      var mapconfig = f.FindAsset<MapConfig>(f.Map.UserAsset.Id);

      if (mapconfig.HasAstarGrid)
      {
        var grid = f.ResolveList(f.Global->AstarGrid);
        // The grid is cleared before rebuilding. Without this, each tick would append another
        // width*height cells after the old ones.
        grid.Clear();
        var disabledColliders = f.ResolveList(f.Global->DisabledColliders);
        for (int y = 0; y < mapconfig.gridHeight; y++)
        {
          for (int x = 0; x < mapconfig.gridWidth; x++)
          {
            int i = y * mapconfig.gridWidth + x;
            var data = mapconfig.AstarGrid[i];

            bool passable = true;
            // Null cells and cells with a negative MeshIndex stay passable. A cell blocks only
            // while its collider has not been disabled.
            if (data != null && data.MeshIndex >= 0)
            {
              if (!disabledColliders.Contains(data.MeshIndex))
              {
                passable = false;
              }
            }

            if (!passable)
            {
              grid.Add(1);
            }
            else
            {
              grid.Add(0);
            }
          }
        }
      }
    }
  }
}
