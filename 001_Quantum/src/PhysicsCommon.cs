/*
 * Shared physics data structures and settings live here. RegisterInternalTypes reports several
 * internal types with their byte sizes through a callback. StaticCollidersState keeps one bit per
 * static collider on a frame heap, and its Accessor reads or flips those bits through a raw
 * pointer, so ResetAndEnsureStaticColliderCapacity must run before an accessor is taken.
 * UnsafeBuffer, ActiveEntryList and StabbingList are growable arrays in allocator memory that
 * round capacities up to powers of two, and each must be released with the allocator that created
 * it. Config holds tunable engine settings and default capacities, and the remaining structs and
 * enums fix small layouts.
 */
namespace Quantum {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Threading;
  using Quantum.Inspector;
  using Photon.Deterministic;
  
  public static partial class PhysicsCommon {
    /// <summary>
    /// Each type goes to the callback with its byte size; the literal sizes here must be kept in
    /// step with the explicit field layouts of those structs whenever their fields change.
    /// </summary>
    public static void RegisterInternalTypes(Action<Type, int> register) {
      // Runs only in DEBUG builds; it checks that the Flags enum is int-backed, so it fits the 4
      // bytes reserved at offset 0 of CollisionCallbackInfo.
      Utils.AssertEnumUnderlyingType(typeof(CollisionCallbackInfo.Flags), typeof(int));
      
      register(typeof(EntityFlags), sizeof(int));
      // Matches PhysicsBodyStatus being declared with a byte underlying type.
      register(typeof(PhysicsBodyStatus), sizeof(byte));
      register(typeof(CollisionCallbackInfo), 16);
      register(typeof(GJKSettings), 24);
      register(typeof(CCDSettings), 40);
      register(typeof(PhysicsEngineState), 16);
      register(typeof(StaticCollidersState), StaticCollidersState.SIZE);
    }
        
    /// <summary>
    /// Explicit offsets pin a 16-bit collider count at 0, a 16-bit word capacity at 2, the heap
    /// pointer at 4 and the map at 8, within the registered SIZE of 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct StaticCollidersState {
      public const int SIZE = 16;
      
      /// <summary>
      /// 64 collider bits fit in each ulong word.
      /// </summary>
      const int STATIC_COLLIDERS_PER_WORD = sizeof(ulong) * 8;
      
      /// <summary>
      /// Both counts are 16-bit, so the casts that store them keep only the low 16 bits of larger
      /// values.
      /// </summary>
      [FieldOffset(0)] private ushort                      _disabledStateCollidersCount;
      /// <summary>
      /// Counted in ulong words, not in colliders.
      /// </summary>
      [FieldOffset(2)] private ushort                      _disabledStateWordCapacity;
      [FieldOffset(4), FramePrinter.PtrBuffer(typeof(ulong), nameof(_disabledStateWordCapacity))] private Ptr _disabledState;
      [FieldOffset(8)] private AssetRefMap _trackedMap;
      
      public AssetRefMap TrackedMap {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _trackedMap;
      }
      
      public int StaticCollidersCount {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _disabledStateCollidersCount;
      }
      
      public int StaticCollidersCapacity {
        // Capacity in colliders is words times 64, e.g. 2 words give 128 colliders.
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _disabledStateWordCapacity * STATIC_COLLIDERS_PER_WORD;
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      static int GetWordCount(int collidersCount) {
        // Ceiling division: 65 colliders need (65 + 63) / 64 = 2 words, 64 need 1, and 0 need 0.
        return (collidersCount + STATIC_COLLIDERS_PER_WORD - 1) / STATIC_COLLIDERS_PER_WORD;
      }
      
      /// <summary>
      /// After this call every bit is zero, meaning every collider reads as enabled, and the count
      /// and map describe the new layout. The buffer is reused when it already has enough words,
      /// otherwise it is replaced by a cleared power-of-two block. Example: 100 colliders need 2
      /// words and get capacity 2; 300 colliders need 5 words and get 8.
      /// </summary>
      public unsafe void ResetAndEnsureStaticColliderCapacity(Quantum.Allocator.IFrameHeap heap, AssetRefMap map, int staticCollidersCount) {
        Assert.Check(staticCollidersCount >= 0, "Static collider count cannot be negative: {0}", staticCollidersCount);

        var requiredCapacity = GetWordCount(staticCollidersCount);

        // The reuse path clears the full word capacity, not only the required words, so no stale
        // bits survive beyond the new count.
        if (requiredCapacity <= _disabledStateWordCapacity) {
          // Clear old data only
          if (_disabledStateWordCapacity > 0) {
            Native.Utils.Clear(heap.Void(_disabledState), sizeof(ulong) * _disabledStateWordCapacity);
          }
        } else {
          // Free old and allocate new
          if (_disabledState != Ptr.Null) {
            heap.Free(_disabledState);
            _disabledState = Ptr.Null;
          }

          // requiredCapacity is at least 1 here because it exceeds a non-negative capacity, so the
          // power-of-two rounding never returns 0.
          _disabledStateWordCapacity = (ushort)Utils.GetNextPowerOfTwo(requiredCapacity);
          _disabledState             = heap.AllocateAndClearPtr(sizeof(ulong) * _disabledStateWordCapacity);
        }

        // Update metadata
        _trackedMap                = map;
        // Map and count are updated on both paths, so a shrink keeps the larger buffer but reports
        // the smaller count.
        _disabledStateCollidersCount = (ushort)staticCollidersCount;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe Accessor GetStaticColliderStateAccessor(Quantum.Allocator.IFrameHeap heap) {
        return _disabledState == Ptr.Null
          ? new Accessor()
          : new Accessor(heap.Void<ulong>(_disabledState), _disabledStateCollidersCount);
      }

      /// <summary>
      /// Writes count, word capacity and the bit words under three nested printer scopes, closed in
      /// reverse order at the end.
      /// </summary>
      public static unsafe void Print(StaticCollidersState* state, FramePrinter printer) {
        printer.ScopeBegin();
        printer.AddLine("Static Colliders State:");
        printer.ScopeBegin();
        
        printer.AddLine("Colliders Count: " + state->_disabledStateCollidersCount);
        printer.AddLine("Word Capacity: " + state->_disabledStateWordCapacity);
        
        printer.AddLine("Disabled State:");
        printer.ScopeBegin();
        
        // Uses the collider count rather than the capacity, so unused capacity words are not
        // printed; for 70 colliders wordCount is 2 and 128 bits are passed.
        var wordCount = GetWordCount(state->_disabledStateCollidersCount);
        // Skips the bit dump when there are no colliders, so the pointer is not read then.
        if (wordCount > 0) {
          UnmanagedUtils.PrintBytesBits((byte*)printer.Frame.TrackedHeap.Void<ulong>(state->_disabledState), wordCount * STATIC_COLLIDERS_PER_WORD, STATIC_COLLIDERS_PER_WORD, printer);
        }
        
        // Closes the "Disabled State" scope; the next two close the state scope and the outer
        // scope.
        printer.ScopeEnd();
        
        printer.ScopeEnd();
        printer.ScopeEnd();
      }
      
      /// <summary>
      /// Holds a copy of the buffer pointer and the collider count from when it was made, so it
      /// stays valid only until the state is reset or reallocated.
      /// </summary>
      public readonly struct Accessor {
        readonly unsafe ulong* _buffer;
        readonly int           _collidersCount;

        internal unsafe Accessor(ulong* buffer, int collidersCount) {
          _buffer          = buffer;
          _collidersCount = collidersCount;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe bool IsStaticColliderEnabled(int staticColliderIndex) {
          // Casting to uint turns a negative index into a huge value, so one comparison rejects
          // both ends; -1 becomes 4294967295 and fails. The < binds before == false.
          if ((uint)staticColliderIndex < _collidersCount == false) {
            throw new IndexOutOfRangeException($"Static Collider Index '{staticColliderIndex}' is out of the valid range for tracked map: [0, {_collidersCount})");
          }

          return IsStaticColliderEnabledUnchecked(_buffer, staticColliderIndex);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe void SetStaticColliderEnabled(int staticColliderIndex, bool enabled) {
          if ((uint)staticColliderIndex < _collidersCount == false) {
            throw new IndexOutOfRangeException($"Static Collider Index '{staticColliderIndex}' is out of the valid range for tracked map: [0, {_collidersCount})");
          }

          SetStaticColliderEnabledUnchecked(_buffer, staticColliderIndex, enabled);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static unsafe bool IsStaticColliderEnabledUnchecked(ulong* buffer, int staticColliderIndex) {
          var word = buffer + staticColliderIndex / STATIC_COLLIDERS_PER_WORD;
          var bit  = 1ul << (staticColliderIndex % STATIC_COLLIDERS_PER_WORD);
          return (*word & bit) == 0ul;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static unsafe void SetStaticColliderEnabledUnchecked(ulong* buffer, int staticColliderIndex, bool enabled) {
          var word = buffer + staticColliderIndex / STATIC_COLLIDERS_PER_WORD;
          var bit  = 1ul << (staticColliderIndex % STATIC_COLLIDERS_PER_WORD);
          
          if (enabled) {
            *word &= ~bit;  // Clear the bit
          } else {
            *word |= bit;   // Set the bit
          }
        }
      }
    }
    
    /// <summary>
    /// Untyped growable array of fixed-stride elements in allocator memory. The typed methods
    /// assert in DEBUG that sizeof(T) equals the stride. Being a struct, a copy shares the same
    /// memory but tracks its own count and capacity.
    /// </summary>
    internal struct UnsafeBuffer {
      int   _count;
      int   _capacity;
      int   _stride;
      
      unsafe void* _buffer;
      
      public int Count {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _count;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal set {
          // The setter is internal and asserts the new count lies within 0..capacity.
          Assert.Check(value >= 0 && value <= _capacity, value, _capacity);
          _count = value;
        }
      }

      public int Capacity {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _capacity;
      }

      /// <summary>
      /// Private, so buffers come from InitBuffer; a default UnsafeBuffer has stride 0 and fails
      /// every typed stride check.
      /// </summary>
      unsafe UnsafeBuffer(int stride) {
        _buffer   = null;
        _count    = 0;
        _capacity = 0;
        _stride   = stride;
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static unsafe UnsafeBuffer InitBuffer<T>(Native.Allocator allocator = null, int capacity = 0) where T : unmanaged {
        return InitBuffer(sizeof(T), allocator, capacity);
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static unsafe UnsafeBuffer InitBuffer(int stride, Native.Allocator allocator = null, int capacity = 0) {
        var buffer = new UnsafeBuffer(stride);
        // With the default capacity of 0 no allocation happens, which is the only case where a
        // null allocator works.
        buffer.ResetAndEnsureCapacity(allocator, capacity);
        return buffer;
      }
      
      [Conditional("DEBUG")]
      public unsafe void AssertBufferInitialized<T>() where T : unmanaged {
        Assert.Check(_stride == sizeof(T), _stride, sizeof(T), typeof(T).FullName);
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe bool IsInitialized<T>() where T : unmanaged {
        return _stride == sizeof(T);
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe T* GetBuffer<T>() where T : unmanaged {
        AssertBufferInitialized<T>();
        return (T*)_buffer;
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe T* GetBuffer<T>(out int count) where T : unmanaged {
        AssertBufferInitialized<T>();
        count = _count;
        return (T*)_buffer;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe T* GetNextEntry<T>(Native.Allocator allocator, out int index) where T : unmanaged {
        AssertBufferInitialized<T>();
        return (T*)GetNextEntry(allocator, out index);
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public unsafe T* GetNextEntry<T>(Native.Allocator allocator) where T : unmanaged {
        AssertBufferInitialized<T>();
        return (T*)GetNextEntry(allocator, out _);
      }

      /// <summary>
      /// Grows when full: capacity doubles with a floor of 8 (0 → 8 → 16 → 32), a new block is
      /// allocated, the old bytes are copied over and the old block is freed. Pointers returned by
      /// earlier calls become invalid after a growth. The returned slot is zeroed and its index
      /// comes back through index.
      /// </summary>
      public unsafe void* GetNextEntry(Native.Allocator allocator, out int index) {
        Assert.Check(_count <= _capacity, "Count '{0}' exceeds capacity '{1}'.", _count, _capacity);
        // The count equals the old capacity here, so copying stride * capacity bytes moves every
        // used entry.
        if (_count == _capacity) {
          var buffer = _buffer;
          var capacity = _capacity;
          _capacity = Math.Max(capacity * 2, 8);
          _buffer = allocator.Alloc(_stride * _capacity);
          if (buffer != null) {
            Native.Utils.Copy(_buffer, buffer, _stride * capacity);
            allocator.Free(buffer);
          }
        }
        // Post-increment hands out the old count as the index, then grows the count.
        index = _count++;
        var entry = (byte*)_buffer + index * _stride;
        // Zeroing is needed because slots reused after Reset still hold their previous bytes.
        Native.Utils.Clear(entry, _stride);
        return entry;
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public Iterator<T> GetIterator<T>(bool reverseOrder = false) where T : unmanaged {
        AssertBufferInitialized<T>();
        return new Iterator<T>(this, reverseOrder);
      }
      
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Reset() {
        _count = 0;
      }
      
      /// <summary>
      /// With no buffer this only zeroes the count. Otherwise it zeroes either the used entries or
      /// the whole capacity before resetting the count.
      /// </summary>
      public unsafe void ResetAndClear(bool clearUsedCountOnly = false) {
        if (_buffer == null || _capacity <= 0) {
          _count = 0;
          return;
        }
        Assert.Check(_count <= _capacity);
        Native.Utils.Clear(_buffer, (clearUsedCountOnly ? _count : _capacity) * _stride);
        _count = 0;
      }

      public unsafe T* ResetAndEnsureCapacity<T>(Native.Allocator allocator, int capacity) where T : unmanaged {
        AssertBufferInitialized<T>();
        return (T*)ResetAndEnsureCapacity(allocator, capacity);
      }
      
      /// <summary>
      /// Reallocates only to grow: the old block is freed without copying, and the new one is
      /// cleared and sized to the next power of two (a request for 100 gives 128). When capacity is
      /// already enough, the old bytes stay in place and only the count resets.
      /// </summary>
      public unsafe void* ResetAndEnsureCapacity(Native.Allocator allocator, int capacity) {
        if (_capacity < capacity) {
          if (_buffer != (void*)0) {
            allocator.Free(_buffer);
          }
          _capacity = Utils.GetNextPowerOfTwo(capacity);
          _buffer = allocator.AllocAndClear(_stride * _capacity);
        }
        Assert.Check(_capacity >= capacity);
        _count = 0;
        return _buffer;
      }

      /// <summary>
      /// Resets the stride too, so IsInitialized returns false afterwards and typed access asserts
      /// in DEBUG.
      /// </summary>
      public unsafe void Dispose(Native.Allocator allocator) {
        if (_buffer != (void*)0) {
          allocator.Free(_buffer);
        }
        _buffer = (void*)0;
        _count = 0;
        _capacity = 0;
        _stride = 0;
      }
      
      /// <summary>
      /// Forward iteration starts at -1 and reverse at count. MoveNext steps before testing, so
      /// count 3 in reverse yields 2, 1, 0 and then stops at -1.
      /// </summary>
      public struct Iterator<T> : IEnumerator<T> where T : unmanaged {
        UnsafeBuffer _ub;
        int          _curIndex;
        readonly sbyte   _inc;
        
        internal Iterator(UnsafeBuffer ub, bool reverseOrder) {
          ub.AssertBufferInitialized<T>();
          
          _ub = ub;
          if (reverseOrder) {
            _inc       = -1;
            _curIndex = ub._count;
          } else {
            _inc       = 1;
            _curIndex = -1;
          }
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool MoveNext() {
          _curIndex += _inc;
          return _curIndex >= 0 && _curIndex < _ub._count;
        }
        
        public void Reset() {
          if (_inc == +1) {
            _curIndex = -1;
          } else {
            _curIndex = _ub._count;
          }
        }
        
        /// <summary>
        /// No range check: the pointer is meaningful only after MoveNext has returned true.
        /// </summary>
        public unsafe T* CurrentUnsafe {
          [MethodImpl(MethodImplOptions.AggressiveInlining)]
          get => (T*)_ub._buffer + _curIndex;
        }
        
        public unsafe T Current {
          [MethodImpl(MethodImplOptions.AggressiveInlining)]
          get => *CurrentUnsafe;
        }
        
        object IEnumerator.Current => Current;
        
        /// <summary>
        /// Owns no memory, so nothing needs releasing.
        /// </summary>
        public void Dispose() { }
      }
    }

    /// <summary>
    /// Serializable physics settings. Each default capacity below is initialized from the matching
    /// internal constant.
    /// </summary>
    [Serializable]
    public class Config {
      internal const int DEFAULT_ENTRIES_CAPACITY           = 2048;
      internal const int DEFAULT_STATICS_CAPACITY           = 1024;
      internal const int DEFAULT_QUERIES_CAPACITY           = 1024;
      internal const int DEFAULT_QUERY_ITEMS_CAPACITY       = 1024;
      internal const int DEFAULT_HITCOLLECTION_ITEMS_CAPACITY = 32;
      internal const int DEFAULT_BUCKETS_CAPACITY           = 16;
      internal const int DEFAULT_ISLANDS_CAPACITY           = 512;
      internal const int DEFAULT_MANIFOLDS_CAPACITY         = 1024;
      internal const int DEFAULT_JOINTS_CAPACITY            = 128;

      [Tooltip("")]
      [Header("Default Assets")]
      public AssetRefPhysicsMaterial DefaultPhysicsMaterial;
      [Tooltip("")]
      public AssetRefCharacterController2DConfig DefaultCharacterController2D;
      [Tooltip("")]
      public AssetRefCharacterController3DConfig DefaultCharacterController3D;

      [Tooltip("")]
      [Header("Layers")]
      public String[] Layers;
      [Tooltip("")]
      public Int32[] LayerMatrix;

      [Tooltip("Define the gravity of the physics simulation. For a 2D world set the y-component to zero.\nDefault is (0, -10, 0).")]
      public FPVector3 Gravity = new FPVector3(FP._0, -FP._10, FP._0);
      public ConstraintsSolverType SolverType = ConstraintsSolverType.HybridJacobiGaussSeidel;
      [Tooltip("The physics collision solver runs in sub-steps to improve quality.\nDefault is 4.")]
      public Int32 SolverIterations = 4;
      [Tooltip("The physics position constraint solver (used on Joint, for instance) runs in sub-steps to improve quality.\nDefault is 2.")]
      public Int32 PositionSolverIterations = 2;
      [Tooltip("Enable the use of joints in the physics engines. If joints are not used, this can be disabled to reduce overhead.\nDefault is true.")]
      public bool UseJoints = true;
      [Tooltip("Lock the angular velocity for dynamic bodies. Disabling this option leads not only to faster but also to more stable physics simulation for games that can use it.\nDefault is true.")]
      public bool UseAngularVelocity = true;
      [Tooltip("Toggle the use of a vertical transform component for 2.5D worlds that have a simplified concept of height.\nDefault is true.")]
      public bool UseVerticalTransform = true;
      [Tooltip("Allow a certain degree of penetration to improve the stability of the physics simulation.\nDefault is 0.01.")]
      public FP PenetrationAllowance = FP._0_01;
      [Tooltip("How much of the exceeding penetration (above allowance) should be corrected in a single frame.\n" +
        "0 = no correction,\n1 = full correction.\nDefault is 0.5.")]
      public FP PenetrationCorrection = FP._0_50;
      [Tooltip("A physics body's linear velocity component (x, y or z, the latter only in the 3D Physics) is rounded to 0 if its absolute value is smaller than this minimum linear integration.\n" +
        "A small amount can increase the physics simulation stability and improve sleep detection.\nDefault is 0.")]
      public FP MinLinearIntegration;
      [Tooltip("A physics body's angular velocity component (x, y or z in the 3D Physics and the amount relative to the vertical axis in the 2D Physics) is rounded to 0 if its absolute value is smaller than this minimum angular integration.\n" +
        "A small amount can increase the physics simulation stability and improve sleep detection.\nDefault is 0.")]
      public FP MinAngularIntegration;

      [Header("GJK Config")]
      [Tooltip("Scales the GJK Voronoy Simplex space by shifting points' raw values. Consider increasing if working with small-scaled shapes.\nDefault is 0.")]
      public Int32 SimplexMinBitShift = 0;
      [Tooltip("The GJK Voronoy Simplex space is scaled by progressively by shifting points' raw values up to this max value when the current instance becomes affine dependent, avoiding degenerate cases due to limited precision.\nDefault is 2.")]
      public Int32 SimplexMaxBitShift = 2;
      [Tooltip("The max number of iterations performed by the GJK algorithm while searching for a solution below ShapeCastHardTolerance.\nDefault is 16.")]
      public Int32 ShapeCastMaxIterations = 16;
      [Tooltip("A GJK iteration result below this threshold is acceptable as a finishing condition.\n" +
        "In general, increasing the hard tolerance decreases the accuracy of the result, but reduces computational cost by requiring less iterations.\nDefault is 0.01.")]
      public FP ShapeCastHardTolerance = FP.EN2;
      [Tooltip("A GJK resolution that fails to find an acceptable result below ShapeCastHardTolerance after ShapeCastMaxIterations will still return positive if the best solution found is below this soft threshold.\nDefault is 0.05.")]
      public FP ShapeCastSoftTolerance = FP._0_05;

      [Header("Sleeping Config")]
      [Tooltip("Toggles the detection of physics bodies in a sleeping state.\nIf allowed, the simulation will skip forces and velocity integrations and collisions detection on physics bodies while they are asleep.\nDefault is false.")]
      public bool AllowSleeping = false;
      [Tooltip("For how many seconds a physics body should stay under the linear and angular velocity sleeping thresholds before being put in a sleeping state.\nDefault is 0.5.")]
      public FP SleepTimeSec = FP._0_50;
      [Tooltip("Amount of linear velocity below which a physics body might be considered as standing still for sleeping detection.\nDefault is 0.02.")]
      public FP LinearSleepTolerance = FP._0_02;
      [Tooltip("Amount of angular velocity below which a physics body might be considered as standing still for sleeping detection.")]
      public FP AngularSleepToleranceInRad = FP._2 * FP.Deg2Rad;
      [Tooltip("Allows CCD to be performed if the Physics Body has CCD enabled on its Config flags.\nDefault is false.")]
      [Header("Continuous Collision Detection (CCD)")]
      public bool                                       AllowCCD                   = false;
      [Tooltip("If CCD is allowed, it will be performed on all Physics Bodies that have it enabled and have a linear velocity magnitude above this threshold.\nDefault is 3.")]
      public FP                                         CCDLinearVelocityThreshold = FP._3;
      [Tooltip("If CCD is allowed, it will be performed on all Physics Bodies that have it enabled and have a angular velocity magnitude above this threshold.\nDefault is 3.")]
      public FP                                         CCDAngularVelocityThreshold = FP._3;
      [Tooltip("The absolute distance value below which the Physics Bodies under CCD check can be considered as touching.\nDefault is 0.001.")]
      public FP                                         CCDDistanceTolerance = FP.EN3;
      [Tooltip("The maximum number of iterations performed by the CCD algorithm when computing the time of impact between two Physics Bodies.\nDefault is 16.")]
      public Int32                                      MaxTimeOfImpactIterations = 16;
      [Tooltip("The maximum number of iterations performed when computing the point in time when the distance between two Physics Bodies in a given separation axis is below the tolerance.\nDefault is 32.")]
      public Int32                                      MaxRootFindingIterations = 32;
      
      [Header("Default Capacities")]
      [DisplayName("Entries")]
      public Int32 DefaultEntriesCapacity = DEFAULT_ENTRIES_CAPACITY;
      [DisplayName("Statics")]
      public Int32 DefaultStaticsCapacity = DEFAULT_STATICS_CAPACITY;
      [DisplayName("Queries")]
      public Int32 DefaultQueriesCapacity = DEFAULT_QUERIES_CAPACITY;
      [DisplayName("Query Items")]
      public Int32 DefaultQueryItemsCapacity = DEFAULT_QUERY_ITEMS_CAPACITY;
      [DisplayName("Hit Collection Items")]
      public Int32 DefaultHitCollectionItemsCapacity = DEFAULT_HITCOLLECTION_ITEMS_CAPACITY;
      [DisplayName("Buckets")]
      public Int32 DefaultBucketsCapacity = DEFAULT_BUCKETS_CAPACITY;
      [DisplayName("Islands")]
      public Int32 DefaultIslandsCapacity = DEFAULT_ISLANDS_CAPACITY;
      [DisplayName("Manifolds")]
      public Int32 DefaultManifoldsCapacity = DEFAULT_MANIFOLDS_CAPACITY;
      [DisplayName("Joints")]
      public Int32 DefaultJointsCapacity = DEFAULT_JOINTS_CAPACITY;
    }
    
    internal static class Utils {
      [Conditional("DEBUG")]
      public static void AssertEnumUnderlyingType(Type enumType, Type underlyingType) {
        Assert.Check(enumType.IsEnum, "Expected '{0}' to be an Enum type.", enumType.FullName);
        Assert.Check(enumType.GetEnumUnderlyingType() == underlyingType, 
          "Expected '{0}' underlying enum type to be '{1}', but was '{2}'", 
          enumType.FullName, underlyingType.FullName, enumType.GetEnumUnderlyingType().FullName);
      }

      /// <summary>
      /// Smears the highest set bit of value - 1 into every lower bit, then adds 1. For 5: 4 (100b)
      /// becomes 7 (111b), giving 8. For 8: 7 gives 8. For 1: 0 stays 0, giving 1. An input of 0
      /// returns 0, which is why callers wrap counts in Math.Max(1, ...).
      /// </summary>
      public static int GetNextPowerOfTwo(int value) {
        value--;
        value |= value >> 1;
        value |= value >> 2;
        value |= value >> 4;
        value |= value >> 8;
        value |= value >> 16;
        return ++value;
      }
    }

    /// <summary>
    /// Dense array of active entries plus IndexLookup, which maps each entry's Index to its slot in
    /// Items; this lets Remove delete by Index in constant time. AssertSortedEntriesCount counts
    /// the slots from CountUnsorted up to Count as sorted.
    /// </summary>
    internal unsafe struct ActiveEntryList {
      public ActiveEntry* Items;
      public int*         IndexLookup;
      public int          Capacity;
      public int          Count;
      public int          CountUnsorted;

      [Conditional("DEBUG")]
      public void AssertCountInRange() {
        Assert.Check(Count >= 0);
        Assert.Check(Count <= Capacity);
        Assert.Check(CountUnsorted >= 0);
        Assert.Check(CountUnsorted <= Capacity);
        Assert.Check(CountUnsorted <= Count);
      }

      /// <summary>
      /// Frees both arrays and zeroes the counts, so a later ResetAndEnsureCapacity allocates anew
      /// because the pointers are null.
      /// </summary>
      public void Free(Native.Allocator allocator) {
        if (Items != (void*)0) {
          allocator.Free(Items);
          Items = (ActiveEntry*)0;
        }
        if (IndexLookup != (void*)0) {
          allocator.Free(IndexLookup);
          IndexLookup = (int*)0;
        }
        Count         = default;
        CountUnsorted = default;
        Capacity      = default;
      }

      /// <summary>
      /// entryIndex is an entry's Index, not its slot. The last item moves into the freed slot and
      /// its lookup is redirected; the removed Index keeps a stale lookup value.
      /// </summary>
      public void Remove(int entryIndex) {
        Assert.Check(Count > 0);
        Assert.Check(Count <= Capacity);
        Assert.Check(entryIndex >= 0);
        Assert.Check(entryIndex < Capacity);
        Count--;

        int lookupIndex = IndexLookup[entryIndex];
        if (lookupIndex < Count) {
          ActiveEntry entry = Items[Count];

          Items[lookupIndex] = entry;

          IndexLookup[entry.Index] = lookupIndex;
        }

        // A removal at or past CountUnsorted drops an unordered item into that region, so
        // CountUnsorted grows to cover it. With Count 5 and CountUnsorted 2, removing slot 3 gives
        // Count 4 and CountUnsorted min(4, 4) = 4. Removing slot 0 instead keeps min(2, 4) = 2.
        CountUnsorted = lookupIndex >= CountUnsorted ? Math.Min(lookupIndex + 1, Count) : Math.Min(CountUnsorted, Count);
      }

      public void Add(ActiveEntry entry, bool sorted = false) {
        Assert.Check(Count < Capacity);
        // IndexLookup has Capacity slots, so entry.Index must be below Capacity, not merely below
        // Count.
        Assert.Check(entry.Index < Capacity);

        Items[Count]             = entry;
        IndexLookup[entry.Index] = Count;
        Count++;

        if (sorted == false) {
          // An unsorted add marks every slot up to the new Count as unsorted; a sorted add leaves
          // CountUnsorted where it was.
          CountUnsorted = Count;
        }
      }

      public void CopyFrom(Native.Allocator allocator, ActiveEntryList* from) {
        // An empty source touches no buffers, so this list may keep null arrays while taking
        // counts of 0.
        if (from->Count > 0) {
          ResetAndEnsureCapacity(allocator, from->Capacity);

          Native.Utils.Copy(Items, from->Items, sizeof(ActiveEntry) * from->Count);
          // The full lookup table is copied, because its entries are keyed by Index across the
          // whole capacity.
          Native.Utils.Copy(IndexLookup, from->IndexLookup, sizeof(int) * from->Capacity);
        }

        // Counts are assigned after ResetAndEnsureCapacity, which had zeroed them.
        Count         = from->Count;
        CountUnsorted = from->CountUnsorted;
      }

      public void ResetAndEnsureCapacity(Native.Allocator allocator, int capacity) {
        // Also reallocates when either array is missing. A reallocation discards the old contents
        // instead of copying them.
        if (Capacity < capacity || Items == (void*)0 || IndexLookup == (void*)0) {
          if (Items != (void*)0) {
            allocator.Free(Items);
            Items = default;
          }

          if (IndexLookup != (void*)0) {
            allocator.Free(IndexLookup);
            IndexLookup = default;
          }

          // Same power-of-two rounding as Utils.GetNextPowerOfTwo; a request of 0 yields 0, so
          // callers pass at least 1.
          Capacity = capacity - 1;
          Capacity |= Capacity >> 1;
          Capacity |= Capacity >> 2;
          Capacity |= Capacity >> 4;
          Capacity |= Capacity >> 8;
          Capacity |= Capacity >> 16;
          Capacity += 1;

          Assert.Check(Capacity >= capacity);

          IndexLookup = (int*)allocator.AllocAndClear(sizeof(int) * Capacity);
          Items       = (ActiveEntry*)allocator.AllocAndClear(sizeof(ActiveEntry) * Capacity);
        }

        ResetCount();
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void ResetCount() {
        Count         = 0;
        CountUnsorted = 0;
      }
    }

    /// <summary>
    /// Lists of active entries, each tagged with a stabbing number in StabbingNumbers. Stab's
    /// binary search needs those numbers in ascending order as they are appended through
    /// GetNextEntryList.
    /// </summary>
    internal unsafe struct StabbingList {
      public ActiveEntryList* Lists;
      public int*             StabbingNumbers;
      public int              Capacity;
      public int              Count;
      public int              EntriesCount;
      public int              EntriesPerList;

      [Conditional("DEBUG")]
      public unsafe void AssertCountInRange() {
        Assert.Check(Count >= 0);
        Assert.Check(Count <= Capacity);
        for (int i = 0; i < Count; i++) {
          Lists[i].AssertCountInRange();
        }
      }

      [Conditional("DEBUG")]
      public unsafe void AssertSortedEntriesCount(int targetCount) {
        int sortedCount = 0;
        for (int i = 0; i < Count; i++) {
          ActiveEntryList* list = Lists + i;
          sortedCount += list->Count - list->CountUnsorted;
        }
        Assert.Check(sortedCount == targetCount);
      }

      /// <summary>
      /// Makes room for listsCount lists of entriesPerList entries each; lists keep their buffers and
      /// only their counts are reset.
      /// </summary>
      public unsafe void ResetAndEnsureCapacity(Native.Allocator allocator, int listsCount, int entriesPerList) {
        // On reallocation every old list up to the old Capacity is freed, since the loop below
        // initializes all of them, not just the used ones.
        if (Capacity < listsCount || Lists == null) {
          if (Lists != null) {
            for (int i = 0; i < Capacity; i++) {
              Lists[i].Free(allocator);
            }
            allocator.Free(Lists);
            allocator.Free(StabbingNumbers);
          }
          // Math.Max(1, ...) keeps Capacity from becoming 0, which GetNextPowerOfTwo(0) would
          // return.
          Capacity        = Utils.GetNextPowerOfTwo(Math.Max(1, listsCount));
          Lists           = (ActiveEntryList*)allocator.AllocAndClear(sizeof(ActiveEntryList) * Capacity);
          StabbingNumbers = (int*)allocator.AllocAndClear(sizeof(int) * Capacity);
        }
        for (int i = 0; i < Capacity; i++) {
          // Every list in the capacity, used or not, gets room for at least one entry.
          Lists[i].ResetAndEnsureCapacity(allocator, Math.Max(1, entriesPerList));
        }
        Count          = 0;
        EntriesCount   = 0;
        EntriesPerList = entriesPerList;
      }

      public unsafe ActiveEntryList* GetNextEntryList(int stabbingNumber) {
        Assert.Check(Count < Capacity);
        StabbingNumbers[Count] = stabbingNumber;
        // Hands out the next list in order, so callers must append in ascending stabbing number
        // order.
        return Lists + Count++;
      }

      /// <summary>
      /// Returns the last list whose stabbing number is at or below the point. With numbers [0, 10,
      /// 20]: point 15 gives 1, 25 gives 2, 10 gives 1 and 5 gives 0. The asserts require the first
      /// number to be at or below every queried point.
      /// </summary>
      public unsafe int Stab(int stabbingPoint) {
        Assert.Check(stabbingPoint >= 0);
        Assert.Check(Count > 0);

        // Stab using binary search on stabbing numbers
        int idxMin = 0;
        int idxMax = Count - 1;
        while (idxMin < idxMax) {
          int idxMiddle = (idxMin + idxMax) / 2;
          if (stabbingPoint < StabbingNumbers[idxMiddle]) {
            idxMax = idxMiddle - 1;
          } else {
            idxMin = idxMiddle + 1;
          }
        }
        // The loop can stop one list past the answer; for [0, 10, 20] and point 15 it ends at 2,
        // and 15 < 20 steps back to 1.
        int stabbingListIndex = stabbingPoint < StabbingNumbers[idxMin] ? idxMin - 1 : idxMin;

        Assert.Check(stabbingListIndex >= 0);
        Assert.Check(stabbingListIndex < Count);
        Assert.Check(StabbingNumbers[stabbingListIndex] <= stabbingPoint);
        if (stabbingListIndex < Count - 1) {
          Assert.Check(StabbingNumbers[stabbingListIndex + 1] > stabbingPoint);
        }
        return stabbingListIndex;
      }
    }

    /// <summary>
    /// Packs flags, a static collider index and either a map GUID or an entity into 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct CollisionCallbackInfo {
      [Flags]
      public enum Flags {
        IsActive        = 1 << 0,
        IsStatic        = 1 << 1,
        IsTrigger       = 1 << 2,
        IsStaticTrigger = IsStatic | IsTrigger,
      }

      [FieldOffset(0)] private Flags _flags;
      [FieldOffset(4)] public int    StaticColliderIndex;
      /// <summary>
      /// MapGuid and Entity share the bytes at offset 8, so writing one overwrites the other.
      /// </summary>
      [FieldOffset(8)][Quantum.Core.FieldOverlap(8)] public AssetGuid MapGuid;
      [FieldOffset(8)][Quantum.Core.FieldOverlap(8)] public EntityRef Entity;

      public bool IsActive {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => (_flags & Flags.IsActive) == Flags.IsActive;
        [MethodImpl(MethodImplOptions.AggressiveInlining)] set => _flags = value ? (_flags | Flags.IsActive) : (_flags & ~Flags.IsActive);
      }
      
      public bool IsStatic {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => (_flags & Flags.IsStatic) == Flags.IsStatic;
        [MethodImpl(MethodImplOptions.AggressiveInlining)] set => _flags = value ? (_flags | Flags.IsStatic) : (_flags & ~Flags.IsStatic);
      }

      public bool IsStaticTrigger {
        // The getter needs both the static and trigger bits. The setter with false clears both, so
        // IsStatic also becomes false; flags 6 (IsStatic | IsTrigger) become 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining)] get => (_flags & Flags.IsStaticTrigger) == Flags.IsStaticTrigger;
        [MethodImpl(MethodImplOptions.AggressiveInlining)] set => _flags = value ? (_flags | Flags.IsStaticTrigger) : (_flags & ~Flags.IsStaticTrigger);
      }
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct ActiveEntry {
      /// <summary>
      /// Index is the key into ActiveEntryList.IndexLookup, so it must stay below that list's
      /// Capacity.
      /// </summary>
      [FieldOffset(0)]public int Index;
      [FieldOffset(4)]public int Min;
      [FieldOffset(8)]public int Max;
    }

    internal enum PhysicsBodyStatus : byte {
      None    = 0,
      Active  = 1,
      Asleep  = 2,
    }
    
    public enum StaticColliderMutableMode {
      Immutable       = 0,
      ToggleableStartOn  = 1,
      ToggleableStartOff = 2,
    }
    
    internal enum QueryType {
      ShapeOverlap,
      ShapeCast,
      Linecast,
    }
    
    public enum SortAxis : byte { 
      X = 0,
      Y = 1,
    }
    
    public enum BucketAxis : byte {
      X = 0, 
      Y = 1,
    }
    
    [Serializable]
    public enum ConstraintsSolverType : byte {
      /// <summary>
      /// No member has value 0, so a zeroed value matches neither solver; Config initializes the
      /// hybrid solver explicitly.
      /// </summary>
      HybridJacobiGaussSeidel = 1,
      LegacyGaussSeidel = 2,
    }
  }
}
