/*
 * Loads and disposes asset resources, synchronously or asynchronously, with events for completed
 * and failed loads that carry the loader, the resource, and the asset or error.
 */
namespace Quantum {
  using System;
  using Allocator;
  using Core;
  using Physics2D;

  public delegate void ResourceLoaded(IResourceLoader loader, AssetResource resource, AssetObject asset);
  public delegate void ResourceLoadFailed(IResourceLoader loader, AssetResource resource, Exception error);

  public interface IResourceLoader {
    event ResourceLoaded LoadCompleted;
    event ResourceLoadFailed LoadFailed;

    void LoadResourceAsync(AssetResource resource);
    void LoadResource(AssetResource resource);
    void DisposeResource(AssetResource resource);
  }
}
