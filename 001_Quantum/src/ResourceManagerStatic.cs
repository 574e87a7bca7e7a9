using System.Collections.Generic;
using System.Linq;
using Quantum.Task;
using System.Threading;
using System;

namespace Quantum {
  /// <summary>
  /// Resources whose assets are held in memory from construction. Loading only runs Loaded once,
  /// and DisposeAsset does nothing.
  /// </summary>
  public class ResourceManagerStatic : ResourceManagerBase {
    Photon.Deterministic.Native.Allocator _allocator;
    public ResourceManagerStatic(IEnumerable<AssetObject> assets, Photon.Deterministic.Native.Allocator allocator) {
      _allocator = allocator;
      Init(assets.Select(x => new AssetResource { Asset = x, Guid = x.Guid, Path = x.Path }));
    }

    /// <summary>
    /// Only assets that reached LOADED get Disposed; the allocator is disposed afterwards.
    /// </summary>
    public override void Dispose() {
      foreach (var res in _byGuid.Values) {
        if (res.IsLoaded) {
          res.Asset.Disposed(this, _allocator);
          res.State.Exchange(AssetResource.STATE_NOT_LOADED);
        }
      }
      _allocator?.Dispose();
    }

    protected override void DisposeAsset(AssetResource resource) {
      // nop
    }

    public override AssetObject LoadResource(AssetResource resource, bool mainThread) {
      // The state is set to LOADED only after Loaded has run, so another thread never gets the asset
      // while Loaded is still executing. Threads that lose the transition yield and check again.
      while (resource.State.Value != AssetResource.STATE_IS_LOADED) {
        if (resource.TryTransition(AssetResource.STATE_IS_LOADING)) {
          resource.Asset.Loaded(this, _allocator);
          resource.State.Exchange(AssetResource.STATE_IS_LOADED);
        } else {
          Thread.Yield();
        }
      }
      return resource.Asset;
    }
  }
}
