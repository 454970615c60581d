/*
 * Slides a chosen stage bar up to a mode panel and back, then starts a battle from that panel
 * after an AP check. Toggle runs the StartIn sequence: MoveToTop lifts the bar while the bar list
 * fades out, then FadeIn slides the mode panel in. MoveOut runs StartOut, which reverses this:
 * FadeOut shrinks and fades the panel, then MoveToOrigin returns the bar and fades the list back
 * in. The flags isToggleing and isShowing let a show start only from the hidden state and a hide
 * only from the shown state. Each sequence keeps the NavBar blocker enabled until it ends.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class StageBattleMode : MonoBehaviour
{
    /// <summary>
    /// Overwritten on every Toggle call, even when the call is otherwise ignored.
    /// </summary>
    public JSONNode SelectBattle;
    [Header("UI")]
    public UIWidget whole;
    public UIWidget modeSingle;
    public UIWidget modeCreate;
    public UIWidget modeQuick;

    /// <summary>
    /// isToggleing is true while a sequence runs; isShowing becomes true at the end of StartIn and
    /// false at the end of StartOut.
    /// </summary>
    public bool isToggleing = false;
    public bool isShowing = false;

    [Header("Stage bar")]
    public GameObject SelectBar;
    public UIWidget barPanel;
    public Transform barTable;
    /// <summary>
    /// World position captured by MoveToTop; MoveToOrigin later sends the bar back here.
    /// </summary>
    public Vector3 barPosition;
    /// <summary>
    /// Reset overwrites this with a different value, so the initializer or inspector value lasts
    /// only until the first Toggle.
    /// </summary>
    public Vector3 topPosition = new Vector3(0f, 0.124405f, 0f);
    public AnimationCurve moveCurve;
    public float moveTime = 0.2f;

    [Header("Coop")]
    public GameObject coopRoomPrefab;
    public CoopCreateRoomPopup createRoomPopup;
    /// <summary>
    /// While non-null, EnterRoom starts nothing new.
    /// </summary>
    public Coroutine coEntering = null;
    public bool fakeCoop = false;

    [Header("In/Out")]
    public float fadeTime = 0.3f;
    /// <summary>
    /// ya and yb are FadeIn's start and end local Y; sa and sb are FadeOut's start and end X/Y
    /// scale.
    /// </summary>
    public float ya = -100f;
    public float yb = -15f;
    public float sa = 1f;
    public float sb = 0.85f;

    /// <summary>
    /// Toggle calls this before every show: it re-enables the bar list at full alpha and
    /// deactivates whole, so Toggle's activeInHierarchy check then passes.
    /// </summary>
    public void Reset()
    {
        isToggleing = false;
        isShowing = false;
        topPosition = new Vector3(0f, 0.167254f, 0f);
        ya = -100f;
        yb = -15f;

        barPanel.gameObject.SetActive(true);
        barTable.gameObject.SetActive(true);
        barPanel.alpha = 1f;

        whole.gameObject.SetActive(false);
    }


    public IEnumerator MoveToTop(GameObject bar)
    {
        // Reparenting takes the bar out of barTable, which StartIn later hides. Toggling active
        // off and on re-runs the bar's OnDisable/OnEnable.
        bar.transform.parent = transform;
        bar.gameObject.SetActive(false);
        bar.gameObject.SetActive(true);

        Vector3 origin = barPosition = bar.transform.position;
        Vector3 end = topPosition;

        WaitForEndOfFrame delay = new WaitForEndOfFrame();
        float startTime = Time.time;
        // With fadeTime 0.3, at 0.15 s the rate is 0.5: barPanel alpha is 0.5 and the bar sits at
        // moveCurve(0.5) along the path.
        float stopTime = startTime + fadeTime;

        while (Time.time < stopTime)
        {
            float rate = Mathf.Clamp01(Mathf.InverseLerp(startTime, stopTime, Time.time));
            barPanel.alpha = 1f - rate;

            rate = moveCurve.Evaluate(rate);
            bar.transform.position = Vector3.Lerp(origin, end, rate);

            yield return delay;
        }

        // The loop stops once Time.time reaches stopTime, so the last frame's rate may be below 1;
        // these lines snap to the final state.
        bar.transform.position = end;
        barPanel.alpha = 0f;
        yield break;
    }

    /// <summary>
    /// Runs in two phases, each fadeTime long: the bar moves linearly with no curve while the list
    /// stays invisible, then the list fades in. The total is twice fadeTime.
    /// </summary>
    public IEnumerator MoveToOrigin(GameObject bar)
    {
        Vector3 start = topPosition;
        Vector3 end = barPosition;
        barPanel.alpha = 0f;

        // NGUI's ParentHasChanged makes the widget re-resolve its parent panel after MoveToTop
        // reparented it.
        bar.GetComponent<UIWidget>().ParentHasChanged();

        barPanel.gameObject.SetActive(true);
        barTable.gameObject.SetActive(true);

        WaitForEndOfFrame delay = new WaitForEndOfFrame();
        float startTime = Time.time;
        float stopTime = startTime + fadeTime;

        while (Time.time < stopTime)
        {
            float rate = Mathf.Clamp01(Mathf.InverseLerp(startTime, stopTime, Time.time));
            bar.transform.position = Vector3.Lerp(start, end, rate);

            yield return delay;
        }

        startTime = Time.time;
        stopTime = startTime + fadeTime;

        while (Time.time < stopTime)
        {
            float rate = Mathf.Clamp01(Mathf.InverseLerp(startTime, stopTime, Time.time));
            barPanel.alpha = rate;

            yield return delay;
        }

        // The bar goes back under barTable and onto its saved position only after both phases.
        bar.transform.parent = barTable;
        bar.transform.position = end;

        barPanel.alpha = 1f;

        yield break;
    }

    /// <summary>
    /// Scale is reset to one because FadeOut leaves it at sb. With the defaults, at rate 0.5 the
    /// local Y is -57.5 and the alpha is 0.5.
    /// </summary>
    public IEnumerator FadeIn()
    {
        Vector3 start = new Vector3(0f, ya, 0f);
        Vector3 end = new Vector3(0f, yb, 0f);

        whole.alpha = 0f;
        whole.transform.localPosition = start;
        whole.transform.localScale = Vector3.one;

        whole.gameObject.SetActive(true);

        WaitForEndOfFrame delay = new WaitForEndOfFrame();
        float startTime = Time.time;
        float stopTime = startTime + fadeTime;

        while (Time.time < stopTime)
        {
            float rate = Mathf.Clamp01(Mathf.InverseLerp(startTime, stopTime, Time.time));

            whole.alpha = rate;
            whole.transform.localPosition = Vector3.Lerp(start, end, rate);

            yield return delay;
        }

        whole.alpha = 1f;
        whole.transform.localPosition = end;

        yield break;
    }

    /// <summary>
    /// With the defaults, the X/Y scale goes from 1 to 0.85, reaching 0.925 halfway, while alpha
    /// goes from 1 to 0. whole ends inactive.
    /// </summary>
    public IEnumerator FadeOut()
    {
        Vector3 start = new Vector3(sa, sa, 1f);
        Vector3 end = new Vector3(sb, sb, 1f);

        whole.alpha = 1f;
        whole.transform.localScale = start;

        WaitForEndOfFrame delay = new WaitForEndOfFrame();
        float startTime = Time.time;
        float stopTime = startTime + fadeTime;

        while (Time.time < stopTime)
        {
            float rate = Mathf.Clamp01(Mathf.InverseLerp(startTime, stopTime, Time.time));

            whole.alpha = 1f - rate;
            whole.transform.localScale = Vector3.Lerp(start, end, rate);

            yield return delay;
        }

        whole.alpha = 0f;
        whole.transform.localScale = end;

        whole.gameObject.SetActive(false);

        yield break;
    }

    /// <summary>
    /// Does nothing beyond storing battleNode while a sequence runs or the panel is shown.
    /// </summary>
    internal void Toggle(GameObject bar, JSONNode battleNode)
    {
        SelectBattle = battleNode;
        if (!isToggleing && !isShowing)
        {
            Reset();
            isToggleing = true;

            SelectBar = bar;

            // Cancels any coroutine still running on this component before the new sequence
            // starts.
            StopAllCoroutines();

            if (!whole.gameObject.activeInHierarchy)
                StartCoroutine(StartIn(bar));
        }
    }

    /// <summary>
    /// Acts only when the panel is shown and idle, and uses the bar stored by Toggle.
    /// </summary>
    internal void MoveOut()
    {
        if (SelectBar != null && !isToggleing && isShowing)
        {
            isToggleing = true;
            StopAllCoroutines();
            StartCoroutine(StartOut(SelectBar));
        }
    }

    IEnumerator StartIn(GameObject bar)
    {
        NavBar.Instance.EnableBlocker();
        yield return StartCoroutine(MoveToTop(bar));
        yield return StartCoroutine(FadeIn());
        // The bar list is hidden only after the panel has fully appeared.
        barPanel.gameObject.SetActive(false);
        barTable.gameObject.SetActive(false);
        isToggleing = false;
        fakeCoop = false;
        SetTutoral();
        // isShowing is set last, so MoveOut cannot start mid-transition.
        isShowing = true;
        NavBar.Instance.DisableBlocker();
    }

    /// <summary>
    /// Mirrors StartIn in reverse order; both flags clear only after the bar is back.
    /// </summary>
    IEnumerator StartOut(GameObject bar)
    {
        NavBar.Instance.EnableBlocker();
        yield return StartCoroutine(FadeOut());
        yield return StartCoroutine(MoveToOrigin(bar));

        isToggleing = false;
        isShowing = false;
        NavBar.Instance.DisableBlocker();
    }

    void SetTutoral()
    {
    }

    public void OnClick_Single()
    {
        // The battle comes from the BattleSelectionCell on the bar stored by Toggle.
        PlayerData me = MainGameController.RunningGame.playerInfo;
        StageSelectionLayer select = GetComponentInParent<StageSelectionLayer>();

        GameEngine_Battle.BattleObject bObj = SelectBar.GetComponent<BattleSelectionCell>().BattleObj;
        int needAP = bObj.Meta.ApCost;

        // AddMissingComponent reuses an existing CheckAPBeforeBattle on this object rather than
        // adding a second one.
        CheckAPBeforeBattle checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
        checkAP.CheckAP(needAP, delegate()
       {
           // The callback proceeds only when AP is at least the battle's cost.
           if (me.APAmount >= needAP)
           {
               if (MainGameController.RunningGame.playerInfo.IsExpedition && bObj.ChapterId != "997" && bObj.ChapterId != "998") // special chapter that are not expedition mission
               {
                   APIRequest req = new APIRequest(APIPath.GetExpeditionRecord, NetworkHandler.HTTP_METHOD_GET);
                   // request
                   Utility.showLoadingIndicator(false, 0.5f);
                   APIRequester.Instance.SendAPIRequestWithResponse(req, delegate(JSONNode responseJSONNode)
                       {
                           Utility.hideHalfLoadingIndicator();
                           // If the response has no expedition_record, nothing happens beyond
                           // hiding the indicator.
                           if (responseJSONNode["expedition_record"] != null)
                           {
                               JSONNode campaignJSON = responseJSONNode["expedition_record"];
                               ExpeditionData expedition = new ExpeditionData(campaignJSON);
                               // A finished expedition shows nothing; any other status opens the
                               // status popup.
                               if (expedition.status == ExpeditionStatus.FINISHED) // finish state
                               {
                                   return;
                               }
                               GameObject expeditionPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Expedition/ExpeditionStatusPopupPage") as GameObject, false);
                                if (expeditionPage.GetComponent<ExpeditionStatusPopupPage>()!=null) {
                                    ExpeditionStatusPopupPage statusScript = expeditionPage.GetComponent<ExpeditionStatusPopupPage>();
                                    statusScript.SetupExpedition(expedition);
                                }
                           }

                       }, delegate(WWW www, APIError apiError)
                       {
                           // On failure, only the loading indicator is hidden.
                           Utility.hideHalfLoadingIndicator();
                       }
                    );
               }
               else
               {
                   // Marks the battle as a non-coop single play before StageSelectionLayer enters
                   // it.
                   bObj.IsCoopBattle = false;
                   bObj.coopSinglePlay = true;
                   select.enterBattle(bObj);
               }
           }
       }
       );

    }

    public void OnClick_CreateRoom()
    {
    }

    public void OnClick_QuickJoin()
    {
        GameEngine_Battle.BattleObject bObj = SelectBar.GetComponent<BattleSelectionCell>().BattleObj;
        PlayerData me = MainGameController.RunningGame.playerInfo;

        int needAP = bObj.Meta.ApCost;
        CheckAPBeforeBattle checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
        // Same AP gate as OnClick_Single; on success it shows the indicator and starts QuickJoin.
        checkAP.CheckAP(needAP, delegate()
       {
           if (me.APAmount >= needAP)
           {
               Utility.showLoadingIndicator(false, 0f);
               StartCoroutine(QuickJoin());
           }
       }
       );
    }

    public IEnumerator QuickJoin()
    {
        yield break;
    }

    /// <summary>
    /// The stored coroutine handle blocks repeated calls while an entry is in progress.
    /// </summary>
    public void EnterRoom(JSONNode room, bool owner, string pass = "", bool nearPlayer = false)
    {
        if (coEntering == null)
        {
            Utility.showLoadingIndicator(false, 0.5f);
            coEntering = StartCoroutine(SocketAndEnter(room, owner, pass, nearPlayer));
        }
    }

    public IEnumerator SocketAndEnter(JSONNode room, bool owner, string pass, bool nearPlayer)
    {
        yield break;
    }
}
