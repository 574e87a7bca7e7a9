/*
 * Holds assets created at runtime, whose guids carry the sign bit as a dynamic flag, and passes
 * non-dynamic guids on to an optional static resource manager. Both lookup maps sit in one Head
 * object. Every change builds a new Head and publishes it with a compare-exchange loop, so a
 * reader always sees a pair of maps that match. _lastGuid is the highest dynamic counter handed
 * out, and it is saved with the assets by Serialize and read back by Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Photon.Deterministic;
using Quantum.Profiling;

namespace Quantum {
  public sealed class DynamicAssetDB : IResourceManager {
    private       Head  _head;
    private       Int64 _lastGuid;
    private const int   FormatVersion = 1;

    internal IResourceManager StaticResourceManager { get; set; }

    public DynamicAssetDB() {
      _head = new Head();
      _lastGuid     = 0;
    }

    public bool IsEmpty => _head.ByGuid.Count == 0;

    /// <summary>
    /// Addition binds tighter than the OR, so a _lastGuid of 4 gives counter 5 with the sign bit
    /// set. Reading this does not advance _lastGuid.
    /// </summary>
    public AssetGuid NextGuid => new AssetGuid(_lastGuid + 1L | long.MinValue);

    public void AddAssetWithValidDynamicGuid(AssetObject asset) {
      if (asset == null) throw new ArgumentNullException(nameof(asset));
      // The guid must be dynamic, or StripDynamicFlag throws, and its counter must not exceed
      // _lastGuid. The loop rebuilds the Head from the latest snapshot whenever another writer
      // swapped it in first.
      if (_lastGuid < StripDynamicFlag(asset.Guid)) throw new ArgumentException("Guid out of range", nameof(asset));

      Head oldHead, newHead;
      do {
        oldHead = _head;
        newHead = new Head(
          oldHead.ByGuid.Add(asset.Guid, asset),
          asset.HasPath ? oldHead.ByPath.Add(asset.Path, asset) : oldHead.ByPath);
      } while (Interlocked.CompareExchange(ref _head, newHead, oldHead) != oldHead);
    }

    /// <summary>
    /// Shares the other database's Head. This class never changes a Head in place, so later edits
    /// to either database do not show in the other.
    /// </summary>
    public void CopyFrom(DynamicAssetDB other) {
      _lastGuid     = other._lastGuid;
      _head = other._head;
    }

    /// <summary>
    /// Layout: a 4-byte format version, an 8-byte _lastGuid, then the serialized assets. A version
    /// newer than FormatVersion is rejected. _lastGuid is restored before the assets are added, so
    /// their guids pass the range check.
    /// </summary>
    public IEnumerable<AssetObject> Deserialize(byte[] bytes, IAssetSerializer assetSerializer) {
      int index = 0;
      var formatVersion = BitConverter.ToInt32(bytes, index);
      index += 4;
      if (formatVersion > FormatVersion) {
        throw new InvalidOperationException($"Format verison not supported: {formatVersion}");
      }

      _lastGuid = BitConverter.ToInt64(bytes, index);
      index += 8;

      _head = new Head();
      var assets = assetSerializer.DeserializeAssets(bytes, index, bytes.Length - index);
      foreach (var asset in assets) {
        AddAssetWithValidDynamicGuid(asset);
      }
      return assets;
    }

    public byte[] Serialize(IAssetSerializer serializer) {
      byte[] header, assets;
      Serialize(serializer, out header, out assets);

      byte[] serialized = new byte[header.Length + assets.Length];
      Array.Copy(header, 0, serialized, 0, header.Length);
      Array.Copy(assets, 0, serialized, header.Length, assets.Length);
      return serialized;
    }

    public void Serialize(IAssetSerializer serializer, out byte[] header, out byte[] assets) {
      // The header holds 4 bytes for the Int32 version and 8 bytes for the Int64 _lastGuid, and
      // the assert checks that both writes fill it exactly.
      header = new byte[4 + 8];
      int index = 0;
      index += ByteUtils.WriteBytes(FormatVersion, header, index);
      index += ByteUtils.WriteBytes(_lastGuid, header, index);
      Assert.Check(index == header.Length);

      assets = serializer.SerializeAssets(Assets);
    }

    /// <summary>
    /// A dynamic guid is removed from both maps in one swapped Head, and false means it was not
    /// present. Other guids are passed on to the static manager, or give false when there is none.
    /// </summary>
    public bool DisposeAsset(AssetGuid guid) {
      Assert.Check(guid.IsValid, "Invalid asset guid");
      if (guid.IsDynamic) {
        Head oldHead, newHead;
        do {
          oldHead = _head;
          var newMap = oldHead.ByGuid.TryRemove(guid, out var asset);
          if (newMap == null) return false;
          Assert.Check(asset != null);

          var newPathMap = oldHead.ByPath;
          if (asset.HasPath) {
            newPathMap = newPathMap.TryRemove(asset.Path, out var oldVal);
            Assert.Always(newPathMap != null);
            Assert.Always(asset == oldVal);
          }

          newHead = new Head(newMap, newPathMap);
        } while (Interlocked.CompareExchange(ref _head, newHead, oldHead) != oldHead);

        return true;
      }

      if (StaticResourceManager != null) {
        return StaticResourceManager.DisposeAsset(guid);
      }

      return false;
    }

    public IEnumerable<AssetObject> Assets => _head.ByGuid.Values;

    /// <summary>
    /// Returns null when the guid is absent or the asset is not a T.
    /// </summary>
    public T FindAsset<T>(AssetGuid guid) where T : AssetObject {
      Assert.Check(guid.IsDynamic, "Guid not dynamic");
      if (_head.ByGuid.TryFind(guid, out var asset)) {
        return asset as T;
      }

      return null;
    }

    public AssetObject FindAsset(AssetGuid guid) => FindAsset<AssetObject>(guid);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static long StripDynamicFlag(AssetGuid guid) {
      if (!guid.IsDynamic) throw new ArgumentException("Guid not dynamic", nameof(guid));
      return guid.Value & long.MaxValue;
    }


    AssetDB IResourceManager.CreateAssetDatabase() {
      throw new NotImplementedException();
    }

    void IResourceManager.DiposeAssetDatabase(AssetDB db) {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Dynamic guids are served from this database, others from the static manager, and null is
    /// returned when there is no static manager.
    /// </summary>
    AssetObject IResourceManager.GetAsset(AssetGuid guid, Boolean mainThread) {
      if (guid.IsDynamic) {
        return FindAsset(guid);
      }

      if (StaticResourceManager != null) {
        return StaticResourceManager.GetAsset(guid, mainThread);
      }

      return default(AssetObject);
    }

    IEnumerable<AssetObject> IResourceManager.LoadAllAssets(bool mainThread) {
      throw new NotImplementedException();
    }

    void IResourceManager.MainThreadSimulationEnded() {
      throw new NotImplementedException();
    }

    void IResourceManager.MainThreadUpdate(Profiler profiler) {
      throw new NotImplementedException();
    }

    void IDisposable.Dispose() {
    }

    private class Head {
      public readonly PersistentMap<AssetGuid, AssetObject> ByGuid;
      public readonly PersistentMap<string, AssetObject>    ByPath;
      public Head(PersistentMap<AssetGuid, AssetObject> byGuid, PersistentMap<string, AssetObject> byPath) {
        ByGuid = byGuid;
        ByPath = byPath;
      }
      public Head() : this(new PersistentMap<AssetGuid, AssetObject>(), new PersistentMap<string, AssetObject>()) {
      }
    }
  }
}
