/*
 * Shows the player's incoming friend requests, fetched from the server. A static flag set by other
 * panels marks the list stale, and RefreshList reloads only when that flag is set, then clears it.
 * loadFdList turns each entry into TeamateData, records the first entry's create time as the last
 * request time, sorts by login time and hands the list to the scroll module. An empty response
 * shows a label, created once and reused, and clears the grid instead.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FdReuestPanel : FdListBase
{
	/// <summary>
	/// Static so the friend page and search panel can mark the request list stale; RefreshList
	/// reads it and resets it.
	/// </summary>
	public static bool RELOAD_REQUEST_LIST = false;

	/// <summary>
	/// Created on the first empty response and reused after that; hidden again once requests
	/// arrive.
	/// </summary>
	UILabel lb_noRequest;
	public override void Awake()
	{
		base.Awake ();
		_displayCells = 8;
	}

	// Use this for initialization
	public override void Start ()
	{
		base.Start ();
	}

	public void RefreshList()
	{
		// With the flag false, enabling the panel keeps the current rows and sends no request.
		if(RELOAD_REQUEST_LIST)
		{
			loadFdList ();

			RELOAD_REQUEST_LIST = false;
		}
	}

	void OnEnable()
	{
		RefreshList();
		// Opening the request tab clears the nav bar's new-request badge.
		NavBar.Instance.NewFdRequestIcon.gameObject.SetActive (false);
	}

	void OnDisable()
	{
		NavBar.Instance.NewFdRequestIcon.gameObject.SetActive (false);
	}

	protected override void loadFdList()
	{
		Utility.showLoadingIndicator (false, 0.5f);
		APIRequest fdRequestList = new APIRequest (APIPath.FdRequestList, NetworkHandler.HTTP_METHOD_GET, null);
		APIRequester.Instance.SendAPIRequestWithResponse (fdRequestList, delegate(JSONNode responseJSONNode) {

			Utility.hideHalfLoadingIndicator();

			// A response without request_fd_list leaves both the list and the label as they were.
			if(responseJSONNode ["request_fd_list"] != null)
			{
				List<object> dataList = new List<object>();

				if(responseJSONNode ["request_fd_list"].AsArray.Count > 0)
				{
					// The flag is cleared before the LeaderPetData check, so the time comes from
					// the first entry with a leader_pet node, even if that entry is not listed.
					bool bf_setLastRequestTime = true;
					foreach (JSONNode userNode in responseJSONNode ["request_fd_list"].AsArray)
					{
						if(userNode == null || userNode["leader_pet"] == null)
						{
							continue;
						}
						TeamateData teamData = PlayerDataManager.Manager.AddPlayer(userNode);

						if(bf_setLastRequestTime)
						{
							bf_setLastRequestTime = false;
							
							// Falls back to the Unix epoch when create_time is absent; parsed text
							// is tagged Local as is, with no time zone conversion.
							DateTime lastRequestTime = new DateTime(1970, 1, 1, 0, 0, 0);
							string format = "yyyy-MM-dd HH:mm:ss";
							if(userNode ["leader_pet"]["create_time"] != null)
							{
								lastRequestTime = DateTime.SpecifyKind(DateTime.ParseExact(userNode ["leader_pet"]["create_time"].Value, format, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local);
							}
							MainGameController.RunningGame.playerInfo.lastFdRequestTime = lastRequestTime;
							// Saves the raw create_time text rather than the parsed DateTime.
							PlayerPrefs.SetString("lastFdRequestTime", userNode ["leader_pet"]["create_time"].Value);
							PlayerPrefs.Save();
						}
						
						if(teamData.LeaderPetData != null)
						{
							object newData = teamData;
							dataList.Add(newData);
						}
					}
					List<object> tmpList = dataList;
					// Newest login first; the cast holds because only TeamateData objects were
					// added.
					dataList = tmpList.OrderByDescending(key => ((TeamateData)key).LastLoginTime).ToList();

					// Unity cannot start a coroutine on an inactive object, so an inactive panel
					// parses the data but keeps its old rows.
					if(isActiveAndEnabled)
					{
						StartCoroutine(setupList(dataList));
					}
					if(lb_noRequest != null)
					{
						lb_noRequest.gameObject.SetActive(false);
					}
				}else
				{
					if(lb_noRequest == null)
						lb_noRequest = NGUITools.AddWidget<UILabel>(this.gameObject);
					lb_noRequest.gameObject.SetActive(true);
					lb_noRequest.applyGradient = false;
					lb_noRequest.effectStyle = UILabel.Effect.Outline;
					lb_noRequest.width = 450;
					lb_noRequest.height = 80;
					lb_noRequest.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
					lb_noRequest.fontSize = 30;
					lb_noRequest.text = Localization.Get("no_application");
					lb_noRequest.alpha = 0.8f;
					// Clears old rows so they don't show under the empty-list label.
					this._scrollModule.ClearGrid();
				}

			}
		}, delegate(WWW www, APIError apiError) {
			Utility.hideHalfLoadingIndicator();
		});
	}

	protected override void reloadFdListUI()
	{
		loadFdList ();
		// Handling a request can change the friend list, so that list is flagged for reload too.
		FdListPanel.RELOAD_FRIEND_LIST = true;
	}

	private IEnumerator setupList(List<object> dataList)
	{
		// Drag is turned off when four or fewer rows fit, e.g. three requests.
		_scrollModule._scrollView.disableDragIfFits = dataList.Count <= 4;
		_scrollModule.SetDataList (dataList, false, 0);
		// Waits one frame so the newly set data is in place before the rows refresh.
		yield return new WaitForEndOfFrame ();
		_scrollModule.RefreshList ();
	}
}
