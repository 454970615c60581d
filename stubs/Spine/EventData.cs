// Stand-in for the Spine runtime: EventData, a kind of animation event (by name).
namespace Spine
{
	public class EventData
	{
		public string name;

		public string Name { get { return name; } }

		public EventData(string name) { this.name = name; }
	}
}
