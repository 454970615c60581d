/*
 * Shows guilds the player can join. Start fetches the recommended list, and the refresh and search
 * buttons fetch again, at most once per five seconds unless the search text changes. Each
 * successful response resets the pending-application list in GuildDataManager and replaces every
 * grid cell with a new GuildCell built from the imported guild data. It then sets the title for
 * search or recommended mode and shows or hides a no-guild label. A failed request only hides the
 * loader and updates that label.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class JoinGuildPage : MonoBehaviour
{
    [SerializeField]
    protected UIGrid _guildListGrid;

    [SerializeField]
    protected GameObject _guildCellPerfab;

    [SerializeField]
    protected UIInput _keywordInput;

    [SerializeField]
    protected UILabel _titleLabel;

    protected UILabel lb_noguild;

    public float lastRefresh=0;
    public string lastSearch = string.Empty;

    protected List<GuildCell> _guildList = new List<GuildCell>();

    void Start()
    {
       getGuildList();
    }

    void Update()
    {
    }

    public void RefreshGuildList()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // CompareTo(5) > 0 means more than five seconds have passed since the last fetch. With
        // lastRefresh at 0, a press at Time.time 3 is ignored. Refreshing also clears the search
        // text, so the list goes back to recommendations.
        if ((Time.time - lastRefresh).CompareTo(5) > 0)
        {
            lastRefresh = Time.time;
            _keywordInput.value = lastSearch = string.Empty;
            getGuildList();
        }
    }

    public void SearchGuildList()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // A different search text goes through at once, while repeating the same text waits out
        // the five seconds. An empty text is sent as no keyword and returns the recommended list.
        if (lastSearch != _keywordInput.value || (Time.time - lastRefresh).CompareTo(5) > 0)
        {
            lastRefresh = Time.time;
            lastSearch = _keywordInput.value;
            getGuildList(lastSearch);
        }
    }

    protected void getGuildList(string keyword = null)
    {
        Utility.showLoadingIndicator(false);

        APIRequest request;

        // Only a non-empty keyword adds the guild_name query; null and empty both request the
        // unfiltered list.
        if (keyword != null && keyword.Length > 0)
        {
            Hashtable query = new Hashtable();
            query.Add("guild_name", keyword);
            request = new APIRequest(APIPath.FindGuilds, NetworkHandler.HTTP_METHOD_GET, query);
        }
        else
            request = new APIRequest(APIPath.FindGuilds, NetworkHandler.HTTP_METHOD_GET);

        APIRequester.Instance.SendAPIRequestWithResponse(request,
            delegate(JSONNode responseJSONNode)
            {
                Utility.hideHalfLoadingIndicator();

                // The pending list is cleared before it is refilled, so guilds missing from
                // pending_guild_ids are no longer marked pending.
                GuildDataManager.Manager.ClearPendingList();
                if (responseJSONNode["pending_guild_ids"] != null)
                {
                    foreach (JSONNode pending in responseJSONNode["pending_guild_ids"].AsArray)
                        GuildDataManager.Manager.AddPendingGuild(pending["guild_id"].Value);
                }

                // Without a guild_list key the grid and title are left as they were.
                if (responseJSONNode["guild_list"] != null)
                {
                    //destroy old gameobjects first
                    for (int i = _guildListGrid.gameObject.transform.childCount - 1; i >= 0; i--)
                    {
                        Transform t = _guildListGrid.gameObject.transform.GetChild(i);
                        t.parent = null;
                        UnityEngine.Object.Destroy(t.gameObject);
                    }

                    _guildListGrid.enabled = true;
                    _guildListGrid.Reposition();
                    _guildList.Clear();
                    GuildDataManager.Manager.ClearGuildData();

                    // With no prefab set, the grid ends up empty, _guildList stays empty and the
                    // no-guild label shows.
                    if (_guildCellPerfab != null)
                    {
                        int size = 0;
                        foreach (JSONNode guildNode in responseJSONNode["guild_list"].AsArray)
                        {
                            GameObject guildCellObj = (GameObject)GameObject.Instantiate(_guildCellPerfab);
                            GuildCell guildCell = guildCellObj.GetComponent<GuildCell>();

                            guildCell.ImportGuildData(GuildDataManager.Manager.ImportGuildData(guildNode));
                            guildCell.transform.parent = this._guildListGrid.transform;
                            // Each cell copies the grid's local scale and starts at zero, leaving
                            // placement to Reposition.
                            guildCell.transform.localScale = this._guildListGrid.transform.localScale;
                            guildCell.transform.localPosition = Vector3.zero;

                            this._guildList.Add(guildCell);
                            size++;
                        }

                        Utility.InsertGridBottomInsetObject(_guildListGrid);
                        _guildListGrid.enabled = true;
                        _guildListGrid.Reposition();

                        // SpringPanel animates the grid's parent toward local position (0, -13, 0)
                        // with strength 10.
                        SpringPanel.Begin(this._guildListGrid.transform.parent.gameObject, new Vector3(0, -13, 0), 10);
                    }

                    if (keyword != null && keyword.Length > 0)
                    {
                        _titleLabel.text = Localization.Get("searchGuildResult");
                    }
                    else
                    {
                        _titleLabel.text = Localization.Get("recommendedGuild");
                    }

                    NoSearchResult();
                }
            }, delegate(WWW www, APIError apiError)
            {
                // On failure _guildList keeps its old cells, so the label reflects the previous
                // result.
                Utility.hideHalfLoadingIndicator();
                NoSearchResult();
            },
            timeout: 10
        );
    }

    /// <summary>
    /// The label is created on first need as a widget on this object, then restyled and shown on
    /// each empty result. It is hidden whenever the list has cells.
    /// </summary>
    private void NoSearchResult()
    {
        if (_guildList == null)
        {
            return;
        }

        if (_guildList.Count == 0)
        {
            if (lb_noguild == null)
            {
                lb_noguild = this.gameObject.AddWidget<UILabel>();
            }
            lb_noguild.gameObject.SetActive(true);
            lb_noguild.transform.localPosition = new Vector3(0, -180, 0);
            lb_noguild.applyGradient = false;
            lb_noguild.effectStyle = UILabel.Effect.Outline;
            lb_noguild.width = 450;
            lb_noguild.height = 80;
            lb_noguild.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
            lb_noguild.fontSize = 30;
            lb_noguild.text = Localization.Get("no_guild");
            lb_noguild.alpha = 0.8f;
        }
        else if (_guildList.Count != 0)
        {
            if (lb_noguild != null)
            {
                lb_noguild.gameObject.SetActive(false);
            }
        }
    }
}
