// Stand-in for the Spine runtime: Skeleton, the posed instance of a skeleton with its tint (skins are not drawn).
namespace Spine
{
	public class Skeleton
	{
		internal float R { get; set; }
		internal float G { get; set; }
		internal float B { get; set; }
		internal float A { get; set; }

		internal Skeleton()
		{
			R = G = B = A = 1f;
		}

		// Nothing is drawn, so the skin changes nothing.
		public void SetSkin(string skinName) { }
	}
}
