/*
 * Keeps a square grid of cells over the map's XZ plane. Each cell pairs the map's static entity
 * list with a growable dynamic list. InitBroadphase must run first, because it sets the grid size,
 * the node size, the world offset and the cells. GetBounds turns a position and radius into a
 * clamped range of cells, and WakeUpCells walks that range to wake the dynamic bodies it holds.
 */
using Photon.Deterministic;

namespace Quantum.Core {
  internal class DynamicScene3DCell {
    public DynamicScene3D.DynamicScene3DEntity[] StaticEntities;
    public DynamicScene3D.DynamicScene3DEntity[] DynamicEntities;
    public int                                   StaticEntitiesCount;
  }

  public unsafe class BroadphaseData3D
  {
    internal DynamicScene3DCell[] BroadphaseCells;
    internal DynamicScene3D.DynamicScene3DEntity[] _staticMailboxes = new DynamicScene3D.DynamicScene3DEntity[0];
    internal DynamicScene3D.DynamicScene3DEntity[] _dynamicMailboxes = new DynamicScene3D.DynamicScene3DEntity[0];

    /// <summary>
    /// Holds the number of used slots in each cell's DynamicEntities array, indexed like
    /// BroadphaseCells, since the arrays can be longer than their contents.
    /// </summary>
    internal int[] _broadphaseCellsDynamicCount;
    internal int _gridSize;
    internal int _gridNodeSize;
    internal FPVector2 _worldOffsetInverse;
    internal Map _map;
    internal DynamicScene3D.DynamicScene3DEntity[] _staticEntities;

    internal void InitBroadphase(Map map, DynamicScene3D scene) {
      // A null static collider array becomes an empty array, which gives zero-length static
      // mailboxes.
      _staticEntities = map.StaticScene3DColliders ?? new DynamicScene3D.DynamicScene3DEntity[0];

      _gridSize = map.GridSize;
      _gridNodeSize = map.GridNodeSize;
      _worldOffsetInverse = -map.WorldOffset;
      _map = map;

      System.Array.Resize(ref _staticMailboxes, _staticEntities.Length);
      System.Array.Resize(ref _dynamicMailboxes, scene.DynamicEntities.Length);

      BroadphaseCells = new DynamicScene3DCell[_gridSize * _gridSize];
      _broadphaseCellsDynamicCount = new int[_gridSize * _gridSize];

      for (int x = 0; x < _gridSize; x++)
      {
        for (int y = 0; y < _gridSize; y++) {
          var cell = new DynamicScene3DCell();
          // Cells are indexed x + y * gridSize. StaticEntities refers to the map's own array
          // rather than a new one.
          cell.StaticEntitiesCount = map.StaticBroadphaseCells3D[x + y * _gridSize].StaticEntitiesCount;
          cell.StaticEntities = map.StaticBroadphaseCells3D[x + y*_gridSize].StaticEntities;
          // The dynamic list starts with room for four entries, and its used count is kept
          // separately in _broadphaseCellsDynamicCount.
          cell.DynamicEntities = new DynamicScene3D.DynamicScene3DEntity[4];
          BroadphaseCells[x + y * _gridSize] = cell;
        }
      }
    }

    /// <summary>
    /// Works on raw fixed-point values. Shifting right by 16 takes the integer part, then dividing
    /// by the node size gives a cell. World Z maps to grid Y. For example, with node size 4, x of
    /// 10 and radius 3, minX = 7/4 = 1 and maxX = 13/4 = 3.
    /// </summary>
    internal MinMax GetBounds(FPVector3 position, FP broadRadius) {
      var posX = _worldOffsetInverse.X.RawValue + position.X.RawValue;
      var posY = _worldOffsetInverse.Y.RawValue + position.Z.RawValue;

      var min = new MinMax();

      var minX = (int)((posX - broadRadius.RawValue) >> 16);
      minX /= _gridNodeSize;
      // Only the low end is clamped here and only the high end for max, so the range is kept
      // inside 0 to gridSize - 1.
      if (minX < 0)
        minX = 0;

      var maxX = (int)((posX + broadRadius.RawValue) >> 16);
      maxX /= _gridNodeSize;
      if (maxX > _gridSize - 1)
        maxX = _gridSize - 1;

      var minY = (int)((posY - broadRadius.RawValue) >> 16);
      minY /= _gridNodeSize;
      if (minY < 0)
        minY = 0;

      var maxY = (int)((posY + broadRadius.RawValue) >> 16);
      maxY /= _gridNodeSize;
      if (maxY > _gridSize - 1)
        maxY = _gridSize - 1;

      min.MinY = minY;
      min.MinX = minX;
      min.MaxY = maxY;
      min.MaxX = maxX;

      return min;
    }

    /// <summary>
    /// Covers every cell that the radius touches.
    /// </summary>
    internal void WakeUpCells(FPVector3 position, FP radius) {
      var min = GetBounds(position, radius);

      var minCellX = min.MinX;
      var minCellY = min.MinY;
      var maxCellX = min.MaxX;
      var maxCellY = min.MaxY;
      for (int cellX = minCellX; cellX <= maxCellX; cellX++) {
        for (int cellY = minCellY; cellY <= maxCellY; cellY++) {
          int cellIndex = cellX + cellY * _gridSize;
          var broadphaseCell = BroadphaseCells[cellIndex];

          // Visits only the used slots of the cell. It dereferences each body pointer, so every
          // counted entry must hold a valid DynamicBody.
          for (int j = _broadphaseCellsDynamicCount[cellIndex] - 1; j >= 0; j--) {
            broadphaseCell.DynamicEntities[j].DynamicBody->WakeUpInternal();
          }
        }
      }
    }
  }
}
