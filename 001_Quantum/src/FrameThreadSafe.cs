namespace Quantum {
  using System.Runtime.CompilerServices;
  using Photon.Deterministic;

  /// <summary>
  /// Thread safe solver frame.
  /// Allows to safely execute solver apis in runtime jobs.
  /// </summary>
  public struct FrameThreadSafe {
    /// <summary>
    /// Wraps a frame together with a worker thread index. Members forward to the frame, but physics
    /// and asset lookup are routed by the thread index.
    /// </summary>
    Core.FrameBase _frame;
    int   _thread;

    /// <summary>
    /// Access to the solver API functionality of the physics engine.
    /// </summary>
    public Physics3D.PhysicsEngine3D.Api.ThreadSafeApi Physics3D {
      // Each thread index selects its own physics API instance, so the index must be within the
      // engine's thread count.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _frame.Physics3D.ThreadSafe[_thread];
    }

    /// <summary>
    /// The index of the thread this frame is used on.
    /// </summary>
    public int Thread {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _thread;
    }

    /// <summary>
    /// Access is main thread.
    /// </summary>
    public bool IsMainThread {
      // Non-short-circuit &. A default instance (null frame) is never the main thread.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (_frame != null) & (_thread == 0);
    }

    /// <summary>
    /// Wrapper the <see cref="Frame.Context"/> for convenience.
    /// </summary>
    public Core.FrameContext Context {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _frame.Context;
    }

    /// <summary>
    /// Wrapper the <see cref="Frame.Map"/> for convenience.
    /// </summary>
    public Map Map {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _frame.Map;
    }

    /// <summary>
    /// Wrapper the <see cref="Frame.DeltaTime"/> for convenience.
    /// </summary>
    public FP DeltaTime {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => _frame.DeltaTime;
    }

    internal FrameThreadSafe(Core.FrameBase frame, int thread) {
      _frame = frame;
      _thread = thread;
    }

    /// <summary>
    /// Access to the arbitrary pointer referenced by the <see cref="Ptr"/>.
    /// </summary>
    /// <param name="ptr">The pointer.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe void* Void(Ptr ptr) {
      return _frame.TrackedHeap.Void(ptr);
    }

    /// <summary>
    /// Cast operator to FrameBase.
    /// </summary>
    /// <param name="f"></param>
    public static implicit operator Core.FrameBase(FrameThreadSafe f) {
      return f._frame;
    }

    /// <summary>
    /// Cast operator to FrameThreadSafe.
    /// </summary>
    /// <param name="f"></param>
    public static explicit operator FrameThreadSafe(Core.FrameBase f) {
      // An explicit cast always assumes thread 0, the main thread.
      return new FrameThreadSafe(f, 0);
    }

    /// <summary>
    /// Returns if the specified entity has a component of type T.
    /// </summary>
    /// <typeparam name="T">The target component type.</typeparam>
    /// <param name="entityRef">The target entity.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Has<T>(EntityRef entityRef) where T : unmanaged, IComponent {
      return _frame.Has<T>(entityRef);
    }

    /// <summary>
    /// Returns if the specified entity is alive.
    /// </summary>
    /// <param name="entityRef">The target entity.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Exists(EntityRef entityRef) {
      return _frame.Exists(entityRef);
    }

    /// <summary>
    /// Returns <see langword="true"/> if the entity was culled, <see langword="false"/> if not.
    /// </summary>
    /// <param name="entityRef">The target entity.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsCulled(EntityRef entityRef) {
      return _frame.IsCulled(entityRef);
    }

    /// <summary>
    /// Finds an asset by guid. If the asset was already loaded is returns the previously loaded instance.
    /// Method is inlined.
    /// </summary>
    /// <typeparam name="T">Asset type.</typeparam>
    /// <returns>The loaded asset or throws a cast exception.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T FindAsset<T>(AssetGuid assetRef) where T : AssetObject {
      // Passes whether this is the main thread so the lookup can behave differently off the main
      // thread.
      return _frame.FindAssetInternal<T>(assetRef, IsMainThread);
    }

    /// <summary>
    /// Returns a pointer to an entity's component.
    /// Faster alternative to <see cref="GetPointer{T}(EntityRef)"/>, for cases where error handling is not required, due to only returning <see langword="true"/> on success.
    /// <para> Note: Adding/removing components can invalidate the pointer. </para>
    /// </summary>
    /// <param name="entityRef">The target entity.</param>
    /// <param name="value">The pointer to the target component.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe bool TryGetPointer<T>(EntityRef entityRef, out T* value) where T : unmanaged, IComponent {
      return _frame.TryGetPointer(entityRef, out value);
    }

    /// <summary>
    /// Returns a pointer to an entity's component.
    /// <para> Note: Adding/removing components can invalidate the pointer. </para>
    /// </summary>
    /// <param name="entityRef">The target entity.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public unsafe T* GetPointer<T>(EntityRef entityRef) where T : unmanaged, IComponent {
      return _frame.GetPointer<T>(entityRef);
    }

    /// <summary>
    /// Returns a <see cref="ComponentBlockIterator{T}"/> for component type T.
    /// </summary>
    /// <typeparam name="T">The target component type.</typeparam>
    public ComponentBlockIterator<T> GetComponentBlockIterator<T>() where T : unmanaged, IComponent {
      return _frame.GetComponentBlockIterator<T>();
    }
  }
}
