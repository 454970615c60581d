using System;
using UnityEngine;

/// <summary>
/// A main page button's red notice sign and its remaining time label.
/// </summary>
public class NotificationObject : MonoBehaviour
{
	public GameObject notificationObject;
	public UILabel remainTimeLabel;

	private Action remainTimeUpdater;

	public void ShowNotification(bool show)
	{
		if (notificationObject != null)
			notificationObject.SetActive(show);
	}

	public void ShowRemainTime(string text)
	{
		if (remainTimeLabel != null)
		{
			remainTimeLabel.gameObject.SetActive(true);
			remainTimeLabel.text = text;
		}
	}

	/// <summary>Runs updater now and then every second, so it can refresh the remaining time.</summary>
	public void ShowRemainTime(Action updater)
	{
		remainTimeUpdater = updater;
		CancelInvoke("UpdateRemainTime");
		UpdateRemainTime();
		InvokeRepeating("UpdateRemainTime", 1f, 1f);
	}

	void UpdateRemainTime()
	{
		if (remainTimeUpdater != null)
			remainTimeUpdater();
	}
}
