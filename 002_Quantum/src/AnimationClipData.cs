/*
 * Describes one baked animation clip: its index, hashed name and duration, plus arrays of
 * visibility and blend-shape frames. The two lookup methods map any animation frame to the most
 * recent baked frame at or before it.
 */
namespace Quantum {

	using System;
	using Photon.Deterministic;
	
	[Serializable]
	public class AnimationClipData : AssetObject {

		#region public-methods

		public int ClipIndex;
		public HashString ClipName;
		public FP Duration;

		/// <summary>
		/// Walks the entries in order and stops at the first one whose Frame exceeds
		/// animationFrame, so the entries must be sorted by ascending Frame. For example, with
		/// frames 0, 5, 10 and animationFrame 7, the result is 5. An empty array, or a request
		/// earlier than the first entry, yields 0. A null array returns animationFrame unchanged.
		/// </summary>
		public int GetClosestBakedVisibilityFrame(int animationFrame) {
			
			if (this.BakedVisibilityData == null) {
				return animationFrame;
			}

			int closestFrame = 0;
			
			for (int i = 0; i < this.BakedVisibilityData.Length; ++i) {

				int visibilityBakedDataFrame = this.BakedVisibilityData[i].Frame;
				
				if (visibilityBakedDataFrame > animationFrame) {
					break;
				}

				closestFrame = visibilityBakedDataFrame;
			}

			return closestFrame;
		}
		
		/// <summary>
		/// Same search as the visibility lookup, run over the blend-shape frames, with the same
		/// ordering rule and the same empty and null results.
		/// </summary>
		public int GetClosestBakedBlendShapeFrame(int animationFrame)
		{
			if (this.BakedBlendShapeData == null)
			{
				return animationFrame;
			}

			int closestFrame = 0;

			for (int i = 0; i < this.BakedBlendShapeData.Length; ++i)
			{
				int blendShapeBakedDataFrame = this.BakedBlendShapeData[i].Frame;

				if (blendShapeBakedDataFrame > animationFrame)
				{
					break;
				}

				closestFrame = blendShapeBakedDataFrame;
			}

			return closestFrame;
		}
		#endregion

		#region unity-fields
		
		public VisibilityFrame[] BakedVisibilityData = new VisibilityFrame[0];
		
		public BlendShapeFrame[] BakedBlendShapeData = new BlendShapeFrame[0];

		#endregion
	}
}
