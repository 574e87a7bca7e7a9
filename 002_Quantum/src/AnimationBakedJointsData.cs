/*
 * Stores baked joint data for each animation clip, in an array indexed by clip index, and answers
 * lookups by clip index and frame. Both lookups return false with a default output when the index
 * is out of range. Otherwise they hand the frame to that clip's own TryGet method and return its
 * result.
 */
namespace Quantum {

	using System;
	using Photon.Deterministic;
	
	[Serializable]
	public class AnimationBakedJointsData : AssetObject {

		#region unity-fields
		
		public AnimationJointsData[] AnimationsJointData = new AnimationJointsData[0];

		#endregion

		#region public-methods
		
		public bool TryGetAnimationKeyFrameData(int clipIndex, int frame, out JointKeyFrame keyFrame) {

			// The out value is set before the range check, so callers get a default key frame even
			// when false is returned.
			keyFrame = new JointKeyFrame();

			if (clipIndex < 0 || clipIndex >= this.AnimationsJointData.Length) {
				return false;
			}

			return this.AnimationsJointData[clipIndex].TryGetKeyFrame(frame, out keyFrame);
		}

		public bool TryGetAnimationKinematicMotion(int clipIndex, int frame, out FPVector2 kinematicMotionDiff) {

			kinematicMotionDiff = FPVector2.Zero;

			if(clipIndex < 0 || clipIndex >= this.AnimationsJointData.Length) {
				return false;
			}
			
			return AnimationsJointData[clipIndex].TryGetKinematicMotion(frame, out kinematicMotionDiff);
		}

		#endregion
	}
}
