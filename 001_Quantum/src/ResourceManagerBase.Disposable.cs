using Photon.Deterministic;
using System;
using System.Runtime.CompilerServices;
using Quantum;

namespace Quantum {
#region ../src/core/csharp/Core/ResourceManager.cs
    public abstract partial class ResourceManagerBase : IResourceManager, IDisposable {
    }
#endregion
}
