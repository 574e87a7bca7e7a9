/*
 * Indexes static collision triangles in a spatial hash of cubic cells, so that a cell or a box
 * yields the triangles near it. Triangles sit in a slot array whose slot 0 is reserved. Each cell
 * is found by hashing its integer coordinates into prime-sized buckets and keeps a growable list
 * of slot indices, and each triangle is listed in every cell its bounding box overlaps.
 * InitializeFromMap sizes the buffers, inserts immutable colliders, records the immutable counts
 * and then enables start-on colliders, whose slots form chains that disabling removes. While
 * Predicted is set, inserts do nothing. TriangleCCW caches geometry for its ray test and support
 * lookup.
 */
namespace Quantum {
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Photon.Deterministic;
  using Physics3D;
  using System;
  using Core;
  using Collections;
  
  public unsafe partial class TriangleMesh
  {
    /// <summary>
    /// Added to each cell coordinate in CellHash, so the range -32768..32767 maps to 0..65535 and
    /// fits a 16-bit field.
    /// </summary>
    private const int COORDINATE_OFFSET = (1 << 15); // 2^16 / 2
    /// <summary>
    /// CELL_TRIANGLE_MAX_BITS also serves as the bit shift for the y field in CellHash.
    /// CELL_TRIANGLE_MAX (65536) is the asserted upper bound on a single cell's list capacity in
    /// AddToCell.
    /// </summary>
    private const int CELL_TRIANGLE_MAX_BITS = 16;
    private const int CELL_TRIANGLE_MAX = 1 << CELL_TRIANGLE_MAX_BITS;

    private FrameContext _context;
    /// <summary>
    /// Bucket heads of the cell hash table, indexed by hash % _cellsCapacity. Each holds a cell
    /// index, and 0 means an empty bucket, which is why cell slot 0 is never used.
    /// </summary>
    private UInt32*      _buckets;
    
    /// <summary>
    /// Cell slots, used from index 1 up to _cellsUsedCount - 1 and chained per bucket through
    /// Cell.Next.
    /// </summary>
    private Cell*     _cells;
    private int       _cellSize;
    private int       _cellExtent;
    /// <summary>
    /// Radius of the sphere enclosing one cell, which is half the cell's space diagonal: cellSize *
    /// sqrt(3) / 2, about 3547 for a cell size of 4096.
    /// </summary>
    private FP        _cellBroadRadius;
    private UInt32    _cellsFreeHead;
    private UInt32    _cellsFreeCount;
    /// <summary>
    /// Next never-used cell slot; it starts at 1 so that index 0 can stand for no cell.
    /// </summary>
    private UInt32    _cellsUsedCount;
    private UInt32    _cellsCapacity;
    
    /// <summary>
    /// Triangle slots; slot 0 is reserved as the null index for free-list and chain links.
    /// </summary>
    private Tri*      _tris;
    /// <summary>
    /// Head of the list of released slots, linked through Tri.Next; 0 when the list is empty.
    /// </summary>
    private Int32     _trisFreeHead;
    /// <summary>
    /// Next never-used slot index, a high-water mark starting at 1; removals do not lower it.
    /// </summary>
    private Int32     _trisUsedCount;
    private Int32     _trisCapacity;
    /// <summary>
    /// High-water mark captured by LockImmutable after the immutable colliders are inserted.
    /// </summary>
    private Int32     _trisImmutableCount;
    /// <summary>
    /// Inclusive cell-coordinate range covered by the triangles inserted so far. It only grows, and
    /// GetBounds clamps queries to it.
    /// </summary>
    private CellBounds _bounds;
    /// <summary>
    /// Guid of the map last loaded by InitializeFromMap, used to skip reloading the same map;
    /// Dispose clears it.
    /// </summary>
    private AssetGuid _map;
    private bool      _predicted;
    
    /// <summary>
    /// Indexed by static collider index, this holds the head of the chain of slots inserted for
    /// that collider. The default value means the collider has no triangles in the mesh.
    /// </summary>
    private TriangleReference* _staticColliderReferences;
    private int _staticColliderReferencesCapacity;

    public int CellSize {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { 
        return _cellSize;
      }
    }

    public int CellExtent {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { 
        return _cellExtent; 
      }
    }

    public FP CellBroadRadius {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { 
        return _cellBroadRadius; 
      }
    }

    public Int32 TriangleCount {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _trisUsedCount;
      }
    }

    public Int32 TriangleCapacity {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return _trisCapacity;
      }
    }

    /// <summary>
    /// While true, InsertMany and the enable and disable methods return without touching the mesh;
    /// the constructor starts it as true.
    /// </summary>
    internal Boolean Predicted {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set { _predicted = value; }
    }

    /// <summary>
    /// Used is 1 for an occupied slot and 0 for a free one. Next has two uses: while the slot is
    /// used it links to the next triangle of the same InsertMany batch, and while it is free it
    /// links to the next free slot. Index is the slot's own index.
    /// </summary>
    struct Tri {
      public Int32          Used;
      public Int32          Next;
      public Int32          Index;
      public TriangleCCW CCWTri;
    }

    /// <summary>
    /// One hash-table entry. Hash identifies the cell's coordinates, Next chains cells sharing a
    /// bucket, and Triangles holds TrianglesCount slot indices in an array of TrianglesCapacity
    /// entries, grown by AddToCell. LockImmutable sets TrianglesImmutableCount.
    /// </summary>
    struct Cell {
      public UInt64 Hash;
      public UInt32 Next;
      public Int32 * Triangles;
      public Int32 TrianglesCount;
      public Int32 TrianglesCapacity;
      public int TrianglesImmutableCount;
    }

    /// <summary>
    /// Inclusive minimum and maximum cell coordinates on each axis.
    /// </summary>
    public struct CellBounds
    {
      public int MinX;
      public int MaxX;
      public int MinY;
      public int MaxY;
      public int MinZ;
      public int MaxZ;
    }

    /// <summary>
    /// Creates a predicted mesh with minimal buffers; a later Initialize replaces them.
    /// </summary>
    internal TriangleMesh(FrameContext context) {
      _context = context;
      _predicted = true;
      Initialize(4096, 1, 1, 1);
    }

    /// <summary>
    /// Frees any previous buffers through Dispose and allocates cleared ones, so every existing
    /// triangle, cell and collider reference is dropped. cellSize must be even so that the extent
    /// is an exact half. The cell and triangle counters both start at 1 to reserve slot 0.
    /// </summary>
    public void Initialize(int cellSize, UInt32 cellsCapacity, Int32 trianglesCapacity, int staticColliderCapacity) {
      Assert.Check(cellSize % 2 == 0);
      Dispose();
      
      // initialize shared state
      _cellSize        = cellSize;
      _cellExtent      = cellSize / 2;
      _cellBroadRadius = _cellSize * (FPMath.Sqrt(FP._3) >> 1);
      _bounds          = new CellBounds();

      _cellsFreeHead   = 0;
      _cellsFreeCount  = 0;
      _cellsUsedCount  = 1;
      // The bucket count is rounded up to a prime because cells are placed by hash modulo this
      // value.
      _cellsCapacity   = (UInt32)QCollectionsUtils.GetNextPrimeGreaterThanOrEqual((int)cellsCapacity);
      
      _trisFreeHead    = 0;
      _trisUsedCount   = 1;
      // One extra slot because slot 0 is reserved. A request for 10 triangles gives 11 slots, and
      // 10 of them are usable before the first doubling.
      _trisCapacity    = trianglesCapacity + 1;
      _trisImmutableCount = 0;


      // Four bytes per UInt32 bucket. Cleared memory leaves every bucket at 0, meaning empty.
      _buckets         = (UInt32*)_context.Allocator.AllocAndClear(4 * (int)_cellsCapacity);

      _cells           = (Cell*)_context.Allocator.AllocAndClear(sizeof(Cell) * (int)_cellsCapacity);
      _tris            = (Tri*)_context.Allocator.AllocAndClear(sizeof(Tri) * _trisCapacity);

      _staticColliderReferencesCapacity = staticColliderCapacity;
      _staticColliderReferences = (TriangleReference*)_context.Allocator.AllocAndClear(sizeof(TriangleReference) * _staticColliderReferencesCapacity);
    }

    /// <summary>
    /// Converts a position to integer cell coordinates by dividing by the cell size and taking the
    /// integer part of each component via AsInt.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ToCell(FPVector3 pos, out Int32 x, out Int32 y, out Int32 z) {
      pos /= _cellSize;
      x = pos.X.AsInt;
      y = pos.Y.AsInt;
      z = pos.Z.AsInt;
    }

    /// <summary>
    /// Shifts x, y and z by COORDINATE_OFFSET into 0..65535 and packs them into bits 0-15, 16-31
    /// and 32-47. It also sets bit 63, so a live cell's Hash is never 0 the way a cleared slot's
    /// is. For (1, 0, -1) the fields are 32769, 32768 and 32767; coordinates outside -32768..32767
    /// fail the asserts.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private UInt64 CellHash(Int32 x, Int32 y, Int32 z) {
      Assert.Check(x + COORDINATE_OFFSET >= 0 && x + COORDINATE_OFFSET <= ushort.MaxValue);
      Assert.Check(y + COORDINATE_OFFSET >= 0 && y + COORDINATE_OFFSET <= ushort.MaxValue);
      Assert.Check(z + COORDINATE_OFFSET >= 0 && z + COORDINATE_OFFSET <= ushort.MaxValue);
      UInt64 xx = (UInt64)(x + COORDINATE_OFFSET);
      UInt64 yy = (UInt64)(y + COORDINATE_OFFSET) << CELL_TRIANGLE_MAX_BITS;
      UInt64 zz = (UInt64)(z + COORDINATE_OFFSET) << 32;
      return (xx | yy | zz) | 0x8000000000000000ul;
    }

    /// <summary>
    /// Maps a fixed-point box to the inclusive cell range it covers. Each raw coordinate is divided
    /// by the cell size, then shifted right by FP.FRACTIONAL_BITS to drop the fraction: with cell
    /// size 4 and MinX 10.0 (raw 655360), 655360 / 4 = 163840, which shifts to cell 2. The result
    /// is clamped to _bounds; for a box outside them some minimum exceeds its maximum, and a loop
    /// over the range does nothing.
    /// </summary>
    internal CellBounds GetBounds(IntAABB aabb ) {
      CellBounds bounds;
      bounds.MinX = (Int32)((Int64)aabb.MinX / _cellSize >> FP.FRACTIONAL_BITS);
      bounds.MinY = (Int32)((Int64)aabb.MinY / _cellSize >> FP.FRACTIONAL_BITS);
      bounds.MinZ = (Int32)((Int64)aabb.MinZ / _cellSize >> FP.FRACTIONAL_BITS);
      bounds.MaxX = (Int32)((Int64)aabb.MaxX / _cellSize >> FP.FRACTIONAL_BITS);
      bounds.MaxY = (Int32)((Int64)aabb.MaxY / _cellSize >> FP.FRACTIONAL_BITS);
      bounds.MaxZ = (Int32)((Int64)aabb.MaxZ / _cellSize >> FP.FRACTIONAL_BITS);
      if (bounds.MinX < _bounds.MinX) bounds.MinX = _bounds.MinX;
      if (bounds.MinY < _bounds.MinY) bounds.MinY = _bounds.MinY;
      if (bounds.MinZ < _bounds.MinZ) bounds.MinZ = _bounds.MinZ;
      if (bounds.MaxX > _bounds.MaxX) bounds.MaxX = _bounds.MaxX;
      if (bounds.MaxY > _bounds.MaxY) bounds.MaxY = _bounds.MaxY;
      if (bounds.MaxZ > _bounds.MaxZ) bounds.MaxZ = _bounds.MaxZ;
      return bounds;
    }

    /// <summary>
    /// Looks the cell up by walking its bucket's chain. It returns true only when the cell exists
    /// and its list is allocated, so a cell emptied by removals still returns true with count 0.
    /// The pointer refers to the cell's own array, which AddToCell may reallocate.
    /// </summary>
    public bool TryGetTriangles(Int32 x, Int32 y, Int32 z, out Int32* triangles, out Int32 count) {
      var hash = CellHash(x, y, z);
      var bucket = hash % _cellsCapacity;
      var it = _buckets[bucket];

      while (it != 0) {
        Cell* cell = _cells + it;
        if (cell->Hash == hash) {
          triangles = cell->Triangles;
          count     = cell->TrianglesCount;
          return triangles != null;
        }

        it = cell->Next;
      }

      triangles = null;
      count     = 0;
      return false;
    }
    
    /// <summary>
    /// Inserts the triangles of a toggleable static collider and records the head of their chain.
    /// Immutable colliders throw, and in predicted mode nothing happens. A collider that already
    /// has a reference is left as is, so enabling it twice does not insert duplicates.
    /// </summary>
    internal void EnableStaticColliderInternal(Core.FrameBase f, Int32 index) {
      if (f.Map.StaticColliders3D[index].StaticData.MutableMode == PhysicsCommon.StaticColliderMutableMode.Immutable)
        throw new InvalidOperationException(string.Format("Can't enable or disable static collider at index {0} as it's marked as immutable", index));

      if (_predicted) {
        return;
      }

      if (_staticColliderReferences[index] == default(TriangleReference)) {
        if (index >= _staticColliderReferencesCapacity) {
          Assert.Check(_staticColliderReferencesCapacity > 0);
          _staticColliderReferences = _context.Allocator.ExpandArray(_staticColliderReferences, _staticColliderReferencesCapacity, index * 2);
        }

        // Debug check that every triangle in the batch is tagged with this collider's index.
        var trs = f.Map.StaticColliders3DTriangles[index];
        for (int i = 0; i < trs.Length; i++) {
          Assert.Check(trs[i].StaticDataIndex == index);
        }

        _staticColliderReferences[index] = InsertMany(f.Map.StaticColliders3DTriangles[index]);
      }
    }

    /// <summary>
    /// Removes a toggleable collider's triangles; disabling one that is not inserted does nothing.
    /// </summary>
    internal void DisableStaticCollider(Core.FrameBase f, Int32 index) {
      if (f.Map.StaticColliders3D[index].StaticData.MutableMode == PhysicsCommon.StaticColliderMutableMode.Immutable)
        throw new InvalidOperationException(string.Format("Can't enable or disable static collider at index {0} as it's marked as immutable", index));

      // There is nothing to remove in predicted mode, for an index beyond the reference array, or
      // for a collider without a stored chain.
      if (_predicted || index >= _staticColliderReferencesCapacity || _staticColliderReferences[index] == default(TriangleReference)) {
        return;
      }

      // Walks the batch chain from its head. Next is read before RemoveInternal because that call
      // overwrites it with the free-list link.
      var it = _staticColliderReferences[index].Index;
      while (it != 0) {
        var next = _tris[it].Next;
        RemoveInternal(it);
        it = next;
      }

      // Clearing the reference lets a later enable insert the triangles again.
      _staticColliderReferences[index] = default;
    }

    /// <summary>
    /// Returns a pointer into the slot array after asserting that the slot is in range and
    /// occupied. The pointer becomes stale when an insert doubles the array.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TriangleCCW* GetTriangle(Int32 index) {
      Assert.Check(index > 0 && index < _trisCapacity && _tris[index].Used == 1, index);
      return &_tris[index].CCWTri;
    }

    /// <summary>
    /// Frees every buffer and each cell's triangle list; cell slots that were never used have null
    /// lists because the cell array was cleared on allocation. A null _tris marks an already
    /// disposed mesh and returns early. Resetting _map makes the next InitializeFromMap rebuild
    /// even for the same map.
    /// </summary>
    internal void Dispose() {
      if (_tris == null)
        return;

      for (UInt32 i = 0; i < _cellsCapacity; ++i) {
        if (_cells[i].Triangles != null) {
          _context.Allocator.Free(_cells[i].Triangles);
        }
      }

      _context.Allocator.Free(_buckets);
      _context.Allocator.Free(_cells);
      _context.Allocator.Free(_tris);
      _context.Allocator.Free(_staticColliderReferences);
      _buckets = null;
      _cells = null;
      _tris = null;
      _staticColliderReferences = null;
      _staticColliderReferencesCapacity = 0;
      _map = default;
    }

    /// <summary>
    /// Stores the triangle in a free slot and lists it in every cell its bounds touch.
    /// </summary>
    private Tri* InsertInternal(ref TriangleCCW tri) {
      // Reuses a released slot first. Only when the free list is empty does it append, doubling
      // the array when full, so earlier Tri pointers may move.
      Int32 index;
      if (_trisFreeHead != 0) {
        index = _trisFreeHead;
        _trisFreeHead = _tris[index].Next;
      } else {
        if (_trisUsedCount == _trisCapacity) {
          _tris = _context.Allocator.ExpandArray(_tris, _trisCapacity, _trisCapacity * 2);
          _trisCapacity *= 2;
        }
        index = _trisUsedCount++;
      }

      Tri* ptr = _tris + index;
      ptr->Used = 1;
      ptr->Next = 0;
      ptr->Index = index;
      ptr->CCWTri = tri;

      // The triangle is listed in every cell of its bounding box's cell range. With cell size 4, a
      // triangle spanning (1, 0, 3) to (5, 2, 9) covers x 0..1, y 0..0 and z 0..2, which is six
      // cells.
      ToCell(tri.Min3(), out var minX, out var minY, out var minZ);
      ToCell(tri.Max3(), out var maxX, out var maxY, out var maxZ);
      for (var x = minX; x <= maxX; ++x) {
        for (var y = minY; y <= maxY; ++y) {
          for (var z = minZ; z <= maxZ; ++z) {
            AddToCell(GetOrCreateCell(x, y, z), index);
          }
        }
      }

      // The first triangle sets the occupied bounds; later ones widen them.
      if (index == 1 && _trisUsedCount == 2) {
        // _bounds starts zeroed, so widening it from the first triangle would pull cell 0 into the
        // range. The test holds only when slot 1 has just been appended as the first slot ever
        // used.
        _bounds = new CellBounds { MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY, MinZ = minZ, MaxZ = maxZ };
      } else {
        _bounds.MinX = Math.Min(_bounds.MinX, minX);
        _bounds.MinY = Math.Min(_bounds.MinY, minY);
        _bounds.MinZ = Math.Min(_bounds.MinZ, minZ);
        _bounds.MaxX = Math.Max(_bounds.MaxX, maxX);
        _bounds.MaxY = Math.Max(_bounds.MaxY, maxY);
        _bounds.MaxZ = Math.Max(_bounds.MaxZ, maxZ);
      }

      return ptr;
    }

    /// <summary>
    /// Undoes InsertInternal. It recomputes the same cell range from the stored triangle and
    /// removes the index from each cell list by moving the last entry into its place, so list order
    /// is not kept. Then it pushes the slot onto the free list, leaving _trisUsedCount and _bounds
    /// unchanged.
    /// </summary>
    private void RemoveInternal(Int32 index) {
      Tri* ptr = _tris + index;
      ToCell(ptr->CCWTri.Min3(), out var minX, out var minY, out var minZ);
      ToCell(ptr->CCWTri.Max3(), out var maxX, out var maxY, out var maxZ);
      for (var x = minX; x <= maxX; ++x) {
        for (var y = minY; y <= maxY; ++y) {
          for (var z = minZ; z <= maxZ; ++z) {
            if (TryGetTriangles(x, y, z, out var list, out var count) == false)
              continue;
            for (var i = 0; i < count; ++i) {
              if (list[i] == index) {
                // TryGetTriangles exposes the count only by value, so the cell is looked up again
                // to decrement its stored count.
                var cell = FindCell(x, y, z);
                list[i] = list[--cell->TrianglesCount];
                break;
              }
            }
          }
        }
      }

      ptr->Used = 0;
      ptr->Next = _trisFreeHead;
      _trisFreeHead = index;
    }

    /// <summary>
    /// Returns null when no cell has these coordinates. Equal hashes mean equal coordinates, since
    /// the hash packs them without loss.
    /// </summary>
    private Cell* FindCell(Int32 x, Int32 y, Int32 z) {
      var hash = CellHash(x, y, z);
      for (var it = _buckets[hash % _cellsCapacity]; it != 0; it = _cells[it].Next) {
        if (_cells[it].Hash == hash)
          return _cells + it;
      }
      return null;
    }

    /// <summary>
    /// Finds the cell, or else puts a new one at the head of its bucket chain, growing the table
    /// first when every slot is in use.
    /// </summary>
    private Cell* GetOrCreateCell(Int32 x, Int32 y, Int32 z) {
      var cell = FindCell(x, y, z);
      if (cell != null)
        return cell;

      if (_cellsUsedCount == _cellsCapacity) {
        ExpandCellsCapacity();
      }

      var hash = CellHash(x, y, z);
      var index = _cellsUsedCount++;
      // The slot is cleared before use, so the new cell starts with no triangle list.
      cell = _cells + index;
      *cell = default;
      cell->Hash = hash;
      var bucket = hash % _cellsCapacity;
      cell->Next = _buckets[bucket];
      _buckets[bucket] = index;
      return cell;
    }

    /// <summary>
    /// The list grows to 4 entries on first use and then doubles (4, 8, 16, ...), with an assert
    /// that it stays within CELL_TRIANGLE_MAX.
    /// </summary>
    private void AddToCell(Cell* cell, Int32 triangle) {
      if (cell->TrianglesCount == cell->TrianglesCapacity) {
        var capacity = Math.Max(4, cell->TrianglesCapacity * 2);
        Assert.Check(capacity <= CELL_TRIANGLE_MAX);
        if (cell->Triangles == null) {
          cell->Triangles = (Int32*)_context.Allocator.AllocAndClear(sizeof(Int32) * capacity);
        } else {
          cell->Triangles = _context.Allocator.ExpandArray(cell->Triangles, cell->TrianglesCapacity, capacity);
        }
        cell->TrianglesCapacity = capacity;
      }
      cell->Triangles[cell->TrianglesCount++] = triangle;
    }

    /// <summary>
    /// Inserts a batch and links its slots into a chain through Tri.Next, newest first, returning
    /// the head wrapped in a TriangleReference. In predicted mode it inserts nothing and returns
    /// the default reference.
    /// </summary>
    public TriangleReference InsertMany(TriangleCCW[] tri) {
      if (_predicted)
        return default;

      var head = 0;
      for (int i = 0; i < tri.Length; i++) {
        var ptr = InsertInternal(ref tri[i]);
        // Written right after InsertInternal, before the next insert can reallocate the slot array
        // and leave ptr stale.
        ptr->Next = head;
        head = ptr->Index;
      }

      return new TriangleReference(head, true);
    }

    /// <summary>
    /// Grows the table to the next prime above the current capacity and rebuilds every bucket
    /// chain, because each cell's bucket, hash % capacity, changes with the capacity. Cells keep
    /// their indices, and the raw copy carries their triangle list pointers over without
    /// reallocating them.
    /// </summary>
    private void ExpandCellsCapacity() {
      var capacity = (UInt32)QCollectionsUtils.GetNextPrime((int)_cellsCapacity);
      var buckets  = (UInt32*)_context.Allocator.AllocAndClear(4 * (int)capacity);
      var cells    = (Cell*)_context.Allocator.AllocAndClear(sizeof(Cell) * (int)capacity);

      Assert.Check(_cellsFreeCount == 0);
      Assert.Check(_cellsFreeHead == 0);
      Photon.Deterministic.Native.Utils.Copy(cells, _cells, sizeof(Cell) * (int)_cellsCapacity);

      // Starts at 1 to skip the reserved slot. Each cell's old Next is overwritten as it is
      // relinked into its new bucket.
      for (UInt32 i = 1; i < _cellsCapacity; ++i) {
        var it     = cells + i;
        var bucket = it->Hash % capacity;
        it->Next = buckets[bucket];
        buckets[bucket] = i;
      }

      _context.Allocator.Free(_cells);
      _context.Allocator.Free(_buckets);

      _cellsCapacity = capacity;
      _cells   = cells;
      _buckets = buckets;
    }

    /// <summary>
    /// Counts the triangles of immutable and start-on colliders, which are the ones inserted during
    /// InitializeFromMap, with a floor of 2.
    /// </summary>
    private Int32 CalculateDefaultTriangleCapacityForMap(Map map) {
      Int32 nonToggleableTrianglesCount = 0;
      foreach (var staticColliderWithIndex in map.StaticColliders3DTriangles) {
        PhysicsCommon.StaticColliderMutableMode mutableMode =
          map.StaticColliders3D[staticColliderWithIndex.Key].StaticData.MutableMode;
        if (mutableMode == PhysicsCommon.StaticColliderMutableMode.Immutable ||
            mutableMode == PhysicsCommon.StaticColliderMutableMode.ToggleableStartOn) {
          nonToggleableTrianglesCount += staticColliderWithIndex.Value.Length;
        }
      }

      return Math.Max(2, nonToggleableTrianglesCount);
    }

    private void InjectImmutableCollidersFromMap(Map map) {
      foreach (var triangleBatchWithIndex in map.StaticColliders3DTriangles) {
        PhysicsCommon.StaticColliderMutableMode mutableMode = map.StaticColliders3D[triangleBatchWithIndex.Key].StaticData.MutableMode;
        if (mutableMode == PhysicsCommon.StaticColliderMutableMode.Immutable) {
          InsertMany(triangleBatchWithIndex.Value);
        }
      }
    }

    /// <summary>
    /// Returns the position of the highest set bit plus one, or 0 for 0; for 5 (binary 101) it
    /// returns 3. The int overload returns 32 for any negative number because bit 31 is set.
    /// </summary>
    static int BitsRequiredForNumber(uint n) {
      for (int i = 31; i >= 0; i--) {
        uint bit = 1u << i;
        if ((n & bit) == bit)
          return i + 1;
      }
      return 0;
    }

    static int BitsRequiredForNumber(int n) {
      for (int i = 31; i >= 0; i--) {
        int bit = 1 << i;
        if ((n & bit) == bit)
          return i + 1;
      }
      return 0;
    }

    /// <summary>
    /// Loads the map's colliders unless this map is already loaded. Immutable colliders go in
    /// first, then LockImmutable records the counts while no slot has been freed, and only then are
    /// start-on toggleable colliders enabled. The reference array gets one entry per static
    /// collider.
    /// </summary>
    internal void InitializeFromMap(Core.FrameBase f, Map map) {
      if (_map == map.Guid)
        return;

      _map = map.Guid;

      Initialize(map.TriangleMeshCellSize, (uint) QCollectionsUtils.GetNextPrime(4096),
        CalculateDefaultTriangleCapacityForMap(map), map.StaticColliders3D?.Length ?? 0);

      InjectImmutableCollidersFromMap(map);
      LockImmutable();
      
      foreach (var triangleBatchWithIndex in map.StaticColliders3DTriangles) {
        PhysicsCommon.StaticColliderMutableMode mutableMode = map.StaticColliders3D[triangleBatchWithIndex.Key].StaticData.MutableMode;
        if (mutableMode == PhysicsCommon.StaticColliderMutableMode.ToggleableStartOn) {
          EnableStaticColliderInternal(f, triangleBatchWithIndex.Key);
        }
      }
    }

    /// <summary>
    /// Records how many triangles are present at this point, for the whole mesh and for each cell,
    /// after asserting that no slot has been released yet.
    /// </summary>
    void LockImmutable() {
      Assert.Check(_trisFreeHead == 0);
      _trisImmutableCount = _trisUsedCount;
      for (var cellIdx = 0; cellIdx < _cellsCapacity; cellIdx++) {
        _cells[cellIdx].TrianglesImmutableCount = _cells[cellIdx].TrianglesCount;
      }
    }
  }

  /// <summary>
  /// One triangle plus cached derived data: edges and their lengths, center and offsets to the
  /// vertices, Y range, broad radius, and unit normal with its inverse.
  /// </summary>
  [Serializable]
  public struct TriangleCCW
  {
    public FPVector3 A;
    public FPVector3 B;
    public FPVector3 C;

    // The following fields are serialized, but can also be calculated
    // locally. Therefore serializing them again and again would be unnecessary
    // overhead
    public FPVector3 CenterToA;
    public FPVector3 CenterToB;
    public FPVector3 CenterToC;

    public FP MaxY;
    public FP MinY;

    public FP BroadRadius;
	public FPVector3 EdgeA;
	public FPVector3 EdgeB;
    public FPVector3 EdgeC;

    public FP LengthEdgeA;
    public FP LengthEdgeB;
    public FP LengthEdgeC;

    public FPVector3 Normal;
	public FPVector3 InverseNormal;

    public FPVector3 Center;

    public int StaticDataIndex;

    /// <summary>
    /// Recomputes every cached field from A, B and C. The normal is the negated, normalized cross
    /// product of (B - A) and (C - A). BroadRadius is the largest center-to-vertex distance, giving
    /// a sphere around Center that holds the triangle.
    /// </summary>
    public void ComputeNormal()
    {
      FPVector3 e0 = (B - A).Normalized;
      FPVector3 e1 = (C - A).Normalized;

      Normal = new FPVector3();
      Normal.X = e0.Y * e1.Z - e0.Z * e1.Y;
      Normal.Y = e0.Z * e1.X - e0.X * e1.Z;
      Normal.Z = e0.X * e1.Y - e0.Y * e1.X;
      Normal = -Normal.Normalized;
      InverseNormal = -Normal;

      Center = (A + B + C) / 3;

      EdgeA = B - A;
      EdgeB = C - B;
      EdgeC = A - C;

      LengthEdgeA = EdgeA.Magnitude;
      LengthEdgeB = EdgeB.Magnitude;
      LengthEdgeC = EdgeC.Magnitude;

      CenterToA = A - Center;
      CenterToB = B - Center;
      CenterToC = C - Center;

      BroadRadius = FPMath.Max(CenterToA.Magnitude, CenterToB.Magnitude, CenterToC.Magnitude);

      MinY = FPMath.Min(A.Y, B.Y, C.Y);
      MaxY = FPMath.Max(A.Y, B.Y, C.Y);
    }
    /// <summary>
    /// Reads or writes depending on write, and both sides must pass the same
    /// serializeTrianglesMetadata. Without metadata, only the vertices and StaticDataIndex go
    /// through the stream, and the derived fields are recomputed on reads and on writes.
    /// </summary>
    public void Serialize(ByteStream stream, bool write, bool serializeTrianglesMetadata = false)
    {
      A = ByteStreamExtension.Serialize(stream, write, A);
      B = ByteStreamExtension.Serialize(stream, write, B);
      C = ByteStreamExtension.Serialize(stream, write, C);

      if (serializeTrianglesMetadata)
      {
        MaxY = ByteStreamExtension.Serialize(stream, write, MaxY);
        MinY = ByteStreamExtension.Serialize(stream, write, MinY);

        BroadRadius = ByteStreamExtension.Serialize(stream, write, BroadRadius);
        EdgeA = ByteStreamExtension.Serialize(stream, write, EdgeA);
        EdgeB = ByteStreamExtension.Serialize(stream, write, EdgeB);
        EdgeC = ByteStreamExtension.Serialize(stream, write, EdgeC);

        CenterToA = ByteStreamExtension.Serialize(stream, write, CenterToA);
        CenterToB = ByteStreamExtension.Serialize(stream, write, CenterToB);
        CenterToC = ByteStreamExtension.Serialize(stream, write, CenterToC);

        LengthEdgeA = ByteStreamExtension.Serialize(stream, write, LengthEdgeA);
        LengthEdgeB = ByteStreamExtension.Serialize(stream, write, LengthEdgeB);
        LengthEdgeC = ByteStreamExtension.Serialize(stream, write, LengthEdgeC);

        Normal = ByteStreamExtension.Serialize(stream, write, Normal);
        InverseNormal = ByteStreamExtension.Serialize(stream, write, InverseNormal);

        Center = ByteStreamExtension.Serialize(stream, write, Center);
      }
      else
      {
        ComputeNormal();
      }

      StaticDataIndex = ByteStreamExtension.Serialize(stream, write, StaticDataIndex);
    }

    /// <summary>
    /// Componentwise minimum of the vertices, the lower corner of the triangle's axis-aligned box,
    /// which need not be a vertex.
    /// </summary>
    public FPVector3 Min3() {
      return FPVector3.Min(A, FPVector3.Min(B, C));
    }

    public FPVector3 Max3() {
      return FPVector3.Max(A, FPVector3.Max(B, C));
    }

    /// <summary>
    /// Ray intersection test against this triangle.
    /// Operates entirely in integer arithmetic
    /// </summary>
    public bool RayIntersectsTriangle(ref FPVector3 origin, FPVector3 dir,
        out FPVector3 intersectionPoint, out FP normalizedDist)
    {
      // normalize dir
      var rawMagSq = ((dir.X.RawValue * dir.X.RawValue) >> 16) + ((dir.Y.RawValue * dir.Y.RawValue) >> 16) + ((dir.Z.RawValue * dir.Z.RawValue) >> 16);
      // rawMagSq is |dir|² in 16.16, with each product shifted back by 16. For dir (3, 4, 0) it is
      // 25.0 and rawMag is 5.0. A zero-length direction cannot hit anything.
      var rawMag = FPMath.SqrtRaw(rawMagSq);

      if (rawMag == 0) {
        intersectionPoint = default;
        normalizedDist = default;
        return false;
      }
      
      // rec is the raw value of 1/|dir|. FP.RAW_ONE*FP.RAW_ONE is 1.0 in 32.32, so dividing by a 16.16
      // magnitude leaves a 16.16 reciprocal. For |dir| = 5 this gives a raw value of 13107, about
      // 0.2.
      var rec = (FP.RAW_ONE * FP.RAW_ONE) / rawMag;
      // Scaling each component by rec makes dir unit length. dir is a by-value parameter, so the
      // caller's vector is unchanged.
      dir.X.RawValue = (dir.X.RawValue * rec) >> 16;
      dir.Y.RawValue = (dir.Y.RawValue * rec) >> 16;
      dir.Z.RawValue = (dir.Z.RawValue * rec) >> 16;

      // div is the dot product of the unit ray with Normal. A ray is accepted only when div is
      // below -6 raw units, meaning it heads against Normal; parallel rays and rays travelling
      // along Normal return false.
      var div = ((dir.X.RawValue * Normal.X.RawValue) >> 16) + ((dir.Y.RawValue * Normal.Y.RawValue) >> 16) + ((dir.Z.RawValue * Normal.Z.RawValue) >> 16);
      if (div > -6) {
        intersectionPoint = default;
        normalizedDist = default;
        return false;
      }

      // The hit distance along the unit ray is ((A - origin) · Normal) / div. The numerator is
      // shifted left by 16 before the division so that the quotient stays in 16.16.
      var dirFromRayToTri = new FPVector3 {
        X = A.X - origin.X,
        Y = A.Y - origin.Y,
        Z = A.Z - origin.Z
      };
      // dist along ray of intersection
      var dist =
        ((((dirFromRayToTri.X.RawValue * Normal.X.RawValue) >> 16) +
          ((dirFromRayToTri.Y.RawValue * Normal.Y.RawValue) >> 16) +
          ((dirFromRayToTri.Z.RawValue * Normal.Z.RawValue) >> 16))
          << 16) / div;

      // Rejects hits closer than FP.EN4, which includes hits behind the origin. It also rejects
      // hits beyond the original length of dir by comparing dist² with rawMagSq, so dir's length
      // is the ray's reach.
      if (dist < FP.EN4.RawValue || rawMagSq < ((dist * dist) >> 16) ) {
        intersectionPoint = default;
        normalizedDist = default;
        return false;
      }

      // The hit point is origin plus the unit direction times dist.
      intersectionPoint.X.RawValue = origin.X.RawValue + ((dir.X.RawValue * dist) >> 16);
      intersectionPoint.Y.RawValue = origin.Y.RawValue + ((dir.Y.RawValue * dist) >> 16);
      intersectionPoint.Z.RawValue = origin.Z.RawValue + ((dir.Z.RawValue * dist) >> 16);

      // crossing tests
      var Pv = new FPVector3();
      var PCrossed = new FPVector3();

      // AB
      Pv.X.RawValue = intersectionPoint.X.RawValue - A.X.RawValue;
      Pv.Y.RawValue = intersectionPoint.Y.RawValue - A.Y.RawValue;
      Pv.Z.RawValue = intersectionPoint.Z.RawValue - A.Z.RawValue;

      PCrossed.X.RawValue = ((Pv.Y.RawValue * EdgeA.Z.RawValue) >> 16) - ((Pv.Z.RawValue * EdgeA.Y.RawValue) >> 16);
      PCrossed.Y.RawValue = ((Pv.Z.RawValue * EdgeA.X.RawValue) >> 16) - ((Pv.X.RawValue * EdgeA.Z.RawValue) >> 16);
      PCrossed.Z.RawValue = ((Pv.X.RawValue * EdgeA.Y.RawValue) >> 16) - ((Pv.Y.RawValue * EdgeA.X.RawValue) >> 16);

      var s = ((PCrossed.X.RawValue * Normal.X.RawValue) >> 16) + ((PCrossed.Y.RawValue * Normal.Y.RawValue) >> 16) + ((PCrossed.Z.RawValue * Normal.Z.RawValue) >> 16);
      // if we have a negative dot product, we're outside and can early exit
      if (s < 0) {
        intersectionPoint = default;
        normalizedDist = default;
        return false;
      }

      // BC
      Pv.X.RawValue = intersectionPoint.X.RawValue - B.X.RawValue;
      Pv.Y.RawValue = intersectionPoint.Y.RawValue - B.Y.RawValue;
      Pv.Z.RawValue = intersectionPoint.Z.RawValue - B.Z.RawValue;

      PCrossed.X.RawValue = ((Pv.Y.RawValue * EdgeB.Z.RawValue) >> 16) - ((Pv.Z.RawValue * EdgeB.Y.RawValue) >> 16);
      PCrossed.Y.RawValue = ((Pv.Z.RawValue * EdgeB.X.RawValue) >> 16) - ((Pv.X.RawValue * EdgeB.Z.RawValue) >> 16);
      PCrossed.Z.RawValue = ((Pv.X.RawValue * EdgeB.Y.RawValue) >> 16) - ((Pv.Y.RawValue * EdgeB.X.RawValue) >> 16);

      s = ((PCrossed.X.RawValue * Normal.X.RawValue) >> 16) + ((PCrossed.Y.RawValue * Normal.Y.RawValue) >> 16) + ((PCrossed.Z.RawValue * Normal.Z.RawValue) >> 16);
      if (s < 0) {
        intersectionPoint = default;
        normalizedDist = default;
        return false;
      }

      // CA
      Pv.X.RawValue = intersectionPoint.X.RawValue - C.X.RawValue;
      Pv.Y.RawValue = intersectionPoint.Y.RawValue - C.Y.RawValue;
      Pv.Z.RawValue = intersectionPoint.Z.RawValue - C.Z.RawValue;

      PCrossed.X.RawValue = ((Pv.Y.RawValue * EdgeC.Z.RawValue) >> 16) - ((Pv.Z.RawValue * EdgeC.Y.RawValue) >> 16);
      PCrossed.Y.RawValue = ((Pv.Z.RawValue * EdgeC.X.RawValue) >> 16) - ((Pv.X.RawValue * EdgeC.Z.RawValue) >> 16);
      PCrossed.Z.RawValue = ((Pv.X.RawValue * EdgeC.Y.RawValue) >> 16) - ((Pv.Y.RawValue * EdgeC.X.RawValue) >> 16);

      s = ((PCrossed.X.RawValue * Normal.X.RawValue) >> 16) + ((PCrossed.Y.RawValue * Normal.Y.RawValue) >> 16) + ((PCrossed.Z.RawValue * Normal.Z.RawValue) >> 16);
      if (s < 0) {
        intersectionPoint = default;
        normalizedDist = default;
        return false;
      }

      // The hit distance as a fraction of dir's length: for |dir| = 5 and dist = 2 the result is
      // 0.4.
      normalizedDist.RawValue = (dist << 16) / rawMag;
      
      return true;
    }

    /// <summary>
    /// Picks the center-to-vertex offset with the largest dot product with worldDir, so Center plus
    /// the result is the vertex farthest in that direction. Ties keep the earlier vertex in A, B, C
    /// order. worldDir need not be unit length, since only the order of the dot products matters.
    /// </summary>
    public void GetSupportOffset(FPVector3 worldDir, out FPVector3 supportOffset) {
      FP d0;
      d0.RawValue = ((worldDir.X.RawValue * CenterToA.X.RawValue) >> 16) + ((worldDir.Y.RawValue * CenterToA.Y.RawValue) >> 16) + ((worldDir.Z.RawValue * CenterToA.Z.RawValue) >> 16);
      var bestDot = d0;
      ref var bestDotOffset = ref CenterToA;

      FP d1;
      d1.RawValue = ((worldDir.X.RawValue * CenterToB.X.RawValue) >> 16) + ((worldDir.Y.RawValue * CenterToB.Y.RawValue) >> 16) + ((worldDir.Z.RawValue * CenterToB.Z.RawValue) >> 16);
      if (d1 > d0) {
        bestDot = d1;
        bestDotOffset = ref CenterToB;
      }

      FP d2;
      d2.RawValue = ((worldDir.X.RawValue * CenterToC.X.RawValue) >> 16) + ((worldDir.Y.RawValue * CenterToC.Y.RawValue) >> 16) + ((worldDir.Z.RawValue * CenterToC.Z.RawValue) >> 16);
      supportOffset = d2 > bestDot ? CenterToC : bestDotOffset;
    }
  }
  
  /// <summary>
  /// Describes an exit either against a static collider, with _other set to EntityRef.None, or
  /// against another entity, with _staticIndex set to -1.
  /// </summary>
  public struct ExitInfo3D {
    Map        _map;
    int        _staticIndex;
    readonly EntityRef _entity;
    readonly EntityRef _other;

    internal ExitInfo3D(Map map, EntityRef entity, int staticIndex) {
      _map         = map;
      _entity      = entity;
      _other       = EntityRef.None;
      _staticIndex = staticIndex;
    }

    internal ExitInfo3D(Map map, EntityRef entity, EntityRef other) {
      _map         = map;
      _entity      = entity;
      _other       = other;
      _staticIndex = -1;
    }
  }

  /// <summary>
  /// Wraps one collision manifold with its two entries; the constructor asserts that the entries'
  /// indices match the manifold's. MeshTriangleCollisions is built only for mesh collisions and is
  /// otherwise left default.
  /// </summary>
  public unsafe struct CollisionInfo3D
  {
    Map                 _map;
    TriangleMesh        _sceneMesh;
    bool                _isStatic;
    bool                _isMesh;
    bool                _isInverse;
    CollisionManifold3D* _manifold;
    Entry3D*            _entryA;
    Entry3D*            _entryB;

    public ContactPointIterator3D ContactPoints;
    public TriangleCollisionIterator MeshTriangleCollisions;

    internal CollisionInfo3D(CollisionManifold3D* manifold, Entry3D* entryA, Entry3D* entryB, TriangleMesh sceneMesh,
      Map map, bool isStatic, bool isInverse, bool isMesh, CollisionManifold3D* triManifolds) {

      Assert.Check(entryA->Index == manifold->EntryIndexA, entryA->Index, manifold->EntryIndexA);
      Assert.Check(entryB->Index == manifold->EntryIndexB, entryB->Index, manifold->EntryIndexB);
      _sceneMesh = sceneMesh;
      _map = map;
      _manifold = manifold;
      _entryA = entryA;
      _entryB = entryB;
      _isStatic = isStatic;
      _isInverse = isInverse;
      _isMesh = isMesh;
      ContactPoints = new ContactPointIterator3D(manifold, isInverse, isMesh, triManifolds);
      MeshTriangleCollisions = isMesh
        ? new TriangleCollisionIterator(_sceneMesh, manifold, triManifolds)
        : default;
    }

    /// <summary>
    /// Starts on the root manifold at contact index -1, before the first contact. For mesh
    /// collisions it requires a triangle manifold array and a root whose NextInMesh is nonzero.
    /// </summary>
    public struct ContactPointIterator3D {
      CollisionManifold3D* _rootManifold;
      CollisionManifold3D* _currentManifold;
      CollisionManifold3D* _triManifolds;
      int                 _currentContactIndex;
      bool                _isMesh;
      bool                _isInverse;

      internal ContactPointIterator3D(CollisionManifold3D* manifold, bool isInverse, bool isMesh, CollisionManifold3D* triManifolds) {
        _rootManifold        = manifold;
        _currentManifold     = manifold;
        _currentContactIndex = -1;
        _isInverse           = isInverse;
        _isMesh              = isMesh;
        _triManifolds        = triManifolds;

        Assert.Check(_rootManifold != null);
        if (isMesh) {
          Assert.Check(_triManifolds != null);
          Assert.Check(_rootManifold->NextInMesh != 0);
        }
      }
    }

    /// <summary>
    /// Starts at the mesh manifold itself and asserts that it has a nonzero NextInMesh and that a
    /// triangle manifold array is given.
    /// </summary>
    public struct TriangleCollisionIterator {
      private CollisionManifold3D* _meshManifold;
      private CollisionManifold3D* _triManifolds;
      private CollisionManifold3D* _currentTri;
      private TriangleMesh _sceneMesh;

      internal TriangleCollisionIterator(TriangleMesh sceneMesh, CollisionManifold3D* meshManifold,
        CollisionManifold3D* triManifolds) {
        _sceneMesh = sceneMesh;
        _meshManifold = meshManifold;
        _currentTri = meshManifold;
        _triManifolds = triManifolds;

        Assert.Check(_meshManifold != null);
        Assert.Check(_meshManifold->NextInMesh != 0);
        Assert.Check(_triManifolds != null);
      }
    }
  }
}
