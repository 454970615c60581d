// Stand-in for the UTNotifications push plugin: nothing is scheduled or shown and no push service is reached.
using System;

namespace UTNotifications
{
	public class Manager
	{
		public static readonly Manager Instance = new Manager();

		// Raised with (provider, registration id) when a push service registers; none does here.
		public event Action<string, string> OnSendRegistrationId;

		public void Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId) { }

		public void SetNotificationsEnabled(bool enabled) { }

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id) { }

		public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id) { }

		public void CancelNotification(int id) { }

		public void CancelAllNotifications() { }
	}
}
