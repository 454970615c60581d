// Stand-in for the UniRx library: the UniRx.Diagnostics namespace; src/ only names EventType in an alias.
namespace UniRx.Diagnostics
{
	public enum EventType
	{
	}
}
