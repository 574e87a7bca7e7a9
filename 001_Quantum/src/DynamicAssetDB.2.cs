using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Quantum {
  public sealed partial class DynamicAssetDB {
    /// <summary>
    /// Creates and sets a static asset resource manager.
    /// Used as a fallback in cases where built-in RM is not enough.
    /// </summary>
    internal IResourceManager StaticResourceManager {
      // Created lazily on first read, so a value set earlier through the setter is kept and is not
      // replaced.
      get => StaticRM ??= new AssetResourceManagerStatic();
      set => StaticRM = value;
    }

    /// <summary>
    /// Returns true if DynamicAssetDB is empty (no dynamic assets created).
    /// </summary>
    public bool IsEmpty => _nextDynamicGuid == 0;

    /// <summary>
    /// Contains the next unused dynamic Guid in this instance.
    /// </summary>
    public AssetGuid NextGuid => new AssetGuid(_nextDynamicGuid, true);

    /// <summary>
    /// Add dynamic asset to the database. Returns a dynamic asset guid.
    /// </summary>
    public AssetGuid AddAsset(AssetObject asset) {
      // An asset that already holds a dynamic guid keeps it and does not consume a new one, so
      // _nextDynamicGuid only advances for assets without one.
      if (asset && asset.HasDynamicGuid) {
        AddAssetWithValidDynamicGuid(asset);
        return asset.Guid;
      } else {
        // The guid is assigned before registration because AddDynamicAsset is keyed by asset.Guid.
        // The counter is incremented only afterwards, so if registration throws, the same guid is
        // reused on the next call.
        asset.Guid = new AssetGuid(_nextDynamicGuid, true);
        Log.Info("New dynamic asset created with guid {0} path {1}", asset.Guid, asset.Path);
        AssetResourceManagerDynamic.AddDynamicAsset(this, asset, asset.Guid);
        _nextDynamicGuid++;
        return asset.Guid;
      }
    }

    /// <summary>
    /// Adds asset with a valid dynamic guid. User is responsible for ensuring that the dynamic guid is valid in 
    /// respect to this dynamic asset db. Use this method only when the dynamic assets across multiple clients 
    /// are synchronized and should have serialized guids.
    /// </summary>
    public void AddAssetWithValidDynamicGuid(AssetObject asset) {
      Assert.Check(asset.HasDynamicGuid, "Dynamic asset must have a dynamic guid");
      AssetResourceManagerDynamic.AddDynamicAsset(this, asset, asset.Guid);
    }

    /// <summary>
    /// Copies assets from other instance of dynamic asset database. 
    /// Will not overwrite other assets if a guid matches.
    /// Used to copy assets from the editor to the simulation.
    /// </summary>
    public void CopyFrom(DynamicAssetDB other) {
      ExceptionHelper.Check(other != null, "Other dynamic DB is null");
      ExceptionHelper.Check(this != other, "You cannot copy from itself.");

      // Assets keep their source guids, so both databases resolve the same guid to the same asset
      // instance.
      foreach (var asset in other.DynamicAssetRM.assetIdDictionary.Values) {
        AssetResourceManagerDynamic.AddDynamicAsset(this, asset, asset.Guid);
      }

      // The larger counter is kept so later AddAsset calls cannot hand out a guid already taken by
      // a copied asset. For example, 3 here and 7 in other gives 7.
      _nextDynamicGuid = Math.Max(_nextDynamicGuid, other._nextDynamicGuid);
    }

    /// <summary>
    /// Deserializes the asset byte array.
    /// </summary>
    public IEnumerable<AssetObject> Deserialize(byte[] bytes, IAssetSerializer assetSerializer) {
      // An empty array fails the check, and a null array throws when its Length is read.
      Assert.Check(bytes.Length > 0);
      Assert.Check(assetSerializer != null);
      return AssetResourceManagerDynamic.DeserializeAssets(this, assetSerializer, bytes);
    }

    /// <summary>
    /// Serializes all assets into a signle byte array using the given serializer.
    /// </summary>
    /// <see cref="AssetDB.StripDynamicFlag(AssetGuid)"/>
    public byte[] Serialize(IAssetSerializer serializer) {
      Assert.Check(serializer != null);
      return AssetResourceManagerDynamic.SerializeAssets(this, serializer);
    }

    /// <summary>
    /// Serializes all assets into a pair of byte arrays: header and assets.
    /// The header then can be added on the server as part of the map asset file, 
    /// while the assets can be send to the clients and loaded with <see cref="Deserialize"/>.
    /// </summary>
    /// <see cref="AssetDB.StripDynamicFlag(AssetGuid)"/>
    public void Serialize(IAssetSerializer serializer, out byte[] header, out byte[] assets) {
      Assert.Check(serializer != null);
      AssetResourceManagerDynamic.SerializeAssets(this, serializer, out header, out assets);
    }

    /// <summary>
    /// Not supported by the DynamicAssetDB. Always returns false.
    /// </summary>
    public bool DisposeAsset(AssetGuid guid) {
      // Always returns false, so callers can treat any dynamic guid as never disposed.
      return false;
    }

    /// <summary>
    /// Not supported by the DynamicAssetDB. Always returns false.
    /// </summary>
    public bool DisposeAsset(string path) {
      return false;
    }
    
    /// <summary>
    /// Returns an enumeration of all assets in the DynamicAssetDB.
    /// </summary>
    public IEnumerable<AssetObject> Assets => AssetResourceManagerDynamic.GetAssets(this);

    /// <summary>
    /// Finds all assets in the DynamicAssetDB.
    /// </summary>
    [Obsolete("Use Assets instead. It returns assets sorted by Guid.")]
    public IEnumerable<AssetObject> FindAllAssets() {
      return AssetResourceManagerDynamic.GetAssets(this);
    }
    
    /// <summary>
    /// Looks up an asset by Guid and returns it.
    /// </summary>
    public T FindAsset<T>(AssetGuid guid) where T : AssetObject {
      return AssetResourceManagerDynamic.FindDynamicAsset(this, guid) as T;
    }

    /// <summary>
    /// Looks up an asset by Guid and returns it.
    /// </summary>
    public AssetObject FindAsset(AssetGuid guid) {
      return AssetResourceManagerDynamic.FindDynamicAsset(this, guid);
    }

    /// <summary>
    /// Always returns null, because the DynamicAssetDB doesn't support path lookup.
    /// </summary>
    public T FindAsset<T>(string path) where T : AssetObject {
      return null;
    }

    /// <summary>
    /// Always returns null, because the DynamicAssetDB doesn't support path lookup.
    /// </summary>
    public AssetObject FindAsset(string path) => null;

    /// <summary>
    /// Replaces an asset in the DynamicAssetDB with the specified Guid with the provided asset instance. 
    /// Unloads the previous asset.
    /// </summary>
    public void ReplaceAsset(AssetGuid guid, AssetObject asset) {
      // Every precondition is checked before ReplaceDynamicAsset runs, so a failed check leaves
      // the stored asset unchanged.
      ExceptionHelper.Check(guid.IsValid);
      ExceptionHelper.Check(asset && asset.IsValid);
      ExceptionHelper.Check(asset.IsCompiled, "Cannot replace an asset that is not compiled");
      // The guid is stored on the asset as well as used as the lookup key, and the two must agree.
      ExceptionHelper.Check(guid == asset.Guid, "Replacing asset tagged with a different guid");
      //!Hint: You've passed a null asset? Use something like "AssetObject.CreateUnsafeFromPrototype<t>(guid)" to create a new one.
      AssetResourceManagerDynamic.ReplaceDynamicAsset(this, asset, guid);
    }

    /// <summary>
    /// Returns the guid value without the dynamic flag.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static long StripDynamicFlag(AssetGuid guid) {
      // Building a guid with value 0 and only the dynamic flag set isolates the flag bits. Masking
      // them off leaves just the numeric part.
      var dynamicFlag = new AssetGuid(0, true).Value;
      return guid.Value & ~dynamicFlag;
    }
  }
}
