/*
 * Shows either search results or suggested players in one scroll list. loadFdList picks the
 * request by the input text: non-empty text sends a search with q, and empty text asks for
 * suggestions. It also updates the tab label to match. Each user_list entry with a leader pet
 * becomes TeamateData, and the list is sorted by newest login and pushed to the scroll module. An
 * empty result shows a reusable label. Start loads once, and RefreshSuggestList skips its first
 * call so opening the tab doesn't repeat that load.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;

public class SearchFdPanel : FdListBase
{
	[SerializeField]
	protected UIInput _input;
	[SerializeField]
	protected UILabel _tabLabel;

	/// <summary>
	/// Set by InputComfirm only when the text isn't oversize; loadFdList reads _input.value, not
	/// this field.
	/// </summary>
	string _final = string.Empty;

	/// <summary>
	/// Makes RefreshSuggestList skip its first call.
	/// </summary>
	bool first = true;
	UILabel lb_nofriend;

	// Use this for initialization
	void Start ()
	{
		base.Start ();
		_input.label.text = Localization.Get ("searchFrdWatermark");
		loadFdList ();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void OnInputName()
	{
		// Rewrites the text as it is typed, using Config.NameRule.
		_input.value = Config.NameRule(_input.value);
	}
	public void InputComfirm()
	{
		if (!Config.isOverSize (_input.value)) {
			_final = _input.value;
		}
	}

	public void OnSearchBtnTapped()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		loadFdList ();
	}
	
	public void RefreshSuggestList()
	{
		if (!first) {
			loadFdList ();
		}
		else
			first = false;
	}

	protected override void loadFdList()
	{
		Utility.showLoadingIndicator (false, 0.5f);
		APIRequest seListRequest;
		// Any non-empty text, even spaces, selects search.
		if(_input.value.Length > 0)
		{
			_tabLabel.text = Localization.Get("searchFrd");
			Hashtable seParam = new Hashtable ();
			seParam.Add ("q", _input.value);
			 seListRequest= new APIRequest (APIPath.SearchFriend, NetworkHandler.HTTP_METHOD_GET, seParam);
		}else
		{
			_tabLabel.text = Localization.Get("suggestedFrd");

			seListRequest = new APIRequest (APIPath.SuggestFdList, NetworkHandler.HTTP_METHOD_GET, null);
		}
		APIRequester.Instance.SendAPIRequestWithResponse (seListRequest, delegate(JSONNode responseJSONNode) {


			Utility.hideHalfLoadingIndicator();

			// A response without user_list leaves the list unchanged.
			if(responseJSONNode ["user_list"] != null)
			{
				Utility.Trace("[Friend List] - " + responseJSONNode ["user_list"].AsArray.Count);
				onUserListLoaded(responseJSONNode ["user_list"]);
			}
		}, delegate(WWW www, APIError apiError) {
			Utility.hideHalfLoadingIndicator();
		});
	}

	private void onUserListLoaded(JSONNode userListNode)
	{
		List<object> dataList = new List<object>();

		foreach (JSONNode userNode in userListNode.AsArray)
		{
			TeamateData teamData = PlayerDataManager.Manager.AddPlayer(userNode);
			if(teamData.LeaderPetData != null)
			{
				object newData = teamData;
				dataList.Add(newData);
			}
		}
		dataList = dataList.OrderByDescending(key => ((TeamateData)key).LastLoginTime).ToList ();

		// Unity cannot start a coroutine on an inactive object, so an inactive panel keeps its old
		// rows.
		if(isActiveAndEnabled)
		{
			StartCoroutine(setupList(dataList));
		}

		// The label shows even when the panel is inactive; it is hidden once results exist.
		if(dataList.Count == 0){
			if(lb_nofriend == null)
				lb_nofriend = NGUITools.AddWidget<UILabel>(this.gameObject);
			lb_nofriend.gameObject.SetActive(true);
			lb_nofriend.applyGradient = false;
			lb_nofriend.effectStyle = UILabel.Effect.Outline;
			lb_nofriend.width = 450;
			lb_nofriend.height = 80;
			lb_nofriend.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
			lb_nofriend.fontSize = 30;
			lb_nofriend.text = Localization.Get("no_friend");
			lb_nofriend.alpha = 0.8f;
		}
		else if(dataList.Count != 0 && lb_nofriend != null)
		{
			lb_nofriend.gameObject.SetActive(false);
		}
	}

	private IEnumerator setupList(List<object> dataList)
	{
		// Strict here: three rows disable drag, while four keep it.
		_scrollModule._scrollView.disableDragIfFits = dataList.Count < 4;
		_scrollModule.SetDataList (dataList, false, 0);
		yield return new WaitForEndOfFrame ();
	}

	protected override void reloadFdListUI()
	{
		// This list is not reloaded; the friend and request lists are flagged for their next
		// RefreshList.
		FdListPanel.RELOAD_FRIEND_LIST = true;
		FdReuestPanel.RELOAD_REQUEST_LIST = true;
	}
}
