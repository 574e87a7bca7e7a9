/*
 * Resolves animation clip assets for the main animator and for sub-animators. Lookups go by clip
 * name hash, and main-animator clips can also be found by index. Hash lookups fill dictionary
 * caches lazily from the serialized reference arrays on first use and keep them afterwards.
 * Sub-animator clips are kept in separate caches for full-sync and non-full-sync mode. Each
 * sub-animator's clip array is found through TryGetSubAnimationsClipDatas.
 */
namespace Quantum {

	using System;
	using System.Collections.Generic;

	[Serializable]
	public class AnimationsPoolData : AssetObject {

		public AssetRefAnimationClipData[] ClipsDataRefs = new AssetRefAnimationClipData[0];

		public SubAnimatorClipsInfo[] ClipsDataRefsSubAnimFullSync = new SubAnimatorClipsInfo[0];
		public SubAnimatorClipsInfo[] ClipsDataRefsSubAnimNoFullSync = new SubAnimatorClipsInfo[0];

		public Dictionary<int, AnimationClipData>                   ClipsDict                { get; set; }
		public Dictionary<int, Dictionary<int, AnimationClipData>>  ClipsDictSubAnimFullSync { get; set; }
		public Dictionary<int, Dictionary<int, AnimationClipData>>  ClipsDictSubAnimNoFullSync{ get; set; }

		/// <summary>
		/// On the first call the cache is built from every reference that resolves in the given
		/// frame, and unresolved references are skipped. Later calls never rebuild it, so changes
		/// made to ClipsDataRefs afterwards are not seen. Dictionary.Add throws if two clips share
		/// a name hash.
		/// </summary>
		public bool TryGetClipFromHash(Frame frame, int clipHash, out AnimationClipData clipData) {

			if (ClipsDict == null) {
				
				ClipsDict = new Dictionary<int, AnimationClipData>();

				for (int i = 0; i < ClipsDataRefs.Length; ++i) {
					
					if (frame.TryFindAsset(ClipsDataRefs[i], out AnimationClipData poolData)) {
						ClipsDict.Add(poolData.ClipName.Hash, poolData);
					}
				}
			}

			if (ClipsDict.TryGetValue(clipHash, out clipData)) {
				return true;
			}
				
			return false;
		}

		/// <summary>
		/// Reads the reference array directly and uses no cache. The index is a position in
		/// ClipsDataRefs, not AnimationClipData.ClipIndex.
		/// </summary>
		public bool TryGetClipFromIndex(Frame frame, int clipIndex, out AnimationClipData clipData) {

			clipData = null;

			if (clipIndex < 0 || clipIndex >= this.ClipsDataRefs.Length) {
				return false;
			}

			if (frame.TryFindAsset(this.ClipsDataRefs[clipIndex], out clipData)) {
				return true;
			}
				
			return false;
		}

		/// <summary>
		/// The fullSync flag picks one of two independent two-level caches: sub-animator hash, then
		/// clip hash. The inner dictionary for a sub-animator is built once, on its first
		/// successful lookup. If no entry matches the sub-animator, the method logs, returns false
		/// and caches nothing, so the next call searches again.
		/// </summary>
		public bool TryGetSubAnimClipFromHash(Frame frame, int subAnimatorHash, int clipHash, out AnimationClipData clipData, bool fullSync) {

			if (fullSync) {

				if (ClipsDictSubAnimFullSync == null) {
					ClipsDictSubAnimFullSync = new Dictionary<int, Dictionary<int, AnimationClipData>>();
				}

				if (!ClipsDictSubAnimFullSync.TryGetValue(subAnimatorHash, out Dictionary<int, AnimationClipData> clipsSubAnimDictFullSync)) {

					if (TryGetSubAnimationsClipDatas(frame, subAnimatorHash, fullSync, out AssetRefAnimationClipData[] allAnimationSubAnimClipsDataRef)) {

						clipsSubAnimDictFullSync = new Dictionary<int, AnimationClipData>();
				
						for (int i = 0; i < allAnimationSubAnimClipsDataRef.Length; ++i) {
						
							if (frame.TryFindAsset(allAnimationSubAnimClipsDataRef[i], out AnimationClipData poolData)) {
								// Add throws on a duplicate clip name hash within one
								// sub-animator.
								clipsSubAnimDictFullSync.Add(poolData.ClipName.Hash, poolData);
							}
						}
						
						ClipsDictSubAnimFullSync.Add(subAnimatorHash, clipsSubAnimDictFullSync);
					} else {
						Log.Info("Could not find subanimator clip data refs for subanimator ID: " + subAnimatorHash);
						clipData = null;
						return false;
					}
				}

				return clipsSubAnimDictFullSync.TryGetValue(clipHash, out clipData);

			} else {

				if (ClipsDictSubAnimNoFullSync == null) {
					ClipsDictSubAnimNoFullSync = new Dictionary<int, Dictionary<int, AnimationClipData>>();
				}

				if (!ClipsDictSubAnimNoFullSync.TryGetValue(subAnimatorHash, out Dictionary<int, AnimationClipData> clipsSubAnimDictNoFullSync)) {

					if (TryGetSubAnimationsClipDatas(frame, subAnimatorHash, fullSync, out AssetRefAnimationClipData[] allAnimationSubAnimClipsDataRef)) {

						clipsSubAnimDictNoFullSync = new Dictionary<int, AnimationClipData>();
				
						for (int i = 0; i < allAnimationSubAnimClipsDataRef.Length; ++i) {
						
							if (frame.TryFindAsset(allAnimationSubAnimClipsDataRef[i], out AnimationClipData poolData)) {
								clipsSubAnimDictNoFullSync.Add(poolData.ClipName.Hash, poolData);
							}
						}
						
						ClipsDictSubAnimNoFullSync.Add(subAnimatorHash, clipsSubAnimDictNoFullSync);
					} else {
						Log.Info("Could not find subanimator clip data refs for subanimator ID: " + subAnimatorHash);
						clipData = null;
						return false;
					}
				}

				return clipsSubAnimDictNoFullSync.TryGetValue(clipHash, out clipData);
			}
		}

		/// <summary>
		/// Linear search in the array chosen by fullSync, where the first entry with a matching
		/// SubAnimatorId wins. The returned array is that entry's own ClipsDataRefs field.
		/// </summary>
		public bool TryGetSubAnimationsClipDatas(Frame frame, int subAnimatorHash, bool fullSync, out AssetRefAnimationClipData[] animationAnimClipData) {

			animationAnimClipData = null;

			if (fullSync) {
				for (int i = 0; i < ClipsDataRefsSubAnimFullSync.Length; ++i) {
					if (ClipsDataRefsSubAnimFullSync[i].SubAnimatorId == subAnimatorHash) {
						animationAnimClipData = ClipsDataRefsSubAnimFullSync[i].ClipsDataRefs;
						return true;
					}
				}
			} else {
				for (int i = 0; i < ClipsDataRefsSubAnimNoFullSync.Length; ++i) {
					if (ClipsDataRefsSubAnimNoFullSync[i].SubAnimatorId == subAnimatorHash) {
						animationAnimClipData = ClipsDataRefsSubAnimNoFullSync[i].ClipsDataRefs;
						return true;
					}
				}
			}

			return false;
		}
	}
}
