// Stand-in for the Spine runtime's Unity part: reading and setting a skeleton's tint as a Unity colour.
using UnityEngine;

public static class SkeletonExtensions
{
	public static Color GetColor(this Spine.Skeleton skeleton)
	{
		return new Color(skeleton.R, skeleton.G, skeleton.B, skeleton.A);
	}

	public static void SetColor(this Spine.Skeleton skeleton, Color color)
	{
		skeleton.R = color.r;
		skeleton.G = color.g;
		skeleton.B = color.b;
		skeleton.A = color.a;
	}
}
