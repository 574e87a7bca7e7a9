/*
 * Converts replays, checksum files and asset databases to and from UTF-8 JSON. The actual JSON
 * work is left to a subclass through FromJson and ToJson. On save, built-in asset types are sorted
 * by a visitor into typed lists of a flat file. Entity prototypes and maps become surrogates whose
 * components are flattened into containers, and binary data is Base64-encoded and may be gzipped.
 * Every other asset is stored as its own JSON together with a type name. On load, the same lists
 * are read back in a fixed order, and each surrogate is rebuilt into an asset.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Quantum.Prototypes;
using Photon.Deterministic;

namespace Quantum {
  /// <summary>
  /// Implements JSON handling to serialize and deserialize asset objects using <see cref="IAssetObjectVisitor"/>.
  /// </summary>
  public abstract class JsonAssetSerializerBase : IAssetSerializer {

    /// <summary>
    /// Gets if pretty print is enabled when json is serialized.
    /// </summary>
    public bool IsPrettyPrintEnabled => _prettyPrint;

    /// <summary>
    /// Gets the threshold at which point the serializer compresses <see cref="BinaryData"/> asset objects on serialize.
    /// Disable compression by setting to zero or less.
    /// </summary>
    public int CompressBinaryDataOnSerializationThreshold => _compressBinaryDataOnSerializationThreshold;

    /// <summary>
    /// Gets if the serializer decompresses compressed <see cref="BinaryData"/> asset objects on deserialize.
    /// </summary>
    public bool DecompressBinaryDataOnDeserialization => _decompressBinaryDataOnDeserialization;

    /// <summary>
    /// Gets the encoding setting used for serialization and deserialization.
    /// </summary>
    public System.Text.Encoding Encoding => System.Text.Encoding.UTF8;

    /// <summary>
    /// Deserializes a replay.
    /// </summary>
    public ReplayFile DeserializeReplay(Byte[] data) {
      // The payload is decoded as UTF-8 text before being parsed as JSON.
      var json = Encoding.GetString(data);
      return (ReplayFile)FromJson(json, typeof(ReplayFile));
    }

    /// <summary>
    /// Deserializes a checksum data file.
    /// </summary>
    public ChecksumFile DeserializeChecksum(Byte[] data) {
      var json = Encoding.GetString(data);
      return (ChecksumFile)FromJson(json, typeof(ChecksumFile));
    }

    /// <summary>
    /// Serializes an asset database.
    /// </summary>
    public Byte[] SerializeAssets(IEnumerable<AssetObject> assets) {
      var file = new FlatDatabaseFile();
      var userAssets = new List<UserAssetSurrogate>();
      var visitor = new AssetVisitor { Storage = file, Serializer = this };

      var assemblyOfStaticClasses = typeof(JsonAssetSerializerBase).Assembly;

      foreach(var asset in assets) {

        // Built-in assets dispatch themselves to the matching Visit overload, which adds them to
        // the right list of the flat file.
        var builtInAsset = asset as IBuiltInAssetObject;
        if (builtInAsset != null) {
          builtInAsset.Dispatch(visitor);
          continue;
        }

        var type = asset.GetType();
        // The full name is used for types in this assembly, and the assembly-qualified name for
        // all others, so that Type.GetType can resolve the name again on load.
        var userAsset = new UserAssetSurrogate {
          Type = type.Assembly == assemblyOfStaticClasses ? type.FullName : type.AssemblyQualifiedName,
          Json = ToJson(asset)
        };
        userAssets.Add(userAsset);
      }

      file.UserAssets = userAssets;

      var json = ToJson(file);
      return Encoding.GetBytes(json);
    }

    /// <summary>
    /// Creates a json print for an asset object.
    /// </summary>
    public String PrintAsset(AssetObject asset) {
      Object obj = asset;
      // Entity prototypes and maps are printed as their surrogates, so that their components
      // appear in the flattened form used on save.
      if (asset is EntityPrototype entityPrototype) {
        obj = CreateSurrogate(entityPrototype);
      } else if (asset is Map map) {
        obj = CreateSurrogate(map);
      }
      return ToJson(obj);
    }

    /// <summary>
    /// Deserializes an asset database.
    /// </summary>
    public IEnumerable<AssetObject> DeserializeAssets(Byte[] data) {
      // Forwards to the extension method, which presumably calls the overload with index and
      // count.
      return IAssetSerializerExtensions.DeserializeAssets(this, data);
    }

    /// <summary>
    /// Deserializes an asset database.
    /// </summary>
    public IEnumerable<AssetObject> DeserializeAssets(Byte[] data, Int32 index, Int32 count) {
      // Only the given slice of the byte array is decoded.
      var json = System.Text.Encoding.UTF8.GetString(data, index, count);
      var file = (FlatDatabaseFile)FromJson(json, typeof(FlatDatabaseFile));
      var assets = new List<AssetObject>();

      // Typed lists come first, then entity prototypes, maps and binary data, and user assets
      // last. The returned list follows this order, not the order in which the assets were saved.
      Collect(file.CharacterController2DConfig, assets);
      Collect(file.CharacterController3DConfig, assets);
      Collect(file.EntityView, assets);
      Collect(file.NavMesh, assets);
      Collect(file.NavMeshAgentConfig, assets);
      Collect(file.PhysicsMaterial, assets);
      Collect(file.PolygonCollider, assets);
      Collect(file.TerrainCollider, assets);

      if (file.EntityPrototype != null) {
        foreach (var surrogate in file.EntityPrototype) {
          assets.Add(CreateFromSurrogate(surrogate));
        }
      }

      if (file.Map != null) {
        foreach (var surrogate in file.Map) {
          assets.Add(CreateFromSurrogate(surrogate));
        }
      }

      if (file.BinaryData != null) {
        foreach(var surrogate in file.BinaryData) {
          assets.Add(CreateFromSurrogate(surrogate));
        }
      }

      if(file.UserAssets != null) {
        foreach(var surrogate in file.UserAssets) {
          // The second argument makes an unresolvable type name throw instead of returning null.
          Type type = Type.GetType(surrogate.Type, true);
          AssetObject asset = (AssetObject)FromJson(surrogate.Json, type);
          assets.Add(asset);
        }
      }

      return assets;
    }

    /// <summary>
    /// Json wrapper for a typed asset list.
    /// </summary>
    protected void Collect<AssetType>(List<AssetType> source, List<AssetObject> destination) where AssetType : AssetObject {
      // Lists that the JSON left out may come back null, and these are skipped.
      if (source == null) {
        return;
      }
      for (Int32 i = 0; i < source.Count; i++) {
        destination.Add(source[i]);
      }
    }

    [Serializable]
    public class EntityPrototypeSurrogate {
      public FlatEntityPrototypeContainer Container;
      public AssetObjectIdentifier Identifier;
    }

    [Serializable]
    public class MapSurrogate {
      public Map Map;
      public FlatEntityPrototypeContainer[] MapEntities;
    }

    [Serializable]
    public class UserAssetSurrogate {
      public String Json;
      public String Type;
    }

    [Serializable]
    public class BinaryDataSurrogate {
      public AssetObjectIdentifier Identifier;
      public Boolean IsCompressed;
      public String Base64Data;
    }

    /// <summary>
    /// Implements compile time type specific dispatching for asset objects.
    /// </summary>
    private class AssetVisitor : IAssetObjectVisitor {

      public FlatDatabaseFile Storage;
      public JsonAssetSerializerBase Serializer;

      /// <summary>
      /// Each Visit overload appends to the matching list of Storage. Those lists start non-null,
      /// so Storage must be set before any visit.
      /// </summary>
      void IAssetObjectVisitor.Visit(BinaryData asset) {
        Storage.BinaryData.Add(Serializer.CreateSurrogate(asset));
      }

      void IAssetObjectVisitor.Visit(CharacterController2DConfig asset) {
        Storage.CharacterController2DConfig.Add(asset);
      }

      void IAssetObjectVisitor.Visit(CharacterController3DConfig asset) {
        Storage.CharacterController3DConfig.Add(asset);
      }

      void IAssetObjectVisitor.Visit(EntityPrototype asset) {
        Storage.EntityPrototype.Add(CreateSurrogate(asset));
      }

      void IAssetObjectVisitor.Visit(EntityView asset) {
        Storage.EntityView.Add(asset);
      }

      void IAssetObjectVisitor.Visit(Map asset) {
        Storage.Map.Add(CreateSurrogate(asset));
      }

      void IAssetObjectVisitor.Visit(NavMesh asset) {
        Storage.NavMesh.Add(asset);
      }

      void IAssetObjectVisitor.Visit(NavMeshAgentConfig asset) {
        Storage.NavMeshAgentConfig.Add(asset);
      }

      void IAssetObjectVisitor.Visit(PhysicsMaterial asset) {
        Storage.PhysicsMaterial.Add(asset);
      }

      void IAssetObjectVisitor.Visit(PolygonCollider asset) {
        Storage.PolygonCollider.Add(asset);
      }
      void IAssetObjectVisitor.Visit(TerrainCollider asset) {
        Storage.TerrainCollider.Add(asset);
      }
    }

    [Serializable]
    private sealed class FlatDatabaseFile {
      /// <summary>
      /// All lists are created empty, so that the visitor can add to any of them during
      /// SerializeAssets.
      /// </summary>
      public List<CharacterController2DConfig> CharacterController2DConfig = new List<CharacterController2DConfig>();
      public List<CharacterController3DConfig> CharacterController3DConfig = new List<CharacterController3DConfig>();
      public List<EntityPrototypeSurrogate> EntityPrototype = new List<EntityPrototypeSurrogate>();
      public List<EntityView> EntityView = new List<EntityView>();
      public List<MapSurrogate> Map = new List<MapSurrogate>();
      public List<NavMesh> NavMesh = new List<NavMesh>();
      public List<NavMeshAgentConfig> NavMeshAgentConfig = new List<NavMeshAgentConfig>();
      public List<PhysicsMaterial> PhysicsMaterial = new List<PhysicsMaterial>();
      public List<PolygonCollider> PolygonCollider = new List<PolygonCollider>();
      public List<TerrainCollider> TerrainCollider = new List<TerrainCollider>();
      public List<UserAssetSurrogate> UserAssets = new List<UserAssetSurrogate>();
      public List<BinaryDataSurrogate> BinaryData = new List<BinaryDataSurrogate>();
    }

    protected abstract Object FromJson(String json, Type type);
    protected abstract String ToJson(Object obj);

    /// <summary>
    /// Scratch list shared by every CreateFromSurrogate call on this instance. It is emptied in a
    /// finally block, so each conversion starts from an empty list, and one instance converts one
    /// surrogate at a time.
    /// </summary>
    private List<ComponentPrototype> _prototypeBuffer = new List<ComponentPrototype>();
    private Boolean _prettyPrint;
    /// <summary>
    /// BinaryData of 1024 bytes or more is gzipped on save, unless this value is zero or less.
    /// </summary>
    private Int32 _compressBinaryDataOnSerializationThreshold = 1024;
    private Boolean _decompressBinaryDataOnDeserialization = false;

    private static EntityPrototypeSurrogate CreateSurrogate(EntityPrototype asset) {
      var storeVisitor = new FlatEntityPrototypeContainer.StoreVisitor {
        Storage = new FlatEntityPrototypeContainer()
      };
      // Each component dispatches itself to the store visitor, which places it in the flat
      // container by type.
      foreach (var component in asset.Container.Components) {
        component.Dispatch(storeVisitor);
      }

      return new EntityPrototypeSurrogate {
        Identifier = asset.Identifier,
        Container  = storeVisitor.Storage
      };
    }

    private static MapSurrogate CreateSurrogate(Map asset) {
      var prototypeContainers = new FlatEntityPrototypeContainer[asset.MapEntities.Length];
      // A single visitor is reused, and its Storage is swapped to a new container for each map
      // entity.
      var storeVisitor = new FlatEntityPrototypeContainer.StoreVisitor();
      for (Int32 i = 0; i < prototypeContainers.Length; ++i) {
        storeVisitor.Storage = prototypeContainers[i] = new FlatEntityPrototypeContainer();
        foreach (var component in asset.MapEntities[i].Components) {
          component.Dispatch(storeVisitor);
        }
      }

      // The surrogate keeps a reference to the map asset itself. Only the entity components are
      // flattened separately.
      return new MapSurrogate {
        Map = asset,
        MapEntities = prototypeContainers,
      };
    }

    private EntityPrototype CreateFromSurrogate(EntityPrototypeSurrogate surrogate) {
      try {
        // Gathers the flattened components back into the shared buffer, which is then copied into
        // a new array.
        surrogate.Container.Collect(_prototypeBuffer);
        var surrogateAsset = new EntityPrototype();
        surrogateAsset.Identifier = surrogate.Identifier;
        surrogateAsset.Container = new EntityPrototypeContainer {
          Components = _prototypeBuffer.ToArray(),
        };
        return surrogateAsset;
      }
      finally {
        _prototypeBuffer.Clear();
      }
    }

    private Map CreateFromSurrogate(MapSurrogate surrogate) {
      // The surrogate's map is changed in place: its entity containers are replaced with ones
      // rebuilt from the flat containers, one for each index.
      Int32 count = surrogate.MapEntities.Length;
      var mapEntities = new EntityPrototypeContainer[count];
      for (Int32 i = 0; i < count; ++i) {
        try {
          surrogate.MapEntities[i].Collect(_prototypeBuffer);
          mapEntities[i] = new EntityPrototypeContainer {
            Components = _prototypeBuffer.ToArray(),
          };
        }
        finally {
          _prototypeBuffer.Clear();
        }
      }

      var asset = surrogate.Map;
      asset.MapEntities = mapEntities;
      return asset;
    }

    private BinaryDataSurrogate CreateSurrogate(BinaryData asset) {
      // Null data is treated as an empty array.
      var data = asset.Data ?? Array.Empty<Byte>();
      var isCompressed = asset.IsCompressed;

      // Enable Quantum.BinaryData compressed blob serialization
      if (asset.IsCompressed == false && _compressBinaryDataOnSerializationThreshold > 0 && data.Length >= _compressBinaryDataOnSerializationThreshold) {
        data = ByteUtils.GZipCompressBytes(data);
        isCompressed = true;
      }

      return new BinaryDataSurrogate {
        Identifier  = asset.Identifier,
        Base64Data  = ByteUtils.Base64Encode(data),
        IsCompressed = isCompressed,
      };
    }

    private BinaryData CreateFromSurrogate(BinaryDataSurrogate surrogate) {
      var asset = new BinaryData {
        Identifier = surrogate.Identifier,
        Data = ByteUtils.Base64Decode(surrogate.Base64Data),
        IsCompressed = surrogate.IsCompressed,
      };

      // Compressed blobs stay compressed, keeping IsCompressed true, unless decompression on load
      // is enabled. It is off by default.
      if (surrogate.IsCompressed && _decompressBinaryDataOnDeserialization) {
        asset.IsCompressed = false;
        asset.Data = ByteUtils.GZipDecompressBytes(asset.Data);
      }

      return asset;
    }
  }
}
