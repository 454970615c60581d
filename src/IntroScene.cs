/*
 * Runs the intro animation. Start keeps the screen awake, fits tablets by height and plays the
 * sounds named by Spine PlaySound events. OnSkip hides the animation, silences audio and switches
 * to the user guide scene.
 */
using UnityEngine;
using System.Collections;

public class IntroScene : MonoBehaviour {
	public GameObject _loadingCover;
	public SkeletonAnimation _skelAnimation;

	public MeshRenderer renderer;
	public bool isSkip=false;

	// Use this for initialization
	void Start () {
		Screen.sleepTimeout=SleepTimeout.NeverSleep;
		/// iPad layout
		if(Utility.isIpadOrTablet()){
			GameObject uiRootObject = GameObject.Find("UI Root");
			UIRoot uiRoot = uiRootObject.GetComponent<UIRoot>();
			uiRoot.fitWidth = false;
			uiRoot.fitHeight = true;
		}
		if(_skelAnimation != null){
			_skelAnimation.state.Event+= (Spine.AnimationState state, int trackIndex, Spine.Event e) => {
				string eventName = e.Data.Name;
				if(eventName == "PlaySound"){
					// Strings starting with COMP_VCE are voice lines played under /voice_guide/.
					// Any other string is played as a sound effect.
					if(e.String.StartsWith("COMP_VCE")){
						SoundManger.Instance.PlayVoice("/voice_guide/"+e.String);
					}else{
						SoundManger.PlaySound(e.String);
					}
				}
			};
		}
	}
	
	/// <summary>
	/// The loading screen is shown before the short delay, and every AudioSource on this object is
	/// disabled before the switch.
	/// </summary>
	IEnumerator changeSceneAfterDelay(float delay) {
		SceneLoading.Show();
		yield return new WaitForSeconds(delay);
		AudioSource[] sounds = this.GetComponents<AudioSource>();
		for(int i=0;i<sounds.Length;i++){
			AudioSource voice= sounds[i];
			voice.enabled =false;
		}
		MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGame_UserGuideScene);
		yield break;
	}
	
	
	
	public void OnSkip()
	{
		_skelAnimation.gameObject.SetActive (false);
		this.gameObject.GetComponent<AudioSource>().enabled = false;
		isSkip = true;
		StartCoroutine(changeSceneAfterDelay(0.1f));
	}
}
