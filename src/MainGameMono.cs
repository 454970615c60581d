/*
 * Drives a scene switch as a coroutine on an object that is kept alive across the load. It sets
 * the keep-screen-on flag, releases cached bundles, atlases, fonts and the alert panel, and runs
 * each scene's unload or wait on the menu and battle caches. It then loads the target scene
 * asynchronously and reports progress in steps of ten. When loading ends it records the level in
 * currentSceneLevel and destroys its own object, so each instance serves one switch.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.SceneManagement;
public class MainGameMono : MonoBehaviour
{
    /// <summary>
    /// Changes only after the load loop ends, so while a scene is loading it still holds the
    /// previous level.
    /// </summary>
    public static GameSceneLevel currentSceneLevel = GameSceneLevel.Game_Login;
    public void SwitchToLevelAsyncly(GameSceneLevel level)
    {
        // Keeps this object through the scene change so the coroutine keeps running; the coroutine
        // destroys the object when it finishes.
        DontDestroyOnLoad(gameObject);
        StartCoroutine(loadLevelAsync(level));
    }

    IEnumerator loadLevelAsync(GameSceneLevel level)
    {
        // Only the two match scenes keep the screen awake; every other level turns it off.
        if (level == GameSceneLevel.Game_PVP || level == GameSceneLevel.Game_LinkMatch)
        {
            NutakuHelper.Instance.TurnKeepScreenOn(true);
        }
        else
        {
            NutakuHelper.Instance.TurnKeepScreenOn(false);
        }

        // 由於新手日本 tutorial 不會 reload scene，因此這部分的 unload 會移到 game scene 的 TutorialManager 
        if (level != GameSceneLevel.MainGame_UserGuideScene)
        {
            // Unload pvp tower early, because it will block LevelUnLoadFinish.
            if (MainSceneController.Instance != null && MainSceneController.Instance.bundleTower != null)
            {
                MainSceneController.Instance.bundleTower.Unload(true);
                MainSceneController.Instance.bundleTower = null;
            }

            KeepAtlas.GetInstance().UnloadAll();
            KeepFont.GetInstance().UnloadAll();

            if (UIAlert.uiPanelObj != null)
            {
                GameObject.Destroy(UIAlert.uiPanelObj);
            }
        }

        AsyncOperation asyncOp = null;
        // A level without a case leaves asyncOp null, so the load loop is skipped but the level is
        // still recorded.
        switch (level)
        {
            case GameSceneLevel.Game_Login:
                asyncOp = SceneManager.LoadSceneAsync("Game_Login");
                break;

            case GameSceneLevel.Intro:
                asyncOp = SceneManager.LoadSceneAsync("Intro");
                break;

            case GameSceneLevel.MainGame_UserGuideScene:
                KeepBattle.GetInstance().UnloadAll();
                asyncOp = SceneManager.LoadSceneAsync("MainGame_UserGuideScene");
                break;

            case GameSceneLevel.MainGameScene:
                KeepBattle.GetInstance().UnloadAll();
                // The scene load starts only after the menu cache coroutine finishes; battle
                // scenes instead unload the menu cache and wait on the battle cache.
                yield return StartCoroutine(KeepMenu.GetInstance().StartDown());
                asyncOp = SceneManager.LoadSceneAsync("MainGameScene");
                break;

            case GameSceneLevel.Game_LinkMatch:
            // The tutorial variant loads the same Game_LinkMatch scene.
            case GameSceneLevel.Game_LinkMatch_UserGuide_v2:
                KeepMenu.GetInstance().UnloadAll();
                yield return StartCoroutine(KeepBattle.GetInstance().StartDown());
                asyncOp = SceneManager.LoadSceneAsync("Game_LinkMatch");
                break;

            case GameSceneLevel.Game_PVP:
                KeepMenu.GetInstance().UnloadAll();
                yield return StartCoroutine(KeepBattle.GetInstance().StartDown());
                asyncOp = SceneManager.LoadSceneAsync("Game_PVP");
                break;
            case GameSceneLevel.Game_GuildRaid:
                KeepMenu.GetInstance().UnloadAll();
                yield return StartCoroutine(KeepBattle.GetInstance().StartDown());
                asyncOp = SceneManager.LoadSceneAsync("Game_GuildRaid");
                break;
        }

        if (asyncOp != null)
        {
            // While activation is held back, Unity stops progress at 0.9, which is why the loop
            // switches at that value.
            asyncOp.allowSceneActivation = false;

            int lastPercentage = 0;
            UserActivityStream.Instance.UpdateLoading(level.ToString(), 0);

            bool activatedScene = false;
            while (asyncOp.isDone == false)
            {
                yield return null;
                int percentage = Mathf.RoundToInt(asyncOp.progress * 100);

                // Runs once: activation is allowed and 100 is reported, and isDone turns true on a
                // later frame.
                if (asyncOp.progress >= 0.9f && !activatedScene)
                {
                    activatedScene = true;
                    asyncOp.allowSceneActivation = true;
                    UserActivityStream.Instance.UpdateLoading(level.ToString(), 100);
                }
                else if (percentage > lastPercentage + 10)
                {
                    // Reports only after a rise of more than ten points, floored to tens: from 0,
                    // progress 0.15 gives 15 > 10, so 10 is stored and reported; the next report
                    // needs more than 20.
                    lastPercentage = (percentage / 10) * 10;
                    UserActivityStream.Instance.UpdateLoading(level.ToString(), lastPercentage);
                }
            }
        }

        currentSceneLevel = level;

        // Closes the loading screen only for the main game, and only while its tutorial has not
        // ended.
        if (currentSceneLevel == GameSceneLevel.MainGameScene
            && TutorialManager.CurrentTutorial.CurrentTutorialStep() != TutorialStepID.Ended)
        {
            SceneLoading.Close();
        }

        GameObject.Destroy(this.gameObject);
    }
}
