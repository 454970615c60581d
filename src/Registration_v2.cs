/*
 * Runs the first-run naming screen: it fades in from black over a present movie from an asset
 * bundle, lets the player type or randomize a display name, sends the name to the server, and then
 * loads the main menu scene. The touchBlocker and the full-screen cover sprite are shared by every
 * step, and each coroutine lifts the blocker only when the player may act again. The bundle field
 * holds the last loaded movie bundle until SkipPresent or SkipOpening unloads it.
 */
using System.Collections;
using UnityEngine;

using SimpleJSON;
using Nutaku.Unity;

public class Registration_v2 : MonoBehaviour
{
    public Transform screen;
    public UIWidget movieCover;
    AssetBundle bundle;

    MoviePresent present;
    MovieOpening opening;

    public GameObject touchBlocker;
    public UISprite cover;
    public UIInput inputName;
    public UILabel _alertLabel;
    public UILabel lb_inputTitle;
    public UILabel message2;
    public RandomNamer randomName;

    [Header("- Develop -")]
    public GameObject prefabPresent;
    public GameObject prefabOpening;
    public bool clickedSkip = false;

    /// <summary>
    /// Last value that passed the size check; onNameInputChanged puts it back when a longer value
    /// is rejected.
    /// </summary>
    string oldInputValue = string.Empty;

    /// <summary>
    /// Input is blocked and the screen is fully black before anything loads, and the field is
    /// prefilled with the platform profile's nickname so Submit works without typing.
    /// </summary>
    IEnumerator Start()
    {
        touchBlocker.gameObject.SetActive(true);
        cover.color = Color.black;
        cover.alpha = 1;

        UILocalize.Set(lb_inputTitle, "input_title");
        inputName.label.text = Localization.Get("input_default_text");
        inputName.value = Nutaku.Unity.RestApiHelper.Request.GetMyProfile(null).GetFirstEntry().nickname; // 設定暱稱

        // - Default overwrite
        randomName = gameObject.AddMissingComponent<RandomNamer>();
        yield return new WaitForSeconds(1);

        // - BGM
        SoundManger.PlayBackgroundMusic("bgm_main.mp3");

        // - Load Movie 
        LoadPresent();

        // - Open cover
        yield return StartCoroutine(Cover(Color.black, 1f, 0f, 1f));

        // - Play Movie
        if (present == null) // - Debug test for server not ready
        {
            // When a movie is loaded the blocker stays on, and SkipPresent lifts it once the movie
            // ends or is skipped.
            touchBlocker.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Button: Submit
    /// </summary>
    public void Submit()
    {
        string useName = inputName.value;
 
        // A name that fails Config.isOverSize is ignored here. Otherwise touches stay blocked
        // until the request succeeds, the request fails, or the dialog is cancelled.
        if (!Config.isOverSize(useName))
        {
            touchBlocker.gameObject.SetActive(true);
            // - Confirm 
            Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("confirm_displayname") + "\n" + useName, () => 
            {
                Utility.showLoadingIndicator();

                // - Server API
                var param = new Hashtable();
                param.Add("display_name", useName);
                var request = new APIRequest(APIPath.ChangeNickname, NetworkHandler.HTTP_METHOD_POST, param);
                APIRequester.Instance.SendAPIRequestWithResponse(request,
                    new APIRequester.OnAPISuccessResponse(responseJSONNode =>
                    {
                        Utility.hideHalfLoadingIndicator();
                        // On success the blocker stays on and the flow goes straight to
                        // SkipOpening, which loads the menu scene.
                        StartCoroutine(SkipOpening());
                    }),
                    new APIRequester.OnAPIFailedResponse((www, apiError) =>
                    {
                        Utility.hideHalfLoadingIndicator();
                        // On failure the blocker is lifted so the name can be edited and sent
                        // again.
                        touchBlocker.gameObject.SetActive(false);
                        PopupAlert.ShowAlertMessage(apiError.message, 2);
                    }),
                    null,
                    10);
            },
            () =>
            {
                touchBlocker.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Filters the text through Config.NameRule, then either accepts it, storing it in
    /// oldInputValue, or shows an alert. A rejected non-empty value is replaced by the last
    /// accepted one, while an empty one is kept. The alert key is chosen from the field's length
    /// after that rollback, so it reflects the restored text.
    /// </summary>
    public void onNameInputChanged(UIInput sender)
    {
        string value = Config.NameRule(sender.value);

        sender.value = value;

        if (Config.isOverSize(value))
        {
            if (value.Length > 0)
            {
                sender.value = oldInputValue;
            }

            string key = inputName.value.Length == 0 ? "alert_player_name_empty" : "alert_length";
            UILocalize.Set(_alertLabel, key);
            _alertLabel.gameObject.SetActive(true);
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
            oldInputValue = sender.value;
            _alertLabel.gameObject.SetActive(false);
        }

        // message2 is visible exactly when the alert is hidden.
        message2.gameObject.SetActive(!_alertLabel.gameObject.activeSelf);
    }

    /// <summary>
    /// Waits until MainGameController finishes initializing the main game scene, then shows the
    /// loading screen and unloads sounds, bundles and unused assets. It then waits for the download
    /// check and the sound bundle before requesting friends, setting up quests and moving to the
    /// menu scene.
    /// </summary>
    public IEnumerator GoMenuScene()
    {
        // - Scene Loading
        MainGameController.initMainGameScene();
        while (MainGameController._isInitingMainGameScene)
        {
            yield return new WaitForEndOfFrame();
        }

        var sceneLoading = SceneLoading.Show();
        yield return new WaitForEndOfFrame();

        // - Clear sound
        SoundManger.Instance.UnloadAll();

        BundleManager.GetInstance().UnloadAll();
        Resources.UnloadUnusedAssets();
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();
        yield return sceneLoading.StartCoroutine(sceneLoading.CheckDownload());
        yield return StartCoroutine(SoundManger.Instance.LoadSoundBundle());

        APIBattleFriends.Share.RequestList();
        MainGameController.initQuestSettings();
        MainGameController.NextMenuScene();
    }

    public void OnClick_RandomName()
    {
        inputName.value = randomName.GetName();

        // - Determine alert visible
        onNameInputChanged(inputName);
    }

    /// <summary>
    /// Fades the cover alpha from a to b over dur seconds of Time.time, one step per frame end,
    /// then sets b exactly. With a=1, b=0 and dur=1, alpha is about 0.5 after half a second. With
    /// dur at or below zero the loop is skipped and alpha jumps to b.
    /// </summary>
    IEnumerator Cover(Color color, float a, float b, float dur = 0.5f)
    {
        cover.color = color;
        cover.alpha = a;
        var wait = new WaitForEndOfFrame();

        var start = Time.time;
        var end = start + dur;
        var t = 0f;

        while (Time.time < end)
        {
            t = Mathf.InverseLerp(start, end, Time.time);
            cover.alpha = Mathf.Lerp(a, b, t);
            yield return wait;
        }
        cover.alpha = b;
    }

    public void OnClick_Skip()
    {
        clickedSkip = true;
        if (present != null)
        {
            StartCoroutine(SkipPresent());
        }

        if (opening != null)
        {
            StartCoroutine(SkipOpening());
        }
    }

    /// <summary>
    /// Uses prefabPresent as set in the Inspector. Otherwise it loads the prefab from the present
    /// bundle and keeps that bundle in the shared field. With no prefab from either source, present
    /// stays null and no movie is shown.
    /// </summary>
    void LoadPresent()
    {
        if (prefabPresent == null)
        {
            string bundleFilePath = Config.PersistentAssetsDirectory + "/movie/present.unity3d";
            bundle = AssetsManager.LoadBundle(bundleFilePath);

            if (bundle != null)
            {
                prefabPresent = bundle.LoadAsset<GameObject>("Present.prefab");
            }
        }

        if (prefabPresent != null)
        {
            var instance = Instantiate(prefabPresent);
            instance.transform.parent = screen;
            instance.transform.Reset();

            present = instance.GetComponent<MoviePresent>();
            present.cover = cover;

            // - Preprocess for shader 
            Utility.ResetSpineShader(instance, "Spine/Skeleton");

            // - Overwrite onSkip
            present.spine.state.End += delegate (Spine.AnimationState state, int trackIndex)
            {
                // SkipPresent runs both when the Spine state raises End and from OnClick_Skip, and
                // its null checks let a repeated run skip teardown that is already done.
                StartCoroutine(SkipPresent());
            };

            movieCover.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 播完第一段
    /// </summary>
    IEnumerator SkipPresent()
    {
        if (present != null)
        {
            present.SkipToEnd();
        }

        yield return StartCoroutine(Cover(Color.black, 0, 1f, 0.5f));

        if (present != null)
        {
            DestroyImmediate(present.gameObject);
            present = null;
        }
        if (bundle != null)
        {
            bundle.Unload(true);
            bundle = null;
        }
        // - Remain black-screen 
        movieCover.gameObject.SetActive(false);
        touchBlocker.gameObject.SetActive(false);

        clickedSkip = false;
        yield return StartCoroutine(Cover(Color.black, 1f, 0f, 0.5f));
    }

    /// <summary>
    /// Follows the same loading path as LoadPresent, but for the opening movie. It writes to the
    /// same bundle field, replacing any reference still held there. Without an opening prefab it
    /// goes straight to SkipOpening.
    /// </summary>
    void LoadOpening()
    {
        if (prefabOpening == null)
        {
            string bundleFilePath = Config.PersistentAssetsDirectory + "/movie/opening.unity3d";
            bundle = AssetsManager.LoadBundle(bundleFilePath);

            if (bundle != null)
            {
                prefabOpening = bundle.LoadAsset<GameObject>("Opening.prefab");
            }
        }

        if (prefabOpening != null)
        {
            var instance = Instantiate(prefabOpening);
            instance.transform.parent = screen;
            instance.transform.Reset();

            opening = instance.GetComponent<MovieOpening>();
            opening.cover = cover;

            // - Preprocess for shader 
            Utility.ResetSpineShader(instance, "Spine/Skeleton");

            movieCover.gameObject.SetActive(true);
        }
        else
        {
            StartCoroutine(SkipOpening());
        }
    }
    /// <summary>
    /// Play Manga movie. (Finish Character name)
    /// </summary>
    IEnumerator PlayOpening()
    {
        // - Bgm
        SoundManger.StopBackgroundMusic();

        yield return StartCoroutine(Cover(Color.black, 0f, 1f, 1f));

        // - Bundle
        LoadOpening();
        if (opening != null)
        {
            yield return StartCoroutine(opening.PlayManga());
            yield return StartCoroutine(SkipOpening());
        }
        else
        {
            yield return StartCoroutine(SkipOpening());
        }
    }

    /// <summary>
    /// Tears down the opening and its bundle if they are present, then runs GoMenuScene to the end.
    /// Within this class it is the only caller of GoMenuScene.
    /// </summary>
    IEnumerator SkipOpening()
    {
        if (opening != null)
        {
            opening.SkipToEnd();

            DestroyImmediate(opening.gameObject);
            opening = null;
        }
        if (bundle != null)
        {
            bundle.Unload(true);
            bundle = null;
        }

        yield return StartCoroutine(GoMenuScene());
    }
}
