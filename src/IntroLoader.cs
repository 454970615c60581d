/*
 * Plays the intro from an asset bundle. Start closes the loading screen, frees unused assets,
 * instantiates Intro.prefab under place and hooks the skeleton animation's end to Skip. If the
 * intro cannot be built, Skip goes straight to the user guide scene.
 */
using UnityEngine;
using System.Collections;

public class IntroLoader : MonoBehaviour {
	public Transform place;
	public AssetBundle bundle;
	public IntroScene intro;

	public Shader spineShader;
	public GameObject black;

	// Use this for initialization
	IEnumerator Start () {

		bool activated = true;
				SoundManger.Instance.ResetVolumn();
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		if(activated)
		{
			yield return wait;
			SceneLoading.Close();
		}
		if(activated) yield return wait;
		Resources.UnloadUnusedAssets();
		if(activated) yield return wait;

		Utility.hideHalfLoadingIndicator();
		
		if(activated)
		{
			string path = Config.PersistentAssetsDirectory + "/intro.unity3d";
			bundle = AssetsManager.LoadBundle(path);
			
			if (bundle)
			{
				// If the prefab fails to load, intro stays null, which the end of Start treats as
				// a skip.
				GameObject pb = bundle.LoadAsset("Intro.prefab") as GameObject;
				if (pb)
				{
					GameObject introObj = Instantiate(pb) as GameObject;
					introObj.transform.parent = place;
					introObj.transform.localPosition = Vector3.zero;
					introObj.transform.localRotation = Quaternion.identity;
					introObj.transform.localScale = Vector3.one;
					intro = introObj.GetComponent<IntroScene>();
					yield return wait;
					//Change Shader
					Utility.ResetSpineShader(introObj, "Spine/Skeleton");
					if(intro != null)
					intro._skelAnimation.state.End+= (state, trackIndex) =>{
						Skip ();
					};
				}
			}
		if(activated) yield return new WaitForEndOfFrame();

		}
		black.SetActive(false);

		//if failed, just skip
		if (intro == null) Skip();
	}
	
	/// <summary>
	/// With an intro, skipping is handed to IntroScene.OnSkip. Without one, it shows the loading
	/// screen and switches scene directly.
	/// </summary>
	public void Skip()
	{
		if(intro != null)
		{
			intro.OnSkip();
		}else{
			SceneLoading.Show();
			MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGame_UserGuideScene);
		}
	}

}
