// Stand-in for the UTNotifications push plugin: keeps the scheduled local notifications; nothing is shown and no push service is reached.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public class Manager
	{
		public static readonly Manager Instance = new Manager();

		// Raised with (provider, registration id) when a push service registers; none does here.
		public event Action<string, string> OnSendRegistrationId;

		readonly Dictionary<int, KeyValuePair<DateTime, string>> scheduled = new Dictionary<int, KeyValuePair<DateTime, string>>();
		bool enabled;

		public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
		{
			return true;
		}

		public void SetNotificationsEnabled(bool enabled) { this.enabled = enabled; }

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id)
		{
			ScheduleNotification(DateTime.Now.AddSeconds(triggerInSeconds), title, text, id);
		}

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id)
		{
			if (!enabled) return;
			scheduled[id] = new KeyValuePair<DateTime, string>(triggerDateTime, title + ": " + text);
		}

		public void CancelNotification(int id) { scheduled.Remove(id); }

		public void CancelAllNotifications() { scheduled.Clear(); }
	}
}
