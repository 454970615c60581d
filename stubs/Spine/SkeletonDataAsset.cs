// Stand-in for the Spine runtime's Unity part: SkeletonDataAsset, the asset a skeleton's data comes from (it holds no files here).
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
	Spine.SkeletonData data;

	public Spine.SkeletonData GetSkeletonData(bool quiet)
	{
		if (data == null) data = new Spine.SkeletonData();
		return data;
	}
}
