// Stand-in for the Spine runtime: Timeline, a keyed track of an animation.
namespace Spine
{
	public interface Timeline
	{
	}
}
