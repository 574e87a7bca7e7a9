/*
 * Declares asset-side types: a read-only context for materializing an entity from a prototype, a
 * container of component prototypes looked up by type or type id, and a dynamic asset database
 * that adds, finds, replaces, disposes and serializes assets. Lookups go by AssetGuid or path,
 * each with a typed generic form, and the private read helpers take a mainThread flag.
 */
using Photon.Deterministic;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Quantum;
using Quantum.Prototypes;

namespace Quantum {
#region ../src/core/csharp/Collections/PrototypeUtilities.cs
    /// <summary>
    /// Being a readonly struct, it is passed by value and its fields cannot change after
    /// construction; the internal constructor keeps creation inside this assembly.
    /// </summary>
    public readonly struct PrototypeMaterializationContext {
        internal PrototypeMaterializationContext(EntityRef entity, EntityPrototypeRef prototypeRef, EntityPrototypeContainer container, int componentIndex, EntityRef[] entities) { }
        public ComponentPrototypeRef ComponentPrototypeRef {
            get {
                return default;
            }
        }
        /// <summary>
        /// Follows the Try pattern: the bool tells whether id resolved, and entityRef is only
        /// meaningful when it is true.
        /// </summary>
        public Boolean TryGetEntityRef(MapEntityId id, out EntityRef entityRef) { entityRef = default; return default; }
    }
    [System.Serializable]
    public unsafe class EntityPrototypeContainer : IComparer<ComponentPrototype> {
        internal void EnsureIsSorted() { }
        public void SetDirty() { }
        public ComponentPrototype GetComponentPrototype(Type type) { return null; }
        public ComponentPrototype GetComponentPrototype(Int32 componentTypeId) { return null; }
        /// <summary>
        /// Explicit implementation, so the comparer is reachable only through an
        /// IComparer&lt;ComponentPrototype&gt; reference, such as when passed to Array.Sort.
        /// </summary>
        Int32 IComparer<ComponentPrototype>.Compare(ComponentPrototype x, ComponentPrototype y) { return default; }
        /// <summary>
        /// Binary search gives correct results only on an array ordered by component type id.
        /// </summary>
        private static Int32 InternalBinarySearch(ComponentPrototype[] array, Int32 componentTypeId) { return default; }
    }
#endregion
}

namespace Quantum {
    public unsafe class AssetDB {
        /// <summary>
        /// K must implement IEquatable&lt;K&gt; so keys compare without boxing; V is limited to
        /// reference types.
        /// </summary>
        private class AssetDictionary<K, V> where K : IEquatable<K> where V : class {
        }
    }
    public sealed unsafe class DynamicAssetDB : IResourceManager, IDisposable {
        internal IResourceManager StaticResourceManager {
            set {
            }

            get {
                return null;
            }
        }

        public Boolean IsEmpty {
            get {
                return default;
            }
        }

        public AssetGuid NextGuid {
            get {
                return default;
            }
        }

        public AssetGuid AddAsset(AssetObject asset) {
            return default;
        }

        public void AddAssetWithValidDynamicGuid(AssetObject asset) {
        }

        public void CopyFrom(DynamicAssetDB other) { }
        public IEnumerable<AssetObject> Deserialize(Byte[] bytes, IAssetSerializer assetSerializer) {
            return null;
        }

        public Byte[] Serialize(IAssetSerializer serializer) {
            return null;
        }

        /// <summary>
        /// Splits the output into separate header and asset byte arrays instead of the single array
        /// from the other overload.
        /// </summary>
        public void Serialize(IAssetSerializer serializer, out Byte[] header, out Byte[] assets) {
            header = default;
            assets = default;
        }

        public Boolean DisposeAsset(AssetGuid guid) { return default; }
        public Boolean DisposeAsset(String path) { return default; }
        public IEnumerable<AssetObject> Assets {
            get {
                return null;
            }
        }

        /// <summary>
        /// The false argument makes use of this method a compiler warning, not an error.
        /// </summary>
        [Obsolete("Use Assets instead. It returns assets sorted by Guid.", false)]
        public IEnumerable<AssetObject> FindAllAssets() {
            return null;
        }

        public T FindAsset<T>(AssetGuid guid) where T : AssetObject {
            return null;
        }

        public AssetObject FindAsset(AssetGuid guid) {
            return null;
        }

        public T FindAsset<T>(String path) where T : AssetObject {
            return null;
        }

        public AssetObject FindAsset(String path) {
            return null;
        }

        public void ReplaceAsset(AssetGuid guid, AssetObject asset) {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Int64 StripDynamicFlag(AssetGuid guid) {
            return default;
        }

        private AssetDB GetAssetDB() { return null; }
        private void SetAssetDB(AssetDB db) { }
        private AssetObject GetAsset(AssetGuid guid, Boolean mainThread) { return null; }
        private AssetObject GetAsset(String path, Boolean mainThread) { return null; }
        private IEnumerable<AssetObject> GetAllAssets(Boolean mainThread) { return null; }
        private Boolean ContainsAsset(AssetGuid guid, Boolean mainThread) { return default; }
        private void OnUpdate() { }
        private void OnUpdate(Quantum.Profiling.Profiler profiler) { }
        /// <summary>
        /// Explicit implementation: disposal happens only through an IDisposable reference or a
        /// using statement.
        /// </summary>
        void IDisposable.Dispose() {
        }
    }
}
