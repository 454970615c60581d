/// <summary>
/// Shows five battle toggles loaded from Config and records their states when the popup starts. On
/// close it writes all five back to Config and saves, but only if at least one toggle differs from
/// its recorded state. Start loads the switches first. Setup then hooks each switch's change event
/// to a click sound and takes the record. Last, the close delegate is pointed at OnCloseCallBack.
/// </summary>
public class BattleConfigurePopupPage : PopupPageContainer
{
	public SwitchButton btnSkillConfirm;

	public SwitchButton btnSkipPetAni;

	public SwitchButton btnSkipGodAni;

	public SwitchButton btnShowStorySwitch;

	public SwitchButton btnSpeedUpAutoConnect;

	/// <summary>
	/// Starting states in the order the buttons are passed to Setup; OnCloseCallBack reads indexes
	/// 0 to 4 assuming that same order.
	/// </summary>
	private bool[] oldSetting;

	protected override void Start()
	{
		base.Start();
		btnSkillConfirm.SetOn(Config.Notification_SKILL_CONFIRM, false);
		btnSkipPetAni.SetOn(Config.Notification_SHOW_PET_SKILL_ANI, false);
		btnSkipGodAni.SetOn(Config.Notification_SHOW_GOD_SKILL_ANI, false);
		btnShowStorySwitch.SetOn(Config.Notification_PLAY_STORY, false);
		btnSpeedUpAutoConnect.SetOn(Config.Notification_AUTO_NORMAL_SPEED, false);
		Setup(btnSkillConfirm, btnSkipPetAni, btnSkipGodAni, btnShowStorySwitch, btnSpeedUpAutoConnect);
		onCloseDelegate = delegate
		{
			OnCloseCallBack();
		};
	}

	private void Setup(params SwitchButton[] buttons)
	{
		oldSetting = new bool[buttons.Length];
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].OnValueChanged = OnSwitchValueChanged;
			oldSetting[i] = buttons[i].On;
		}
	}

	public void OnSwitchValueChanged(SwitchButton sender)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
	}

	public void OnCloseCallBack()
	{
		// Nothing is written unless a toggle differs, so opening and closing without changes
		// leaves stored settings untouched.
		bool flag = false;
		flag |= oldSetting[0] != btnSkillConfirm.On;
		flag |= oldSetting[1] != btnSkipPetAni.On;
		flag |= oldSetting[2] != btnSkipGodAni.On;
		flag |= oldSetting[3] != btnShowStorySwitch.On;
		flag |= oldSetting[4] != btnSpeedUpAutoConnect.On;
		if (flag)
		{
			Config.Notification_SKILL_CONFIRM = btnSkillConfirm.On;
			Config.Notification_SHOW_PET_SKILL_ANI = btnSkipPetAni.On;
			Config.Notification_SHOW_GOD_SKILL_ANI = btnSkipGodAni.On;
			Config.Notification_PLAY_STORY = btnShowStorySwitch.On;
			Config.Notification_AUTO_NORMAL_SPEED = btnSpeedUpAutoConnect.On;
			Config.saveCurrentSetting();
		}
	}
}
