/*
 * Asset that holds a serialized list of transform key frames.
 */
namespace Quantum {
    using System;
    using Quantum;
    using System.Collections.Generic;
	
	[Serializable]
	public class TransformKeyFramesData : AssetObject
	{
        public List<TransformKeyFrame> TransformKeyFrames;
    }
}
