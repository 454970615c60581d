// Stand-in for the Spine runtime: Skeleton, the posed instance of a skeleton with its tint and skin.
namespace Spine
{
	public class Skeleton
	{
		internal SkeletonData Data { get; private set; }
		internal float R { get; set; }
		internal float G { get; set; }
		internal float B { get; set; }
		internal float A { get; set; }
		internal string SkinName { get; private set; }

		internal Skeleton(SkeletonData data)
		{
			Data = data;
			R = G = B = A = 1f;
		}

		public void SetSkin(string skinName) { SkinName = skinName; }
	}
}
