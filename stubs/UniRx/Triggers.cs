// Stand-in for the UniRx library: the UniRx.Triggers namespace, which src/ names in using lines only.
namespace UniRx.Triggers
{
	internal static class TriggersNamespace
	{
	}
}
