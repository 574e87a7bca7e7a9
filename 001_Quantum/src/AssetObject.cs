namespace Quantum {
  using System;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Defines a base for Quantum assets that can be reference from the globals simulation configuration.
  /// </summary>
  [Serializable]
  public abstract class AssetObject {
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public AssetObjectIdentifier Identifier;
    
    /// <summary>
    /// Implements <see cref="AssetObject.Guid"/>: forwards <see cref="AssetObjectIdentifier.Guid"/>.
    /// </summary>
    public AssetGuid Guid {
      // Guid and Path live in Identifier, so setting either one changes Identifier.
      get => Identifier.Guid;
      set => Identifier.Guid = value;
    }

    /// <summary>
    /// Implements <see cref="AssetObject.Path"/>: forwards <see cref="AssetObjectIdentifier.Path"/>
    /// </summary>
    public string Path {
      // Setting Path also changes HasPath.
      get => Identifier.Path;
      set => Identifier.Path = value;
    }

    /// <summary>
    /// User defined asset post load event, call from main thread only.
    /// </summary>
    /// <param name="resourceManager">Resource manager instance</param>
    /// <param name="allocator"></param>
    public virtual void Loaded(IResourceManager resourceManager, Photon.Deterministic.Native.Allocator allocator) {}

    /// <summary>
    /// User defined asset disposed event, call from main thread only.
    /// </summary>
    /// <param name="resourceManager">Resource manager instance</param>
    /// <param name="allocator"></param>
    public virtual void Disposed(IResourceManager resourceManager, Photon.Deterministic.Native.Allocator allocator) { }

    /// <summary>
    /// True only when Path is neither null nor empty.
    /// </summary>
    internal bool HasPath {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => !String.IsNullOrEmpty(Path);
    }
  }
}
