/*
 * Exposes the keys and values of a two-part dictionary as lazy sequences. Each sequence yields the
 * local entries first and then the static ones, and skips any part that is null.
 */
using System;
using System.Collections.Generic;
using Quantum.Profiling;

namespace Quantum {
  public partial class AssetDB {
    private partial class AssetDictionary<K, V> where K : IEquatable<K> where V : class {
			/// <summary>
			/// Keys are not deduplicated, so a key present in both parts is yielded twice.
			/// </summary>
			public IEnumerable<K> Keys {
				get {
					if (_local != null) {
						foreach (var k in _local.Keys) {
							yield return k;
						}
					}

					if (_static != null) {
						foreach (var k in _static.Keys) {
							yield return k;
						}
					}
				}
			}
			public IEnumerable<V> Values {
				get {
					if (_local != null) {
						foreach (var k in _local.Values) {
							yield return k;
						}
					}

					if (_static != null) {
						foreach (var k in _static.Values) {
							yield return k;
						}
					}
				}
			}
		}
	}
}
