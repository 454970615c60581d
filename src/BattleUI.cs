using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle screen's widgets, set up in the battle scene: HP bars, wave and round displays,
/// drops, the battle buttons, the story player and the layers that effects are put under.
/// </summary>
public class BattleUI : MonoBehaviour
{
	/// <summary>
	/// A battle button that can be shown greyed out and untouchable.
	/// </summary>
	public class Button : MonoBehaviour
	{
		public UIButton button;

		public void Disable(bool disable)
		{
			if (button == null)
				button = GetComponent<UIButton>();
			if (button != null)
				button.isEnabled = !disable;
		}
	}

	/// <summary>
	/// A background texture that can fade.
	/// </summary>
	public class FadeTexture : UITexture
	{
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			TweenAlpha.Begin(gameObject, duration, alpha);
		}
	}

	/// <summary>
	/// The battle background during a wave change: the next background waits in bf_BackTexture2
	/// under bf_BackTexture, which fades out and then takes the new picture.
	/// </summary>
	public class Background : MonoBehaviour
	{
		public FadeTexture bf_BackTexture;
		public FadeTexture bf_BackTexture2;
		public float BgTransformationAlphaSpeed = 1f;

		/// <summary>
		/// Puts the waiting picture into the front texture and shows it.
		/// </summary>
		public void retriveCacheTexture2d()
		{
			bf_BackTexture.mainTexture = bf_BackTexture2.mainTexture;
			bf_BackTexture.enabled = true;
		}
	}

	[Header("- HP -")]
	public HpBar playerHpBar;
	public HpBar enemyHpBar;

	[Header("- Progress -")]
	public UiWave battleWave;
	public UiRoundLimit roundLimit;
	public UIExtraEnemyAttack extraEnemyAttack;

	[Header("- Drops -")]
	public UiDroppedCoins dropCoins;
	public UiDroppedChest dropChest;
	public UIWidget icon;
	public List<RewardData> StageRewards = new List<RewardData>();

	[Header("- Buttons -")]
	public UIButton btnPause;
	public Button btnSemiAuto;
	public Button btnAuto;
	public Button btnPass;
	public UIButton btnSkipAni;
	public GameObject btnChat;

	[Header("- Layers -")]
	public Transform top_UI;
	public Transform drawAfter;
	public Background SecondBackground;

	/// <summary>
	/// Where the background sits for the current wave.
	/// </summary>
	public Transform locationCacheCurrent;

	public AdmissionUI AdmissionUI;
	public CutScene cutScene;
	public StoryPlayer Story;
}
