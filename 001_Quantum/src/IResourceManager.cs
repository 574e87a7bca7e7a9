/*
 * Disposable manager that creates and disposes asset databases, fetches assets by guid, optionally
 * off the main thread, and receives main-thread update and simulation-ended calls.
 */
namespace Quantum {
  using System;
  using System.Collections.Generic;
  using Allocator;
  using Core;
  using Physics2D;
  using Profiling;

  public interface IResourceManager : IDisposable {
    AssetDB CreateAssetDatabase();
    void DiposeAssetDatabase(AssetDB db);
    Boolean DisposeAsset(AssetGuid guid);
    AssetObject GetAsset(AssetGuid guid, Boolean mainThread = true);
    IEnumerable<AssetObject> LoadAllAssets(Boolean mainThread);
    void MainThreadSimulationEnded();
    void MainThreadUpdate(Profiler profiler);
  }
}
