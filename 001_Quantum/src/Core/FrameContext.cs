namespace Quantum.Core {
  using System;
  using System.Collections.Generic;
  using Photon.Deterministic;
  using Quantum.Profiling;

  /// <summary>
  /// The state all frames (predicted and verified) of one simulation share: the native allocator,
  /// the pool of frame heaps, per-step temporary memory, the task scheduler, the physics and
  /// navigation engines, prediction culling and the asset database.
  /// </summary>
  public unsafe class FrameContext : IDisposable {
    /// <summary>
    /// Bytes of each frame heap when Args.HeapSize is not set.
    /// </summary>
    public const Int32 DEFAULT_HEAP_SIZE = 16 << 20;
    const Int32 TEMP_BLOCK_SIZE = 64 << 10;

    public class Args {
      public AssetDB AssetDB;
      public DynamicAssetDB InitialDynamicAssets;
      public IAssetSerializer AssetSerializer;
      public SimulationConfig SimulationConfig;
      public DeterministicPlatformInfo PlatformInfo;
      public ProfilerContext ProfilerContext;
      public Int32 HeapSize;
    }

    public readonly Native.Allocator Allocator;
    public readonly AssetDB AssetDB;
    public readonly DynamicAssetDB InitialDynamicAssets;
    public readonly IAssetSerializer AssetSerializer;
    public readonly SimulationConfig SimulationConfig;
    public readonly Task.TaskRunner TaskRunner;
    public readonly Task.TaskContext TaskContext;
    public readonly Quantum.Physics2D.PhysicsEngine2D Physics2D;
    public readonly Quantum.Physics3D.PhysicsEngine3D Physics3D;
    public readonly Navigation Navigation;
    public readonly FrameBase.Culling Culling;
    internal readonly PhysicsCommon.Config _physicsConfig;

    readonly Int32 _heapSize;
    readonly Stack<IntPtr> _freeHeaps = new Stack<IntPtr>();
    readonly List<IntPtr> _allHeaps = new List<IntPtr>();
    readonly List<IntPtr> _tempBlocks = new List<IntPtr>();
    readonly Object _tempLock = new Object();
    Int32 _tempBlockIndex;
    Int32 _tempOffset;
    Boolean _disposed;

    public FrameContext(Args args) {
      Allocator            = new Native.HeapAllocator();
      AssetDB              = args.AssetDB;
      InitialDynamicAssets = args.InitialDynamicAssets;
      AssetSerializer      = args.AssetSerializer;
      SimulationConfig     = args.SimulationConfig;
      TaskRunner           = new Task.TaskRunner();
      _heapSize            = args.HeapSize > 0 ? args.HeapSize : DEFAULT_HEAP_SIZE;
      _physicsConfig       = args.SimulationConfig?.Physics ?? new PhysicsCommon.Config();

      if (AssetDB != null) {
        AssetDB._context = this;
      }

      TaskContext = new Task.TaskContext(Allocator, args.PlatformInfo ?? new DeterministicPlatformInfo(), args.ProfilerContext ?? new ProfilerContext(), this);
      Physics2D   = new Quantum.Physics2D.PhysicsEngine2D(this);
      Physics3D   = new Quantum.Physics3D.PhysicsEngine3D(this);
      Navigation  = new Navigation(args.SimulationConfig?.Navigation ?? new Navigation.Config(), this);
      Culling     = new FrameBase.Culling(this);
    }

    /// <summary>
    /// Hands out a frame heap, reusing a released one when there is one.
    /// </summary>
    public Allocator.Heap* ReserveHeap() {
      if (_freeHeaps.Count > 0) {
        var heap = (Allocator.Heap*)_freeHeaps.Pop();
        heap->Reset();
        return heap;
      }
      var created = Quantum.Allocator.Heap.Create(Allocator, _heapSize);
      _allHeaps.Add((IntPtr)created);
      return created;
    }

    public void ReleaseHeap(Allocator.Heap* heap) {
      _freeHeaps.Push((IntPtr)heap);
    }

    /// <summary>
    /// Memory that stays valid until the next TempReset, when it is all reused at once; nothing
    /// is freed one by one.
    /// </summary>
    public void* TempAllocate(Int32 size, Int32 alignment) {
      lock (_tempLock) {
        while (true) {
          if (_tempBlockIndex < _tempBlocks.Count) {
            var blockSize = Math.Max(TEMP_BLOCK_SIZE, *(Int32*)_tempBlocks[_tempBlockIndex]);
            var offset = Native.RoundUpToAlignment(_tempOffset, Math.Max(alignment, 8));
            if (offset + size <= blockSize) {
              _tempOffset = offset + size;
              return (Byte*)_tempBlocks[_tempBlockIndex] + offset;
            }
            _tempBlockIndex++;
            _tempOffset = 16;
            continue;
          }
          // the block size is kept in its first bytes, the data starts at 16
          var newSize = Math.Max(TEMP_BLOCK_SIZE, Native.RoundUpToAlignment(size + alignment + 16, 16));
          var block   = Allocator.Alloc(newSize, Native.Allocator.DefaultAlignment);
          *(Int32*)block = newSize;
          _tempBlocks.Add((IntPtr)block);
          _tempBlockIndex = _tempBlocks.Count - 1;
          _tempOffset = 16;
        }
      }
    }

    public void* TempAllocateAndClear(Int32 size, Int32 alignment) {
      var ptr = TempAllocate(size, alignment);
      Native.Utils.Clear(ptr, size);
      return ptr;
    }

    /// <summary>
    /// Makes all temporary memory reusable; called when a frame simulation begins.
    /// </summary>
    public void TempReset() {
      lock (_tempLock) {
        _tempBlockIndex = 0;
        _tempOffset = 16;
      }
    }

    public virtual void Dispose() {
      if (_disposed) {
        return;
      }
      _disposed = true;
      Culling.Dispose(this);
      Navigation.Dispose();
      Physics3D.Dispose();
      Physics2D.Dispose();
      TaskContext.Dispose();
      TaskRunner.Dispose();
      foreach (var heap in _allHeaps) {
        Quantum.Allocator.Heap.Destroy(Allocator, (Allocator.Heap*)heap);
      }
      _allHeaps.Clear();
      _freeHeaps.Clear();
      foreach (var block in _tempBlocks) {
        Allocator.Free((void*)block);
      }
      _tempBlocks.Clear();
    }
  }
}
