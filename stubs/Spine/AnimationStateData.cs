// Stand-in for the Spine runtime: AnimationStateData, the skeleton data an AnimationState plays from and its mix setting.
namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData skeletonData;

		public SkeletonData SkeletonData { get { return skeletonData; } }
		public float DefaultMix { get; set; }

		internal AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData; }
	}
}
