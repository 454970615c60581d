// Stand-in for the Spine runtime: EventData, a kind of animation event and its default values.
namespace Spine
{
	public class EventData
	{
		public string name;

		public string Name { get { return name; } }
		internal int Int { get; set; }
		internal float Float { get; set; }
		internal string String { get; set; }

		public EventData(string name) { this.name = name; }
	}
}
