namespace Quantum {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Threading;
  using Photon.Deterministic;
  using Quantum.Profiling;

  /// <summary>
  /// Loads <see cref="AssetObject"/> from a <see cref="IResourceLoader"/>.
  /// </summary>
  public class ResourceManagerDynamic : ResourceManagerBase {
    /// <summary>
    /// Captured at construction, so the instance should be created on the thread that later calls
    /// the MainThread* methods.
    /// </summary>
    Thread _creatorThread;
    IResourceLoader        _loader;
    Native.Allocator       _allocator;
    SynchonizedSet<AssetDB> _assetDBs = new SynchonizedSet<AssetDB>();
    /// <summary>
    /// Main-thread scratch stack that Pop drains the shared request list into. It is reused every
    /// update to avoid allocating.
    /// </summary>
    Stack<ResourceLoadingRequest> _resourcesToLoadList = new Stack<ResourceLoadingRequest>();
    /// <summary>
    /// Lock-free list that any thread can push load requests onto. Only MainThreadUpdate takes them
    /// off.
    /// </summary>
    ResourceLoadingQueue _resourcesToLoad = new ResourceLoadingQueue();
    SynchronizedQueue<AssetResource> _resourcesToDispose = new SynchronizedQueue<AssetResource>();

    /// <inheritdoc/>
    public ResourceManagerDynamic() {
      _creatorThread = Thread.CurrentThread;
    }

    /// <inheritdoc/>
    public void Init(IEnumerable<AssetResource> resources, IResourceLoader loader, Native.Allocator allocator) {
      // Requests left from a previous Init are dropped, so nothing queued before re-initialisation
      // is loaded or disposed.
      _resourcesToLoadList.Clear();
      _resourcesToLoad.Head = null;
      _resourcesToDispose = new SynchronizedQueue<AssetResource>();
      
      if (_loader != null) {
        _loader.LoadCompleted -= AssetLoaded;
        _loader.LoadFailed    -= AssetLoadFailed;
      }
      
      _allocator = allocator;
      _loader = loader;

      // register callbacks
      _loader.LoadCompleted += AssetLoaded;
      _loader.LoadFailed    += AssetLoadFailed;
      
      // base init
      Init(resources);
      
      // _byGuid is filled by the base Init, so this log must come after it.
      Log.Info($"ResourceManager initialized with {_byGuid.Count} resources");
    }
    
    /// <inheritdoc/>
    public override AssetDB CreateAssetDatabase() {
      var db = new AssetDB(this);
      // The AssetDB constructor is expected to bind itself to this manager.
      Assert.Check(db.ResourceManager == this);
      _assetDBs.Add(db);
      return db;
    }

    /// <inheritdoc/>
    public override void DiposeAssetDatabase(AssetDB db) {
      db.Dispose();
      // Disposing the database is expected to clear its back-reference before it leaves the set.
      Assert.Check(db.ResourceManager == null);
      // Once removed, DisposeAssetNoChecks no longer notifies this database.
      _assetDBs.Remove(db);
    }

    /// <inheritdoc/>
    public override void Dispose() {
      // Unsubscribing first keeps loader callbacks from touching resources while they are torn
      // down.
      _loader.LoadCompleted -= AssetLoaded;
      _loader.LoadFailed    -= AssetLoadFailed;
      
      foreach (var resource in _byGuid.Values) {
        // Anything holding an asset, or in any state past Unloaded (loading or pending disposal),
        // is disposed directly.
        if (resource.Asset != null || resource.State.Value > AssetResourceState.Unloaded) {
          DisposeAssetNoChecks(resource);
        }
      }
      
      // Disposed last, because the Disposed hooks called above receive this allocator.
      _allocator?.Dispose();
    }

    /// <inheritdoc/>
    public override void MainThreadUpdate(Profiler profiler) {
      // The volatile read of the head lets frames with no requests skip profiling and the atomic
      // swap.
      if (Volatile.Read(ref _resourcesToLoad.Head) == null) {
        return;
      }

      profiler?.Start("Asset Loading #ff3300");
      
      // Takes every pending request at once. Requests pushed after this point wait for the next
      // update.
      _resourcesToLoad.Pop(_resourcesToLoadList);
      while (_resourcesToLoadList.Count > 0) {
        var request = _resourcesToLoadList.Pop();
        var resource = request.Resource;
        if (request.Async) {
          // Must a request because the disposal can be pending or has already finished
          if (resource.TryTransition(AssetResourceState.LoadingAsync, false)) {
            _loader.LoadResourceAsync(request.Resource);
          } else {
            // Loading was cancelled
          }
        } else {
          // Can't be a request, the loading must happen
          if (resource.TryTransition(AssetResourceState.Loading, true)) {
            _loader.LoadResource(request.Resource);
          }
        }
      }
      
      profiler?.End();
    }
    
    /// <inheritdoc/>
    public override void MainThreadSimulationEnded() {
      // DisposeAsset may run on any thread, so the actual disposal is deferred to this main-thread
      // drain.
      while (_resourcesToDispose.TryDequeue(out var resource)) {
        // Only a resource still in DisposePending goes down. If its state moved on since it was
        // queued, the assert below lists the accepted states.
        if (resource.TryTransition(AssetResourceState.Unloaded, false)) {
          DisposeAssetNoChecks(resource);
        } else {
          // Must be:
          // - LoadComplete: the asset was normally disposed after loading
          // - Unloaded: the asset was already disposed
          var beforeDispose = resource.State.Value;
          Assert.Check(beforeDispose == AssetResourceState.LoadComplete || beforeDispose == AssetResourceState.Unloaded, 
            "Previous state: {0}", beforeDispose);
        }
      }
    }

    /// <inheritdoc/>
    protected override void DisposeAsset(AssetResource resource) {
      // this can be disposed at any time by any thread, the main thread will bring it down by calling MainThreadSimulationEnded
      if (resource.TryTransition(AssetResourceState.DisposePending, false)) {
        // Queued rather than disposed here, because this can be any thread.
        _resourcesToDispose.Enqueue(resource);
      } else {
        // expected to be the case for most AssetDBs
      }
    }

    /// <inheritdoc/>
    public override AssetObject LoadResource(AssetResource resource, bool mainThread) {
      // On the main thread the load happens synchronously, right away.
      if (mainThread) {
        if (resource.TryTransition(AssetResourceState.Loading, allowReentry: true)) {
          _loader.LoadResource(resource);
        } else {
          // expect to not be the case because already loaded
        }
      } else {
        bool requested = false;
        
        // Only the caller that wins this transition pushes a request. Concurrent callers fall
        // through to waiting.
        if (resource.TryTransition(AssetResourceState.Loading, false)) {
          // first time we request this asset
          requested = true;
          _resourcesToLoad.Push(new ResourceLoadingRequest() { 
            Resource = resource,
            Async    = false
          });
        } else {
          // was already requested
          requested = resource.State.Value <= AssetResourceState.LoadComplete;
        }

        if (requested) {
          HostProfiler.StartDebug("Waiting On Main Thread Asset Load");

          // Spins until AssetLoaded on the main thread publishes LoadComplete. It only ends if
          // MainThreadUpdate keeps being called.
          while (resource.State.Value < AssetResourceState.LoadComplete) {
            // this will be a busy loop waiting for the main thread to load the asset  
            Thread.Yield();
          }
          
          HostProfiler.EndDebug();
        }
      }

      Assert.Check(resource.Asset != null);
      return resource.Asset;
    }
    
    void AssetLoaded(IResourceLoader loader, AssetResource resource, AssetObject asset) {
      Assert.Always(asset != null);
      Assert.Check(resource.State.Value < AssetResourceState.LoadComplete);
      // LoadingDoneHandlingCallbacks is set before the asset is published and LoadComplete only
      // after the Loaded hook. Waiters at the spin loop therefore never get an asset whose hook has
      // not run.
      resource.State.Exchange(AssetResourceState.LoadingDoneHandlingCallbacks);
      // Volatile write, so a thread that later observes the state also sees the asset.
      Volatile.Write(ref resource.Asset, asset);
      
      // An exception from the user hook is logged and the state still reaches LoadComplete, so
      // waiting threads are released.
      try {
        asset.Loaded(this, _allocator);
      } catch (Exception exn) {
        Log.Error("Error invoking Loaded callback for asset {0}: {1}", asset.Identifier, exn);
      }

      resource.State.Exchange(AssetResourceState.LoadComplete);
    }

    /// <summary>
    /// Only logs. The resource state is left unchanged here.
    /// </summary>
    void AssetLoadFailed(IResourceLoader loader, AssetResource resource, Exception error) {
      Log.Error("Failed to load asset {0}: {1}", resource.Guid, error);
    }

    void DisposeAssetNoChecks(AssetResource resource) {
      // The Disposed hook runs while Asset is still set. After that the loader releases the
      // resource and every registered AssetDB drops its entry.
      resource.Asset?.Disposed(this, _allocator);
      resource.Asset = null;
      resource.State.Exchange(AssetResourceState.Unloaded);
      _loader.DisposeResource(resource);

      foreach (AssetDB assetDb in _assetDBs.Values) {
        assetDb.DisposeAsset(resource.Guid, true);
      }
    }

    /// <summary>
    /// Intrusive singly linked node. Next is written by ResourceLoadingQueue.Push.
    /// </summary>
    class ResourceLoadingRequest {
      public bool          Async;
      public AssetResource Resource;
      public ResourceLoadingRequest Next;
    }
    
    class ResourceLoadingQueue {
      public ResourceLoadingRequest Head;
      
      /// <summary>
      /// Retries until Head is unchanged between the read and the compare-exchange, so concurrent
      /// pushes are never lost.
      /// </summary>
      public void Push(ResourceLoadingRequest request) {
        while (true) {
          var head = Head;
          request.Next = head;
          if (Interlocked.CompareExchange(ref Head, request, head) == head) {
            break;
          }
        }
      }
      
      /// <summary>
      /// Pops without ordering into result.
      /// </summary>
      public void Pop(Stack<ResourceLoadingRequest> result) {
        ResourceLoadingRequest next;
        while (true) {
          next = Head;
          if (Interlocked.CompareExchange(ref Head, null, next) == next) {
            break;
          }
        }

        while (next != null) {
          result.Push(next);
          next = next.Next;
        }
      }
    }
  }
}
