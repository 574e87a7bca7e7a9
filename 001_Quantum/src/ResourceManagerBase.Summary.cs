using System.Diagnostics.CodeAnalysis;
using Quantum.Profiling;

namespace Quantum {
  /// <summary>
  /// Asset manager. Usually associated with one AssetBase instance to managing
  /// asset related resources and interconnections.
  /// </summary>
  public abstract unsafe partial class ResourceManagerBase : IResourceManager {
  }
}
