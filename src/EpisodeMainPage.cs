using UnityEngine;
using UniRx;

/// <summary>
/// A companion's episode gallery: two episodes of three animations each. An unlocked animation
/// plays on the companion's spine when its button is tapped; locked ones stay disabled.
/// </summary>
public class EpisodeMainPage : PageControllerBase
{
	public UILabel episodeOneLabel;
	public UILabel episodeTwoLabel;
	public string currentCompanionId;

	// Six buttons, in the order CompanionAnimationSetting.ToBtnIndex gives.
	public CompanionEpisodeButton[] episodeButtons;
	public Transform animationContainer;

	private CompanionAnimationProxy companionAnimation;

	public override void pageSignature()
	{
		signature = PageSignature.Companion;
	}

	public override void Start()
	{
		base.Start();
		title = Localization.Get("PlayRoom_Title");
		SetupButtons();
	}

	public void SetupButtons()
	{
		if (!CompanionManager.Instance.CompanionAnimationSetting.ContainsKey(currentCompanionId))
			return;
		foreach (var episode in CompanionManager.Instance.CompanionAnimationSetting[currentCompanionId])
		{
			foreach (CompanionAnimationSetting setting in episode.Value)
			{
				int index = setting.ToBtnIndex();
				if (index < 0 || index >= episodeButtons.Length)
					continue;
				CompanionEpisodeButton button = episodeButtons[index];
				button.companionEpisodeLvId = setting.episodeId;
				button.episodeSetting = setting;
				var status = CompanionSettingHelper.GetEpisodeAnimationStatus(currentCompanionId, setting.episodeId, setting.episodeSubId);
				button.GetComponent<UIButton>().isEnabled = status != CompanionAnimationSetting.AnimationStatus.Locked;
			}
		}
	}

	/// <summary>Episode button handler: plays that button's animation.</summary>
	public void OnEpisodeButtonClick(CompanionEpisodeButton sender)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		PlayAnimation(sender.episodeSetting);
	}

	public void PlayAnimation(CompanionAnimationSetting setting)
	{
		if (companionAnimation == null)
		{
			GameObject prefab = AssetsManager.LoadCompanionSpine(currentCompanionId);
			if (prefab == null)
				return;
			GameObject spine = Instantiate(prefab, animationContainer) as GameObject;
			companionAnimation = spine.GetComponentInChildren<CompanionAnimationProxy>();
		}
		companionAnimation.EpisodeId = setting.episodeId;
		companionAnimation.PlayAnimation(setting.AnimationName);
	}

	/// <summary>
	/// Tells the player that an episode animation of a companion can be unlocked; on confirm it is
	/// unlocked on the server and the companion's episode gallery opens.
	/// </summary>
	public static void PopPlayAnimationDialog(string companionId, CompanionAnimationSetting setting)
	{
		Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("companion_animation_unlocked"), () =>
		{
			CompanionManager.Instance.UnlockEpisodeAnimation(companionId, setting.episodeId, setting.episodeSubId)
				.CatchIgnore()
				.Subscribe(unlocked =>
				{
					CompanionSetting companionSetting;
					if (CompanionManager.Instance.CompanionSettings.TryGetValue(companionId, out companionSetting))
						MainPageController.instance.SwitchEpisodeGalleryViewPage(companionSetting);
				});
		});
	}
}
