/*
 * Base for resource managers that serve static assets from a registry of AssetResource entries,
 * keyed by guid and by path. Init fills both maps, and subclasses supply loading through
 * LoadResource and release through the protected DisposeAsset overload. Lookups that miss return
 * false, null or a default guid instead of throwing.
 */
using System;
using System.Collections.Generic;
using Quantum.Profiling;
using Quantum.Task;

namespace Quantum {
  public abstract partial class ResourceManagerBase : IResourceManager {
    protected readonly Dictionary<AssetGuid, AssetResource> _byGuid = new Dictionary<AssetGuid, AssetResource>();
    protected readonly Dictionary<String, AssetResource>    _byPath  = new Dictionary<String, AssetResource>();

    public virtual AssetDB CreateAssetDatabase() {
      return new AssetDB(this);
    }

    public virtual void DiposeAssetDatabase(AssetDB db) {
      db.Dispose();
    }

    public abstract void Dispose();

    protected abstract void DisposeAsset(AssetResource resource);

    public abstract AssetObject LoadResource(AssetResource resource, bool mainThread);

    /// <summary>
    /// Returns true once the subclass has been asked to dispose a known guid, and false for an
    /// unknown guid.
    /// </summary>
    public Boolean DisposeAsset(AssetGuid guid) {
      if (_byGuid.TryGetValue(guid, out var resouce)) {
        DisposeAsset(resouce);
        return true;
      }

      return false;
    }

    public Boolean TryGetAssetResource(AssetGuid guid, out AssetResource resource) => 
      _byGuid.TryGetValue(guid, out resource);

    public Boolean TryGetAssetResource(string path, out AssetResource resource) =>
      _byPath.TryGetValue(path, out resource);

    /// <summary>
    /// Dynamic guids throw here; unknown static guids return null.
    /// </summary>
    public AssetObject GetAsset(AssetGuid guid, bool mainThread) {
      if (guid.IsDynamic) {
        throw new ArgumentException($"Asset with dynamic guid {guid} cannot be loaded via {nameof(ResourceManagerBase)}");
      }

      if (TryGetAssetResource(guid, out var resource)) {
        return LoadResource(resource, mainThread);
      }

      return default(AssetObject);
    }

    /// <summary>
    /// Lazy: each resource is loaded only when the enumerator reaches it.
    /// </summary>
    public IEnumerable<AssetObject> LoadAllAssets(bool mainThread) {
      foreach (var resource in _byGuid.Values) {
        yield return LoadResource(resource, mainThread);
      }
    }
    
    public AssetGuid GetAssetGuid(string path) {
      if (TryGetAssetResource(path, out var asset)) {
        return asset.Guid;
      }
      
      return default;
    }

    public virtual void MainThreadSimulationEnded() {
      // nop
    }

    public virtual void MainThreadUpdate(Profiler profiler) {
      // nop
    }

    /// <summary>
    /// Replaces the registry. Each resource must be non-null, with a valid, non-dynamic guid that
    /// is unique, and a path, if it has one, that is unique too. A failure throws, and resources
    /// added before it stay registered.
    /// </summary>
    protected void Init(IEnumerable<AssetResource> resources) {
      _byGuid.Clear();
      _byPath.Clear();

      foreach (var res in resources) {
        if (res == null) {
          throw new ArgumentException("Sequence contained a null resource", nameof(resources));
        }

        if (!res.Guid.IsValid) {
          throw new ArgumentException($"Guid is not valid. Asset: \"{res.Identifier}\"", nameof(resources));
        }

        if (res.Guid.IsDynamic) {
          throw new ArgumentException($"Guid is dynamic. Asset: \"{res.Identifier}\"", nameof(resources));
        }

        if (!TryAdd(_byGuid, res.Guid, res, out var otherRes)) {
          throw new ArgumentException($"Guid already added. Asset: \"{res.Identifier}\". Existing Asset: \"{otherRes.Identifier}\"", nameof(resources));
        }

        if (res.HasPath) {
          if (!TryAdd(_byPath, res.Path, res, out var otherResPath)) {
            // On a path clash the guid entry just added is removed again, so the failing resource
            // leaves neither map changed.
            if (!_byGuid.Remove(res.Guid)) {
              Assert.Fail();
            }

            throw new ArgumentException($"Path already added. Asset: \"{res.Identifier}\". Existing Asset: \"{otherResPath.Identifier}\"", nameof(resources));
          }
        }
      }
    }

    /// <summary>
    /// Adds only when the key is absent; otherwise it returns the existing value so error messages
    /// can name both assets.
    /// </summary>
    static bool TryAdd<TKey, TValue>(Dictionary<TKey, TValue> dict, TKey key, TValue value, out TValue existing) {
      if (dict.TryGetValue(key, out existing)) {
        return false;
      } else {
        dict.Add(key, value);
        return true;
      }
    }
  }
}
