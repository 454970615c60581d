using System;
using UnityEngine;

/// <summary>
/// The main page's online reward button: the event it claims, its claim window timing and the
/// time label, with the rebuild callback the page gives it.
/// </summary>
public class OnlineRewardBtn : MonoBehaviour
{
	public UILabel LabelTime;
	public NotificationObject notificationObject;

	public string eventId;
	public long openTime;
	public long intervalTime;
	public OnlineRewardEventStatus status;

	/// <summary>Redraws the button for a status; gives the end time of the current window.</summary>
	public Func<GameObject, OnlineEventStatus, float> updateCallback;
}
