/*
 * Schedules and cancels local device notifications through the UTNotifications manager for AP
 * refill, daily login and boss reminders, free draws, expedition and exploration ends, and death
 * match starts. NotificationManager is a lazily created component that persists across scene loads
 * and, on Start, schedules the login, boss and free-draw reminders. The static NM methods do the
 * work. Each NM method that schedules cancels its identifier first, so an earlier notification
 * with that identifier is removed before the new one is queued. Most return early when their
 * Config switch is off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UTNotifications;

public class NotificationManager : MonoBehaviour
{
	private static NotificationManager _Ptr = null;

	/// <summary>
	/// Reuses a scene object named Notification when one exists and creates one only otherwise.
	/// AddMissingComponent returns the component already on that object instead of adding a second
	/// one.
	/// </summary>
	public static NotificationManager Instance {
		get {
			if (_Ptr == null) {
				var go = GameObject.Find ("Notification");
               	if( go == null )
               	{
               		go = new GameObject("Notification");
               	}
                _Ptr = NGUITools.AddMissingComponent<NotificationManager> (go);
			}
			return  _Ptr;
		}
	}

	//Proxy
	public static UTNotifications.Manager UINM {
		get {
			return UTNotifications.Manager.Instance;
		}
	}
	
	#region Type
	/// <summary>
	/// These values double as notification identifiers. Login uses 11..17 at noon and 32..38 in the
	/// evening, and boss 21..27, so each run of seven must stay contiguous.
	/// </summary>
	public enum NotifyType
	{
		AP = 1,
		FreeDraw = 5,
		FreeDrawNext1 = 6,
		FreeDrawNext2 = 7,
		CallLoginDay1 = 11,
		CallLoginDay2 = 12,
		CallLoginDay3 = 13,
		CallLoginDay4 = 14,
		CallLoginDay5 = 15,
		CallLoginDay6 = 16,
		CallLoginDay7 = 17,
		CallBossDay1 = 21,
		CallBossDay2 = 22,
		CallBossDay3 = 23,
		CallBossDay4 = 24,
		CallBossDay5 = 25,
		CallBossDay6 = 26,
		CallBossDay7 = 27,
		ExpeditionEnd = 28,
		ExploreEnd = 29,
		DeathMatchTrial = 30,
		DeathMatchClassic = 31,
		CallLoginEveningDay1 = 32,
		CallLoginEveningDay2 = 33,
		CallLoginEveningDay3 = 34,
		CallLoginEveningDay4 = 35,
		CallLoginEveningDay5 = 36,
		CallLoginEveningDay6 = 37,
		CallLoginEveningDay7 = 38,
	}

	#endregion

	public List<InGameNotification> notices = new List<InGameNotification> ();

	public float nextTime = float.PositiveInfinity;

	// Use this for initialization
	void Start ()
	{
		DontDestroyOnLoad (this.gameObject);
		// The name is set before the NM calls because each of them reads Instance, which looks the
		// object up by this name. If this component sat on an object with another name, a second
		// Notification object would be created.
		name = "Notification";
		NM.ScheduleDailyLogin ();
		NM.ScheduleDailyBoss ();
		NM.ScheduleFreeDraw();
	}

}


public class InGameNotification
{
	public long time;
	public NotificationManager.NotifyType type = NotificationManager.NotifyType.AP;
}


public static class NM
{
	/// <summary>
	/// Holds the AP amount the last reminder was scheduled for. The -1 start value means no
	/// reminder has been scheduled yet.
	/// </summary>
	public static int lastAP = -1;

	public static void ScheduleAP ()
	{
		var playerData = MainGameController.RunningGame.playerInfo;
		if (Config.Notification_FULL_AP == false)
			return;
		// Repeat calls with an unchanged AP amount keep the existing reminder, and a full bar
		// needs none.
		if (lastAP == playerData.APAmount)
			return;
		if (playerData.APAmount >= playerData.APMaxLimit)
			return;

		long now = GameTime.Instance.ServerUnixForCountDown;

		long past = now - playerData.APLastTime;
		int del = playerData.APMaxLimit - playerData.APAmount;
		// Seconds until full, minus time already elapsed since the last regen tick. Example: 10
		// missing, unit 1, regen time 300 gives 3000, minus 120 past gives 2880. The division is
		// rounded up before the multiply, so a partial regen unit counts as a full one.
		int time = Mathf.CeilToInt ((float)del / ServerSettingManager.Instance.APRegenUnit) * ServerSettingManager.Instance.APRegenTime;
		time -= (int)past;

		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;

		uinm.SetNotificationsEnabled (true);
		NotificationManager.NotifyType type = NotificationManager.NotifyType.AP;

		int identifier = (int)type;
		// Cancelling first replaces any earlier AP reminder rather than queueing a second one with
		// the same identifier.
		uinm.CancelNotification (identifier);
		
		string title = Localization.Get ("apNotifyTitle");
		string body = Localization.Get ("apNotifybody");

		uinm.ScheduleNotification (time, title, body, identifier);
		lastAP = playerData.APAmount;
	}

	public static void ScheduleDailyLogin ()
	{
		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;
		var playerData = MainGameController.RunningGame.playerInfo;

		int identifier = (int)NotificationManager.NotifyType.CallLoginDay1;

		// Both the noon and the evening runs are cleared before the setting check, so turning the
		// setting off also removes reminders already queued.
		for (int i = 0; i < 7; i++) {
			uinm.CancelNotification (identifier + i);
			uinm.CancelNotification ((int)NotificationManager.NotifyType.CallLoginEveningDay1 + i);
		}

		if (Config.Notification_DAILY_LOGIN == false)
			return;

		var midnight = GameTime.Instance.ServerMidnight;
		var now = GameTime.Instance.ServerTime;

		System.TimeSpan sTime = System.TimeSpan.FromMinutes (5);

		for (int i = 0; i < Config.noticeDays; i++) {
			string title = Localization.Get ("DailyNotificationTitle");
			string body = Localization.Get ("DailyNotificationBody");

			// The target is noon on day i, half a day after server midnight. If now is 11:58 on
			// day 0, the first target is only 2 minutes ahead, below the 5-minute floor, so day 0
			// is skipped and the first reminder falls on the next noon. Past targets give a
			// negative span and are skipped as well.
			var target = midnight.AddDays (i + 0.5f);
			var del = target.Subtract (now);
			if (del.CompareTo (sTime) >= 0)
				uinm.ScheduleNotification (target, title, body, identifier + i);
		}
	
		// A second evening reminder at 18:00 (0.75 day) uses identifiers starting at
		// CallLoginEveningDay1, apart from the noon identifiers.
		int identifierPlus = (int)NotificationManager.NotifyType.CallLoginEveningDay1;

		for (int i = 0; i < Config.noticeDays; i++) {
			string title = Localization.Get ("DailyNotificationTitle");
			string body = Localization.Get ("DailyNotificationBody");

			DateTime target = midnight.AddDays (i + 0.75f);
			var del = target.Subtract (now);
			if (del.CompareTo (sTime) >= 0)
				uinm.ScheduleNotification (target, title, body, identifierPlus + i);
		}
	}

	public static void ScheduleDailyBoss ()
	{
		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;
		var playerData = MainGameController.RunningGame.playerInfo;
		
		int identifier = (int)NotificationManager.NotifyType.CallBossDay1;

		for (int i = 0; i < 7; i++) {
			uinm.CancelNotification (identifier + i);
		}
		
		if (Config.Notification_GUILD_BOSS == false)
			return;

		// Boss reminders use the device's local date and clock rather than GameTime. They fire at
		// 21:00 (0.875 day) on each of the next Config.noticeDays days, with the same 5-minute
		// floor as the login reminders.
		var midnight = DateTime.Today;
		var now = DateTime.Now;

		System.TimeSpan sTime = System.TimeSpan.FromMinutes (5);

		for (int i = 0; i < Config.noticeDays; i++) {
			string title = Localization.Get ("BossNotificationTitle");
			string body = Localization.Get ("BossNotificationBody");

			DateTime target = midnight.AddDays (i + 0.875f);
			var del = target.Subtract (now);
			if (del.CompareTo (sTime) >= 0)
				uinm.ScheduleNotification (target, title, body, identifier + i);
		}
	}

	public static void ScheduleFreeDraw ()
	{
		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;
		var playerData = MainGameController.RunningGame.playerInfo;

		int identifier = (int)NotificationManager.NotifyType.FreeDraw;

		// The cancel runs before the setting check, so disabling free-draw reminders also clears a
		// pending one.
		uinm.CancelNotification (identifier);

		if (Config.Notification_FREE_GACHA == false)
			return;
		long time = playerData.CanFreeDraw ? GameTime.Instance.ServerUnixForCountDown : playerData.NextFreeDraw;


		string title = Localization.Get ("FreeDrawNotificationTitle");
		string body = Localization.Get ("FreeDrawNotificationBody");

		// This is the delay in seconds from the server countdown clock to NextFreeDraw, truncated
		// to int for the delay overload.
		long delTime = playerData.NextFreeDraw - GameTime.Instance.ServerUnixForCountDown;

		uinm.ScheduleNotification ((int)delTime, title, body, identifier);

	
	
	}

	public static void ScheduleExpeditonEnd ()
	{
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		if (Config.Notification_END_EXPEDITION == false)
			return;
		// An expedition that is already over needs no reminder. The check uses the same server
		// countdown clock as the delay below.
		if (playerData.ExpeditionRecord.endTime <= GameTime.Instance.ServerUnixForCountDown)
			return;

		var time = Mathf.CeilToInt (playerData.ExpeditionRecord.endTime - GameTime.Instance.ServerUnixForCountDown);
		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;
		int identifier = (int)NotificationManager.NotifyType.ExpeditionEnd;

		uinm.CancelNotification (identifier);

		string title = Localization.Get ("expeditonNotifyTitle");
		string body = Localization.Get ("expeditonNotifyBody");
		if (time > 0)
			uinm.ScheduleNotification (time, title, body, identifier);
	}
	
	public static void ScheduleExpeditonCancel ()
	{
		// While the setting is off this returns without cancelling anything.
		if (Config.Notification_END_EXPEDITION == false)
			return;
		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;
		int identifier = (int)NotificationManager.NotifyType.ExpeditionEnd;
		uinm.CancelNotification (identifier);
	}

	public static void ScheduleExplore ()
	{
		if (Config.Notification_END_EXPLORE == false)
			return;
		var playerData = MainGameController.RunningGame.playerInfo;
		long now = GameTime.Instance.ServerUnixForCountDown;
		var arr = MainGameController.RunningGame.dict_PlayerExploreQuest.Values.ToList ();

		// min holds the shortest remaining time across running quests, with 0 meaning none was
		// found. Quests with an end_time of 0 or 1 are ignored, as are finished ones. Example:
		// quests ending 600 and 120 seconds from now give a min of 120, so a single reminder
		// covers whichever finishes first.
		int min = 0;
		foreach (var q in arr) {
			if (q.end_time > 1) {
				if (now < q.end_time) {
					long time = q.end_time - now;
					if (min == 0 || time < min)
						min = (int)time;
				}
			}
		}

		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;
		int identifier = (int)NotificationManager.NotifyType.ExploreEnd;
		// The cancel runs before the min check, so with no running quest the old reminder is
		// removed and nothing new is queued.
		uinm.CancelNotification (identifier);
		if (min > 0) {
			string title = Localization.Get ("exploreNotifyTitle");
			string body = Localization.Get ("exploreNotifybody");
			uinm.ScheduleNotification (min, title, body, identifier);
		}
	}

	public static void ScheduleDeathMatch ()
	{
		var playerData = MainGameController.RunningGame.playerInfo;
		var deathMatch = DeathMatchManager.instance;
		// While the death match is closed, neither reminder is cancelled or scheduled.
		if (!deathMatch.IsOpen)
			return;
		DateTime now = GameTime.Instance.ServerTime;

		int sec = 0;

		var mgr = NotificationManager.Instance;
		var uinm = NotificationManager.UINM;
		int identifier = (int)NotificationManager.NotifyType.DeathMatchTrial;
		uinm.CancelNotification (identifier);
		string title = Localization.Get ("DeathMatch");
		string body = Localization.Get ("DeathMatchNotifyBody_1");
		// The DeathMatchTrial identifier fires at classicStartTime with body 1. The
		// DeathMatchClassic identifier below fires at final32PrepareTime with body 2. Both share
		// the DeathMatch title.
		var del = deathMatch.classicStartTime - now;
		sec = (int)del.TotalSeconds;
		uinm.ScheduleNotification (sec, title, body, identifier);

		identifier = (int)NotificationManager.NotifyType.DeathMatchClassic;
		uinm.CancelNotification (identifier);
		sec = (int)(deathMatch.final32PrepareTime - now).TotalSeconds;
		body = Localization.Get ("DeathMatchNotifyBody_2");
		uinm.ScheduleNotification (sec, title, body, identifier);
	}
}
