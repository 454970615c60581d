// Stand-in for the Spine runtime's Unity part: SkeletonAnimation, the component that steps its AnimationState each frame (nothing is drawn).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]  // as the runtime's SkeletonRenderer, which draws through it
public class SkeletonAnimation : MonoBehaviour
{
	// A prefab carries its data asset; the stand-in gives each component a blank one.
	public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
	public float timeScale = 1f;

	Spine.AnimationState animationState;
	Spine.Skeleton skeletonInstance;
	// A copy made by Instantiate gets the original's fields: it makes its own state on first use.
	SkeletonAnimation initializedFor;

	public Spine.AnimationState state
	{
		get
		{
			if (!ReferenceEquals(initializedFor, this)) Initialize();
			return animationState;
		}
	}

	public Spine.Skeleton skeleton
	{
		get
		{
			if (!ReferenceEquals(initializedFor, this)) Initialize();
			return skeletonInstance;
		}
	}

	public Spine.Skeleton Skeleton { get { return skeleton; } }

	// Setting the name plays it once on track 0 (the loop flag a prefab would set is false here); the current name is that of track 0.
	public string AnimationName
	{
		get
		{
			Spine.TrackEntry entry = state.GetCurrent(0);
			return entry == null ? null : entry.Animation.Name;
		}
		set
		{
			if (value == AnimationName) return;
			if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
			else state.SetAnimation(0, value, false);
		}
	}

	void Initialize()
	{
		Spine.SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new Spine.SkeletonData();
		skeletonInstance = new Spine.Skeleton();
		animationState = new Spine.AnimationState(new Spine.AnimationStateData(data));
		initializedFor = this;
	}

	// Drops the current state and skeleton; they are made anew from the data asset.
	public void Reset()
	{
		Initialize();
	}

	void Update()
	{
		state.Update(Time.deltaTime * timeScale);
	}
}
