// Stand-in for the Spine runtime's Unity part: the Spine.Unity namespace, which src/ names in using lines only.
namespace Spine.Unity
{
	internal static class SpineUnityNamespace
	{
	}
}
