/*
 * Typed reference to an asset, identified only by its AssetGuid. Equality, hashing and text output
 * all defer to that Id, so two references are equal exactly when their ids are.
 */
using System;
using System.Runtime.InteropServices;

namespace Quantum {
	using Core;

	/// <summary>
	/// The NavMeshAgentConfig AssetRef. Points to a NavMeshAgentConfig.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Explicit)]
	public struct AssetRefNavMeshAgentConfig : IEquatable<AssetRefNavMeshAgentConfig> {
		public const int SIZE = 8;

		[FieldOffset(0)]
		public AssetGuid Id;

		public override string ToString() {
			return AssetRef.ToString(Id);
		}
		public Boolean Equals(AssetRefNavMeshAgentConfig other) {
			return Id.Equals(other.Id);
		}

		public override Boolean Equals(object obj) {
			// Null and boxed values of any other type return false instead of throwing.
			return obj is AssetRefNavMeshAgentConfig && Equals((AssetRefNavMeshAgentConfig)obj);
		}

		public override int GetHashCode() {
			return Id.GetHashCode();
		}
	}
}
