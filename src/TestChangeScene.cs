/*
 * Shows the loading screen, unloads pet, god and icon assets, then asynchronously switches to the
 * PVP level.
 */
using System.Collections;
using UnityEngine;

public class TestChangeScene : MonoBehaviour
{
	private IEnumerator Start()
	{
		SceneLoading.Show();
		AssetsManager.UnloadPets();
		AssetsManager.UnloadGods();
		AssetsManager.UnloadTeamIcon();
		AssetsManager.UnloadBigIcon();
		AssetsManager.UnloadSmallIcon();
		// The level switch starts only after the current frame has finished rendering.
		yield return new WaitForEndOfFrame();
		MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP);
		yield break;
	}
}
