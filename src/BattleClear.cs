using UnityEngine;

/// <summary>
/// Raises OnClearAnimationEnd when the clear animation finishes.
/// </summary>
public class BattleClear : MonoBehaviour {
	public delegate void OnClearAnimationEndDelegate();
	public OnClearAnimationEndDelegate OnClearAnimationEnd;

	/// <summary>
	/// This function will be invoked by Animation Event
	/// </summary>
	public void OnAnimationEnd(){
		// No subscriber is required; the event is skipped when nobody has set the delegate.
		if (OnClearAnimationEnd != null)
			OnClearAnimationEnd ();
	}

}
