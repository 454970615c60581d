/// <summary>
/// Shows notification toggles loaded from Config and records the states of switchButtonList at
/// start. On close it saves the named switches back to Config if any listed switch changed. After
/// saving, it cancels already scheduled local notifications for each category that is now turned
/// off; turning a category on schedules nothing here. Start must run before close, since oldSetting
/// is created there.
/// </summary>
public class PushNotificationPopupPage : PopupPageContainer
{
	public SwitchButton _apSwitch;

	public SwitchButton _dailyLoginSwitch;

	public SwitchButton _dailyBossSwitch;

	public SwitchButton _freeDrawSwitch;

	public SwitchButton _fdCoopRoomSwitch;

	public SwitchButton _guildCoopRoomSwitch;

	public SwitchButton _skillConfirmSwitch;

	public SwitchButton _expeditonSwitch;

	public SwitchButton _exploreSwitch;

	/// <summary>
	/// Inspector-assigned list used for the change sound and for change detection; a switch outside
	/// this list can't trigger a save, though its value is written when a listed one does.
	/// </summary>
	public SwitchButton[] switchButtonList;

	public UIGrid itemListGrid;

	public UnityEngine.GameObject dailyBossOption;

	private bool[] oldSetting;

	private void Start()
	{
		base.Start();
		_apSwitch.SetOn(Config.Notification_FULL_AP, false);
		_dailyLoginSwitch.SetOn(Config.Notification_DAILY_LOGIN, false);
		_dailyBossSwitch.SetOn(Config.Notification_GUILD_BOSS, false);
		_freeDrawSwitch.SetOn(Config.Notification_FREE_GACHA, false);
		_fdCoopRoomSwitch.SetOn(Config.Notification_COOP_FD, false);
		_expeditonSwitch.SetOn(Config.Notification_END_EXPEDITION, false);
		_exploreSwitch.SetOn(Config.Notification_END_EXPLORE, false);
		// The record is taken after the SetOn calls, so it holds the Config values and not the
		// prefab defaults.
		oldSetting = new bool[switchButtonList.Length];
		for (int i = 0; i < switchButtonList.Length; i++)
		{
			switchButtonList[i].OnValueChanged = OnSwitchValueChanged;
			oldSetting[i] = switchButtonList[i].On;
		}
		onCloseDelegate = delegate
		{
			OnCloseCallBack();
		};
	}

	public void OnSwitchValueChanged(SwitchButton sender)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
	}

	public void OnCloseCallBack()
	{
		bool changed = false;
		// Stops at the first difference; one changed switch is enough to write every named
		// setting.
		for (int i = 0; i < oldSetting.Length; i++)
		{
			if (oldSetting[i] != switchButtonList[i].On)
			{
				changed = true;
				break;
			}
		}
		if (changed)
		{
			Config.Notification_FULL_AP = _apSwitch.On;
			Config.Notification_DAILY_LOGIN = _dailyLoginSwitch.On;
			Config.Notification_GUILD_BOSS = _dailyBossSwitch.On;
			Config.Notification_FREE_GACHA = _freeDrawSwitch.On;
			Config.Notification_COOP_FD = _fdCoopRoomSwitch.On;
			Config.Notification_END_EXPEDITION = _expeditonSwitch.On;
			Config.Notification_END_EXPLORE = _exploreSwitch.On;
			Config.saveCurrentSetting();
			ClearNotification();
		}
	}

	/// <summary>
	/// Notification IDs come in blocks: 1 for full AP, 11 to 17 and 32 to 38 for daily login, 21 to
	/// 27 for guild boss, 5 to 7 for free draw, and 28 for expedition.
	/// </summary>
	public void ClearNotification()
	{
		NotificationManager instance = NotificationManager.Instance;
		UTNotifications.Manager uINM = NotificationManager.UINM;
		if (!Config.Notification_FULL_AP)
		{
			int iD = (int)NotificationManager.NotifyType.AP;
			uINM.CancelNotification(iD);
		}
		if (!Config.Notification_DAILY_LOGIN)
		{
			int dailyLoginID = (int)NotificationManager.NotifyType.CallLoginDay1;
			// Each pass cancels one id counted up from each of the two day-one bases, so seven
			// passes cancel fourteen ids.
			for (int i = 0; i < 7; i++)
			{
				uINM.CancelNotification(dailyLoginID + i);
				uINM.CancelNotification((int)NotificationManager.NotifyType.CallLoginEveningDay1 + i);
			}
		}
		if (!Config.Notification_GUILD_BOSS)
		{
			int guildBossID = (int)NotificationManager.NotifyType.CallBossDay1;
			for (int j = 0; j < 7; j++)
			{
				uINM.CancelNotification(guildBossID + j);
			}
		}
		if (!Config.Notification_FREE_GACHA)
		{
			int freeGachaID = (int)NotificationManager.NotifyType.FreeDraw;
			// Cancels three consecutive ids starting at the FreeDraw value.
			for (int l = 0; l < 3; l++)
			{
				uINM.CancelNotification(freeGachaID + l);
			}
		}
		if (!Config.Notification_END_EXPEDITION)
		{
			int expeditionID = (int)NotificationManager.NotifyType.ExpeditionEnd;
			uINM.CancelNotification(expeditionID);
		}
	}
}
