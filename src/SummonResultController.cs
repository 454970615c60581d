/*
 * Plays the summon-result sequence: stars appear at fixed points, turn into trails that drop, each
 * reward is revealed in turn with its artwork or a Spine god animation, and all reward icons are
 * finally laid out in a grid with confirm and repeat buttons. SetResultDetail stores the rewards
 * and starts Prepare, which builds or reuses the icon, star, trail and flash-trail objects. From
 * there coroutines chain through StarFlashAnimation, TrailMovePart1, ShowContent,
 * ShowAllPetAnimation, TrailMovePart2 and ShowPetAnimation, with OnTap moving between reveals and
 * ShowResult closing the sequence. The status field and showCount are the shared state that OnTap,
 * OnConfirm and OnAgain read to decide what happens next, and a god reward sends the chain back
 * through StarFlashAnimation(true) for a separate cut-in. OnAgain asks the server for a new summon
 * and feeds the rewards back into SetResultDetail on this same object, while OnConfirm fades out,
 * calls onClose and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

public class SummonResultController : MonoBehaviour 
{
	public enum Status
	{
		PrePare = 0,
		ShowStar = 1,
		ShowPet = 2,
		ShowResult=3,
		End=4,
	}
	/// <summary>
	/// Phase of the sequence. OnTap acts only in ShowStar and ShowPet, and OnConfirm and OnAgain
	/// act only in ShowResult; OnAgain sets End while a purchase is pending and sets ShowResult
	/// back on cancel or failure.
	/// </summary>
	public Status status;
	/// <summary>
	/// Rewards of the current run, in reveal order. Index i also picks icon i, star i, trail i,
	/// flash trail i and starPointList[i].
	/// </summary>
	List<RewardData> _resultDataList = new List<RewardData>();

	private const int TICKET_COST = 1;

	private int _machineID;

	private bool _multiResult;

	/// <summary>
	/// Set by ShowBlackMask and cleared by HideBlackMask. A show call while it is set, or a hide
	/// call while it is clear, does nothing, including skipping its callback.
	/// </summary>
	private bool showMask;

	private System.Action onClose;


	/// <summary>
	/// Created once, in Prepare, sized to the first run's reward count, and reused on later runs.
	/// SetResultDetail trims later reward lists to this length.
	/// </summary>
	private RewardIconController[]	_iconArray;
	private UnityEngine.GameObject[] _starArray;
	private UnityEngine.Transform[] _trailArray;
	private UnityEngine.Transform[] _flashTrailArray;

	/// <summary>
	/// Index of the next reward to reveal. ShowPetAnimation increments it after each reveal. Once
	/// it reaches the reward count, ShowContent switches to the result screen.
	/// </summary>
	private int showCount;

	public UIPanel backgroundPanel;
	[Header(" - For All - ")]
	public UI2DSprite blackMask;
	public UITexture petUITexture;

	public UIGrid iconGrid;

	public GameObject resultGroupGO;
	public Transform[] starPointList;

	public GameObject tapObject;

	public UIButton confirmBtn;
	public UIButton againBtn;
	public Animator showStarAnimation;
	public Animator trailDropAnimation;
	public Animator petGroupAnimation;
	public Transform dropTrailGroup;
	public UISprite impactEffect;

	public UILabel gravelTips;
	public GameObject skipButtonGO;

	[Header(" - For Pet - ")]
	public UIPanel petGroupPanel;
	public UITexture petBigSprite;
	public GameObject fragmentEffect;
	public ParticleSystem brustParticle;
	public Transform dropTrailParent;
	public UISprite rareSprite;
	public UISprite rareSprite2;
	public UILabel nameLabel;
	public UILabel titleLabel;
	public UILabel dialogueLabel;
	public Shader normolShader;
	public Shader flashShader;

	[Header(" - For God - ")]
	public GameObject godBigStar;
	public GameObject godBigTrail;
	public GameObject godBigFlashTrail;
	public GameObject getGodCutIn;

	public GameObject godGroup;
	private PetPanel godShowing;
	public UILabel godNameLabel;
	public UILabel summonGodDialogueLabel;
	public UILabel godDialogueLabel;


	[Header(" - Prefabs - ")]
	public GameObject rewardIconPrefab;
	public GameObject petStar_NorR_Prefab;
	/// <summary>
	/// Star and trail pools, one pair of arrays per rarity group, each with 11 slots filled lazily
	/// in Prepare. A slot counts as free while its star is parented directly to this controller.
	/// Prepare takes it by moving the star under a star point and frees it again on the next run by
	/// parenting it back.
	/// </summary>
	private GameObject[] _NorR_StarArray = new GameObject[11];
	private Transform[] _NorR_TrailArray = new Transform[11];
	public GameObject petStar_SR_Prefab;
	private GameObject[] _SR_StarArray = new GameObject[11];
	private Transform[] _SR_TrailArray = new Transform[11];
	public GameObject petStar_SSR_Prefab;
	private GameObject[] _SSR_StarArray = new GameObject[11];
	private Transform[] _SSR_TrailArray = new Transform[11];
	public GameObject godStarPrefab;
	private GameObject[] _God_StarArray = new GameObject[11];
	private Transform[] _God_TrailArray = new Transform[11];

	public GameObject petTrail_NorR_Prefab;
	public GameObject petTrail_SR_Prefab;
	public GameObject petTrail_SSR_Prefab;
	public GameObject godTrailPrefab;

	public GameObject flashTrailPrefab;

	public GameEngine_Pet.CharacterBaseInfo_v2 currentPetInfo;
	public GameEngine_Pet.GodBaseInfo currentGodInfo;
	public GameObject ssr_summon_effect;
	public GameObject ssr_god_summon_effect;
	/// <summary>
	/// Set in Prepare when any reward is a god. It shortens the start delay and picks the god
	/// variant of the multi-summon sound.
	/// </summary>
	private bool _hadGod = false;
	public bool isStepGachaEvent = false;
	private NavBar.NavBarMode _NavBarMode;
	/// <summary>
	/// Effect objects Prepare attached to icons. The next Prepare destroys them before building new
	/// ones.
	/// </summary>
	private List< GameObject > effectBin = new List< GameObject >();

	/// <summary>
	/// Entry point for each run, including repeat runs from OnAgain. It resets state, copies the
	/// rewards, hides every panel that an earlier run may have left open, and starts Prepare.
	/// onClose is kept for OnConfirm and passed on again by OnAgain.
	/// </summary>
	public void SetResultDetail(int MachineID, List<RewardData> ResultList, System.Action onClose,NavBar.NavBarMode navBarMode = NavBar.NavBarMode._0Normal)
	{
		_NavBarMode = navBarMode;
		backgroundPanel.sortingOrder = 3;
		_hadGod = false;
		status = Status.PrePare;
		showCount = 0;

		// Decides which cost OnAgain charges: MultiCost when this run had more than one reward.
		_multiResult = ResultList.Count > 1;
		_machineID = MachineID;

		if (_resultDataList != null)
		{
			_resultDataList.Clear();
		}

		foreach (RewardData rewardData in ResultList)
		{
			_resultDataList.Add(rewardData);
			// After the first run the icon pool has a fixed size, so copying stops at that size.
			// Example: with 10 pooled icons and 11 incoming rewards, only the first 10 are kept.
			if (_iconArray != null)
			{
				if (_resultDataList.Count == _iconArray.Length)
				{
					break;
				}
			}
		}

		this.onClose = onClose;

		tapObject.SetActive(false);
		confirmBtn.gameObject.SetActive(false);
		againBtn.gameObject.SetActive(false);
		resultGroupGO.gameObject.SetActive(false);

		petGroupPanel.gameObject.SetActive(false);
		petGroupPanel.alpha = 1;
		// Resets the reveal sprite to the flash shader and removes any TweenAlpha from an earlier
		// run, so the next reveal starts from the same state.
		petBigSprite.shader = flashShader;
		Destroy(petBigSprite.GetComponent<TweenAlpha>());

		godBigStar.SetActive(false);
		godBigTrail.SetActive(false);
		godBigFlashTrail.SetActive(false);
		getGodCutIn.SetActive(false);
		godGroup.SetActive(false);

		StartCoroutine (Prepare ());

	}

	/// <summary>
	/// Builds the scene for the current rewards. For each one it sets up the icon, picks a free
	/// star and trail from the pool for its rarity group, and lines the flash trail up with that
	/// trail. It then waits and hands off to StarFlashAnimation, with the god flag on only for a
	/// single god result.
	/// </summary>
	public IEnumerator Prepare()
	{

		foreach (UnityEngine.GameObject gameObject in effectBin)
		{
			Destroy(gameObject);
		}
		// Flash trails, like icons, are created only on the first run and sized to that run's
		// reward count.
		if (_flashTrailArray == null || _flashTrailArray.Length == 0)
		{
			_flashTrailArray = new UnityEngine.Transform[_resultDataList.Count];
			for (int i = 0; i < _resultDataList.Count; i++)
			{
				_flashTrailArray[i] = Instantiate(flashTrailPrefab).transform;
			}
		}

		foreach (UnityEngine.Transform flash in _flashTrailArray)
		{
			flash.parent = this.transform;
		}


		if (_iconArray == null || _iconArray.Length == 0)
		{
			_iconArray = new RewardIconController[_resultDataList.Count];
			for (int i = 0; i < _iconArray.Length ; i++)
			{
				_iconArray[i] = Instantiate(rewardIconPrefab).GetComponent<RewardIconController>();
				_iconArray[i].gameObject.name = "RewardIcon_" + (i+1);
			}
		}



		// Returns last run's stars and trails under this controller. This is what marks their pool
		// slots free again for the pool searches below.
		if (_starArray != null)
		{
			foreach (GameObject star in _starArray)
			{
				star.transform.parent = this.transform;
			}
		}
		if (_trailArray != null)
		{
			foreach (var trail in _trailArray)
			{
				trail.transform.parent = this.transform;
			}
		}

		_starArray = new GameObject[_resultDataList.Count];
		_trailArray = new UnityEngine.Transform[_resultDataList.Count];

		for (int i = 0; i < _resultDataList.Count; i++)
		{
			RewardData rewardData = _resultDataList[i];

			GameObject star=null;
			GameObject trail=null;

			_iconArray[i].transform.parent = this.transform;
			_iconArray[i].transform.localScale = Vector3.one;
			// Parks the icon at (-3000,-3000,-3000) under this controller. ShowPetAnimation,
			// ShowResult or the fragment branch move it into view later.
			_iconArray[i].transform.localPosition = new Vector3(-3000,-3000,-3000);
			_iconArray[i].SetupRewardData(rewardData);

			bool petpet = false;
			_iconArray[i].petIcon.rarity.gameObject.SetActive(true);
			switch (rewardData.RewardType)
			{
				case RewardType.GodPet:
				case RewardType.GodFragment:

					// Pool search for gods. Empty slots are filled as the loop reaches them, and
					// the first star still parented here is taken. Example: with god rewards at
					// positions 0 and 3, the first takes slot 0; when the second is set up, slot
					// 0's star sits under starPointList[0], so the search moves on, creates slot 1
					// and takes it.
					for (int j = 0; j < _God_StarArray.Length; j++)
					{
						if (_God_StarArray[j] == null)
						{
							_God_StarArray[j] = Instantiate(godStarPrefab, transform);
						}
						if (_God_TrailArray[j] == null)
						{
							_God_TrailArray[j] = Instantiate(godTrailPrefab, transform).transform;
						}

						if (_God_StarArray[j].transform.parent == transform)
						{
							star = _God_StarArray[j];
							trail = _God_TrailArray[j].gameObject;
							break;
						}
					}
					// The flash trail sprite is chosen by reward class: meteor_D1 for gods,
					// meteor_A for N and R pets, meteor_C for SR, meteor_B for SSR, SSR_Plus and
					// Event.
					_flashTrailArray[i].GetComponent<UISprite>().spriteName = "meteor_D1";
					_hadGod = true;
					// An empty click handler, so tapping a god icon here does nothing.
					_iconArray[i]._iconClicked = delegate (RewardIconController icon)
					{
					};
					_iconArray[i].petGodRarity.gameObject.SetActive(true);
					string rarityName = "";

					switch (ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId].rarity)
					{
						case GameEngine_Pet.Rarity.R:						rarityName = "CharacterIcon_R"; break;
						case GameEngine_Pet.Rarity.SR:					rarityName = "CharacterIcon_SR"; break;
						case GameEngine_Pet.Rarity.SSR:					rarityName = "CharacterIcon_SSR"; break;
						case GameEngine_Pet.Rarity.SSR_Plus:		rarityName = "CharacterIcon_SSR+"; break;
						case GameEngine_Pet.Rarity.Event:					rarityName = "CharacterIcon_Event"; break;
						default:															rarityName = "CharacterIcon_N"; break;
					}
					_iconArray[i].petGodRarity.keepAspectRatio = UIWidget.AspectRatioSource.Free;
					// SSR_Plus badges are 51 wide and all others 40. AspectRatioSource.Free is set
					// first so the width change does not also change the height.
					_iconArray[i].petGodRarity.width = ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId].rarity == GameEngine_Pet.Rarity.SSR_Plus ? 51 : 40;
					_iconArray[i].petGodRarity.spriteName = rarityName;


					if (rewardData.RewardType == RewardType.GodFragment || petpet)
					{
						_iconArray[i].petGodRarity.transform.localPosition = new Vector3(50, -25, 0);
					}

					// Only SSR gods get the extra effect. It is parented to the icon at scale 102
					// and tracked in effectBin so the next Prepare removes it.
					switch (ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId].rarity)
					{
						case GameEngine_Pet.Rarity.SSR:							
							if(ssr_god_summon_effect != null)
							{
								GameObject effect = GameObject.Instantiate(ssr_god_summon_effect);
								effect.transform.parent = _iconArray[i].transform;
								effect.transform.localScale = new Vector3(102,102,0);
								effect.transform.localPosition = Vector3.zero;
								effectBin.Add(effect);
							}
							break;
						case GameEngine_Pet.Rarity.SSR_Plus:					
							break;
						case GameEngine_Pet.Rarity.Event:			
							break;
					}


					break;
				case RewardType.PetFragment:
				case RewardType.Pet:
					// Pet rewards look up base info by AssetId; a missing key throws from the
					// dictionary.
					GameEngine_Pet.CharacterBaseInfo_v2 info = ServerSettingManager.Instance.dict_AllPetBaseInfo[rewardData.AssetId];
					switch (info.rarity)
					{
						case GameEngine_Pet.Rarity.N:
						case GameEngine_Pet.Rarity.R:
							for (int j = 0; j < _NorR_StarArray.Length; j++)
							{
								if (_NorR_StarArray[j] == null)
								{
									_NorR_StarArray[j] = Instantiate(petStar_NorR_Prefab, transform);
								}
								if (_NorR_TrailArray[j] == null)
								{
									_NorR_TrailArray[j] = Instantiate(petTrail_NorR_Prefab, transform).transform;
								}

								if (_NorR_StarArray[j].transform.parent == transform)
								{
									star = _NorR_StarArray[j];
									trail = _NorR_TrailArray[j].gameObject;
									break;
								}
							}
							_flashTrailArray[i].GetComponent<UISprite>().spriteName = "meteor_A";
							break;
						case GameEngine_Pet.Rarity.SR:
							for (int j = 0; j < _SR_StarArray.Length; j++)
							{
								if (_SR_StarArray[j] == null)
								{
									_SR_StarArray[j] = Instantiate(petStar_SR_Prefab, transform);
								}
								if (_SR_TrailArray[j] == null)
								{
									_SR_TrailArray[j] = Instantiate(petTrail_SR_Prefab, transform).transform;
								}

								if (_SR_StarArray[j].transform.parent == transform)
								{
									star = _SR_StarArray[j];
									trail = _SR_TrailArray[j].gameObject;
									break;
								}
							}
							_flashTrailArray[i].GetComponent<UISprite>().spriteName = "meteor_C";
							break;

						case GameEngine_Pet.Rarity.SSR:
						case GameEngine_Pet.Rarity.SSR_Plus:
						case GameEngine_Pet.Rarity.Event:
							for (int j = 0; j < _SSR_StarArray.Length; j++)
							{
								if (_SSR_StarArray[j] == null)
								{
									_SSR_StarArray[j] = Instantiate(petStar_SSR_Prefab, transform);
								}
								if (_SSR_TrailArray[j] == null)
								{
									_SSR_TrailArray[j] = Instantiate(petTrail_SSR_Prefab, transform).transform;
								}

								if (_SSR_StarArray[j].transform.parent == transform)
								{
									star = _SSR_StarArray[j];
									trail = _SSR_TrailArray[j].gameObject;
									break;
								}
							}

							// SSR-group pets get their effect under petIcon rather than the icon
							// root, unlike the god branch above.
							if(ssr_summon_effect != null)
							{
								GameObject effect = GameObject.Instantiate(ssr_summon_effect);
								effect.transform.parent = _iconArray[i].petIcon.transform;
								effect.transform.localScale = new Vector3(102,102,0);
								effect.transform.localPosition = Vector3.zero;
								effectBin.Add(effect);
							}
							_flashTrailArray[i].GetComponent<UISprite>().spriteName = "meteor_B";
							break;
					}

					// Whole pets hide the level label. Fragments keep it and instead have their
					// rarity badge moved to (50,-25) below.
					if (rewardData.RewardType == RewardType.Pet)
					{
						_iconArray[i].petIcon.lb_level.gameObject.SetActive(false);
					}

					if (rewardData.RewardType == RewardType.PetFragment || petpet)
					{
						_iconArray[i].petIcon.rarity.transform.localPosition = new Vector3(50, -25, 0);
					}
					break;
			}


			if (rewardData.RewardType == RewardType.Pet || rewardData.RewardType == RewardType.PetFragment)
			{
				_iconArray[i].petIcon._iconClicked = delegate(PetIconController_v2 petIcon)
				{
				};
			}


			resultGroupGO.gameObject.SetActive(false);

			// The star starts hidden at its point. StarFlashAnimation turns the stars on one at a
			// time.
			star.SetActive(false);
			_starArray[i] = star;
			star.transform.parent = starPointList[i];
			star.transform.localScale = Vector3.one;
			star.transform.localPosition = Vector3.zero;

			trail.SetActive(false);
			_trailArray[i] = trail.transform;
			_trailArray[i].parent = showStarAnimation.gameObject.transform;
			_trailArray[i].localScale = Vector3.one;
			// Each trail starts 520 units below its star point, in showStarAnimation's space.
			// TrailMovePart1 lowers it a further 1200 before tweening.
			_trailArray[i].localPosition = starPointList[i].localPosition - new Vector3(0, 520, 0);

			// The flash trail is a child of its trail, so it moves with it. ShowAllPetAnimation
			// turns it on.
			_flashTrailArray[i].parent = trail.transform;
			_flashTrailArray[i].localScale = Vector3.one;
			_flashTrailArray[i].localPosition = Vector3.zero;
			_flashTrailArray[i].gameObject.SetActive(false);
		}

		// For ticket summons the star panel is drawn at sorting order 4, above the background
		// panel's 3.
		if (isTicket)
		{
			showStarAnimation.GetComponent<UIPanel>().sortingOrder = 4;
		}



		yield return new WaitForEndOfFrame();
		// Runs with a god skip the one-second pause before the stars, since the god path adds its
		// own cut-in time.
		if(!this._hadGod)
			yield return new WaitForSeconds(1);
		StartCoroutine(StarFlashAnimation(_resultDataList.Count == 1 && (_resultDataList[0].RewardType == RewardType.GodPet || _resultDataList[0].RewardType == RewardType.GodFragment)));
		skipButtonGO.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows the star layer and, after 2 seconds, turns on each star 0.1 s apart, then after 0.75 s
	/// starts the trail drop. With forGod it also flashes the mask and plays the god tips cut-in
	/// first.
	/// </summary>
	public IEnumerator  StarFlashAnimation(bool forGod = false)
	{
		if (forGod)
		{
			// Both coroutines start in the same frame. ShowBlackMask sets showMask before its
			// first yield, so HideBlackMask sees it set and fades the mask back out over 0.5 s,
			// which gives a short flash.
			StartCoroutine(ShowBlackMask());
			StartCoroutine(HideBlackMask(0.5f));
			godGroup.gameObject.SetActive(false);
		}
		// Tapping in this phase calls TrailMovePart1 from OnTap.
		status = Status.ShowStar;
		showStarAnimation.gameObject.SetActive(true);

		yield return new WaitForEndOfFrame();

		if (trailDropAnimation.gameObject.activeInHierarchy)
		{
			trailDropAnimation.gameObject.SetActive(false);
		}
		yield return new WaitForSeconds(2);

		if (forGod)
		{
			yield return StartCoroutine(ShowGodSummonTips());

		}

		// Only the first star plays a sound. Multi-reward runs use the ten-summon sound, or its
		// god variant when _hadGod is set, and a single reward uses Summon_One.
		bool soundPlayed = false;
		foreach (var star in _starArray)
		{
			star.SetActive(true);
			if (!soundPlayed)
			{
				if (_resultDataList.Count != 1)
				{
					if (!this._hadGod)
					{
						SoundManger.PlaySound("Summon_Ten.mp3");
					}
					else
					{
						SoundManger.PlaySound("Summon_Ten_God.mp3");
					}
				}
				else
				{
					SoundManger.PlaySound("Summon_One.mp3");
				}
			}
			soundPlayed = true;
			yield return new WaitForSeconds(0.1f);
		}

		yield return new WaitForSeconds(0.75f);
		StartCoroutine(TrailMovePart1(forGod));
	}

	/// <summary>
	/// Drops the trails in random order and hides each star as its trail leaves. forGod drops only
	/// the big god trail. Either way it ends in ShowContent.
	/// </summary>
	public IEnumerator TrailMovePart1(bool forGod = false)
	{
		List<int> shows = new List<int>();
		// With several trails, shows holds indices 0 to n-2 and the last index is handled after
		// the loop, so it always falls last. Example: with 10 trails, 0 to 8 drop in random order
		// and then 9.
		if (_trailArray.Length == 1)
		{
			shows.Add(0);
		}
		else
		{
			for (int i = 0; i < _trailArray.Length - 1; i++)
			{
				shows.Add(i);
			}
		}

		if (forGod)
		{
			godBigTrail.transform.parent = godBigStar.transform.parent;
			godBigTrail.transform.localPosition = godBigStar.transform.localPosition - new Vector3(0, 1200, 0);
			godBigTrail.SetActive(true);
			// The god trail starts 1200 below the big star and is tweened from the (0,1200,0)
			// offset over 0.5 s. The big star hides 0.025 s later.
			TweenPosition.BeginFrom(godBigTrail, 0.5f, new Vector3(0, 1200, 0));
			yield return new WaitForSeconds(0.025f);
			godBigStar.SetActive(false);

			yield return new WaitForSeconds(0.025f);
			ShowContent(forGod);
			yield break;
		}

		while (shows.Count > 0)
		{
			// Picks a random remaining index and removes it so each trail drops exactly once.
			int rnd = shows[Random.Range(0, shows.Count)];
			shows.Remove(rnd);

			_trailArray[rnd].gameObject.SetActive(true);
			_trailArray[rnd].localPosition -= new Vector3(0, 1200, 0);

			// Each star point needs a child ParticleSystem; it bursts as that trail leaves.
			ParticleSystem particle = starPointList[rnd].GetComponentInChildren<ParticleSystem>();
			particle.Play();
			TweenPosition.BeginFrom(_trailArray[rnd].gameObject, 0.5f, new Vector3(0, 1200, 0));
			yield return new WaitForSeconds(0.025f);
			_starArray[rnd].SetActive(false);

			yield return new WaitForSeconds(0.025f);
		}

		starPointList[_trailArray.Length - 1].GetComponentInChildren<ParticleSystem>().Play();
		_trailArray[_trailArray.Length - 1].gameObject.SetActive(true);
		_trailArray[_trailArray.Length - 1].localPosition -= new Vector3(0, 1200, 0);
		TweenPosition.BeginFrom(_trailArray[_trailArray.Length - 1].gameObject, 0.5f, new Vector3(0, 1200, 0));
		yield return new WaitForSeconds(0.025f);
		_starArray[_trailArray.Length - 1].SetActive(false);

		yield return new WaitForSeconds(0.025f);


		ShowContent(forGod);
	}

	/// <summary>
	/// Branch point after each drop. Once every reward has been shown, it hides the skip button and
	/// opens the results; otherwise it starts the trail drop for the remaining reveals.
	/// </summary>
	public void ShowContent(bool forGod = false)
	{

		status = Status.ShowPet;

		if (showCount >= _resultDataList.Count)
		{
			skipButtonGO.gameObject.SetActive(false);
			StartCoroutine(ShowResult());
		}
		else
		{
			StartCoroutine(ShowAllPetAnimation(forGod));
		}
	}

	/// <summary>
	/// Runs TrailMovePart2 with either the big god trail or every regular trail plus its flash
	/// trail. It then starts the reveal, unless the next reward is a god, which first needs its own
	/// star and cut-in sequence.
	/// </summary>
	public IEnumerator ShowAllPetAnimation(bool forGod = false)
	{
		List<Transform> trailList = new List<Transform>();
		if (forGod)
		{
			trailList.Add(godBigTrail.transform);
			godBigFlashTrail.SetActive(true);
		}
		else
		{
			for (int i = 0; i < _trailArray.Length; i++)
			{
				trailList.Add(_trailArray[i]);
				_flashTrailArray[i].gameObject.SetActive(true);
			}
		}

		yield return StartCoroutine(TrailMovePart2(trailList));

		if (!forGod)
		{
			// A god met in a multi-reward run sends control back to StarFlashAnimation(true). That
			// later returns here with forGod set and reveals the god.
			if (_resultDataList[showCount].RewardType == RewardType.GodPet || _resultDataList[showCount].RewardType == RewardType.GodFragment)
			{
				StartCoroutine(StarFlashAnimation(true));
				yield break;
			}
		}

		StartCoroutine(ShowPetAnimation(true, forGod));
	}

	/// <summary>
	/// Reveals the reward at showCount. Gods get a Spine entry animation and pets get their big
	/// artwork or a fragment effect. The reveal then advances showCount and turns tapObject on so
	/// OnTap can continue. isFirst is false when called from OnTap, which adds a short mask flash
	/// between reveals.
	/// </summary>
	public IEnumerator ShowPetAnimation(bool	isFirst = true, bool isGod = false)
	{

		bool hideSkip = false;

		if (_resultDataList.Count == 1 || isGod)
			hideSkip = true;
			
		// In multi-reward runs, fragments are not revealed one by one. This loop skips them, sends
		// a god back through StarFlashAnimation, and stops at the first whole pet. Example: with
		// [Pet, PetFragment, PetFragment], after the pet the next tap skips both fragments,
		// showCount reaches 3, and OnTap opens the results.
		if (_resultDataList.Count > 1 && ! isGod)
		{
			while (!hideSkip)
			{
				if (_resultDataList[showCount].RewardType == RewardType.PetFragment)
				{
					showCount++;
					if (showCount == _resultDataList.Count)
					{
						//直接結算
						OnTap();
						yield break;
					}
				}
				else if (_resultDataList[showCount].RewardType == RewardType.GodPet || _resultDataList[showCount].RewardType == RewardType.GodFragment)
				{
					StartCoroutine(StarFlashAnimation(true));
					yield break;
				}
				else
				{
					hideSkip = true;
				}
			}
		}

		if (hideSkip && !isFirst)
		{
			StartCoroutine(ShowBlackMask());
			StartCoroutine(HideBlackMask(0.2f));
		}

		if (petBigSprite.mainTexture != null)
		{
			petBigSprite.mainTexture = null;
		}


		petGroupPanel.gameObject.SetActive(false);
		godGroup.SetActive(false);
		confirmBtn.transform.localPosition = new Vector3(-120, 260, 0);
		againBtn.transform.localPosition = new Vector3(-120, 260, 0);

		RewardData rewardData = _resultDataList[showCount];
		Transform trail = _trailArray[showCount];
		// The previous reward's icon is moved into the result group as the next reveal starts.
		if (showCount > 0)
		{
			_iconArray[showCount - 1].transform.parent = resultGroupGO.transform;
		}


		// The current trail is reused as the large drop behind the reveal, placed under
		// dropTrailParent at three times scale.
		trail.parent = dropTrailParent;
		trail.localPosition = Vector3.zero;
		trail.localScale=new Vector3(3,3,3);
		trail.gameObject.SetActive(true);

		// 神獸處理
		if (rewardData.RewardType == RewardType.GodPet || rewardData.RewardType == RewardType.GodFragment)
		{
			SoundManger.PlaySound("Summon_Result_God.mp3");
			GameEngine_Pet.GodBaseInfo info = currentGodInfo = ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId];
			godNameLabel.text = info.Name;
			impactEffect.spriteName = "shockWaveForGod";
			godDialogueLabel.text = string.Empty;
			petGroupPanel.gameObject.SetActive(true);
			trail.gameObject.SetActive(true);

			yield return new WaitForEndOfFrame();

			if (trailDropAnimation.gameObject.activeInHierarchy)
			{
				trailDropAnimation.gameObject.SetActive(false);
			}

			// Timing for gods: the god group appears after about 0.33 s, the flash trail ends, and
			// after another 0.5 s the Spine model is built. The voice comes 0.5 s later and the
			// tap is allowed 3 s after that.
			yield return new WaitForSeconds(0.33333334f);
			godGroup.SetActive(true);
			yield return new WaitForEndOfFrame();
			petGroupPanel.gameObject.SetActive(false);


			godBigFlashTrail.SetActive(false);

			yield return new WaitForSeconds(0.5f);

			// Any god model from an earlier reveal is destroyed first, since godShowing holds only
			// one.
			if (godShowing != null)
			{
				Destroy(godShowing.gameObject);
				godShowing = null;
			}

			AssetsManager.CreateGodDetialAnimationSpine(ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId], godGroup, out godShowing);
			SkeletonAnimation skeletonAnim = godShowing.PetObj.GetComponent<Pet>().SkeletonAnim;

			SpriteRenderer spriteRenderer = skeletonAnim.GetComponent<SpriteRenderer>();
			// The Spine renderers are set to sorting order 4 to match the star panel order used
			// for tickets, above the background's 3.
			if (spriteRenderer)
			{
				spriteRenderer.sortingOrder = 4;
			}

			MeshRenderer meshRenderer = skeletonAnim.GetComponent<MeshRenderer>();
			if (meshRenderer != null && meshRenderer.sharedMaterial != null)
			{
				meshRenderer.sortingOrder = 4;
			}
			skeletonAnim.enabled = true;

			// Entry plays once, then Idle loops, both queued on track 0 with no delay.
			skeletonAnim.state.AddAnimation(0, "Entry", false, 0);
			skeletonAnim.state.AddAnimation(0, "Idle", true, 0);

			yield return new WaitForSeconds(0.5f);
			PlayGodVoice();
			yield return new WaitForSeconds(3);

			trail.gameObject.SetActive(false);
			showCount++;
			tapObject.SetActive(true);
			yield break;
		}

		// 以下是一般寵物、精靈碎片處理
		SoundManger.PlaySound("Summon_Result.mp3");
		GameEngine_Pet.CharacterBaseInfo_v2 petInfo = null;
		petInfo = currentPetInfo = ServerSettingManager.Instance.dict_AllPetBaseInfo[rewardData.AssetId];
		// Names in the form title・name are split. Example: "A・B" puts B in nameLabel and A in
		// titleLabel. A name without the separator goes entirely to nameLabel and the title is
		// cleared.
		string[] strArr = petInfo.Name.Split('・');
		if (strArr.Length > 1)
		{
			nameLabel.text = strArr[1];
			titleLabel.text = petInfo.Name.Split('・')[0].ToString();
		}
		else
		{
			nameLabel.text = petInfo.Name;
			titleLabel.text = string.Empty;
		}
		// The dialogue key is summonDialogue followed by the pet id.
		dialogueLabel.text = Localization.Get("summonDialogue" + petInfo.pet_id);
		// The rarity banner sizes are 300x138 for R, 417x138 for SR and 551x130 for SSR. Every
		// other rarity gets an empty sprite of zero size.
		switch (petInfo.rarity)
		{
			case GameEngine_Pet.Rarity.R:
				rareSprite.spriteName = rareSprite2.spriteName = "Text_Rare";
				rareSprite.width = rareSprite2.width = 300;
				rareSprite.height = rareSprite2.height = 138;
				break;
			case GameEngine_Pet.Rarity.SR:
				rareSprite.spriteName = rareSprite2.spriteName = "Text_SRare";
				rareSprite.width = rareSprite2.width = 417;
				rareSprite.height = rareSprite2.height = 138;
				break;
			case GameEngine_Pet.Rarity.SSR:
				rareSprite.spriteName = rareSprite2.spriteName = "Text_SSRare";
				rareSprite.width = rareSprite2.width = 551;
				rareSprite.height = rareSprite2.height = 130;
				break;
			default:
				rareSprite.spriteName = rareSprite2.spriteName = string.Empty;
				rareSprite.width = rareSprite2.width = 0;
				rareSprite.height = rareSprite2.height = 0;
				break;
		}

		if (rewardData.RewardType == RewardType.Pet)
		{
			petBigSprite.gameObject.SetActive(true);
			petBigSprite.mainTexture = AssetsManager.CreatePetBigIconSpriteWithPetId(rewardData.AssetId);
			petBigSprite.color = Color.white;
			fragmentEffect.SetActive(false);
		}
		else if (rewardData.RewardType == RewardType.PetFragment)
		{
			fragmentEffect.SetActive(true);
			// A fragment is shown by moving its icon to the fragment effect's spot in the pet
			// panel. The icon is hidden now and shown 0.9 s after the panel opens.
			_iconArray[showCount].transform.parent = petGroupPanel.transform;
			_iconArray[showCount].transform.localPosition = fragmentEffect.transform.localPosition;
			_iconArray[showCount].transform.localScale = Vector3.one;
			_iconArray[showCount].gameObject.SetActive(false);
			petBigSprite.gameObject.SetActive(false);
		}




		impactEffect.spriteName = "shockWave";


		petGroupPanel.gameObject.SetActive(true);

		yield return new WaitForSeconds(0.1f);



		if (trailDropAnimation.gameObject.activeInHierarchy)
		{
			trailDropAnimation.gameObject.SetActive(false);
		}

		// Fragments hold for 0.1 + 0.9 + 1.9 = 2.9 s before the tap is allowed. Pets hold for 0.1
		// + 1 + 2 = 3.1 s, with the voice at the 1.1 s mark.
		if (rewardData.RewardType == RewardType.PetFragment)
		{
			yield return new WaitForSeconds(0.9f);
			_iconArray[showCount].gameObject.SetActive(true);
			yield return new WaitForSeconds(1.9f);
		}
		else
		{
			yield return new WaitForSeconds(1f);
			PlayPetVoice();
			yield return new WaitForSeconds(2);
		}

		trail.gameObject.SetActive(false);
		showCount++;
		tapObject.SetActive(true);
	}

	/// <summary>
	/// Plays the drop animation over the given trails, then returns them under this controller. The
	/// first trail is centred at full size; the others are scattered above it at random smaller
	/// sizes.
	/// </summary>
	public IEnumerator TrailMovePart2(List<Transform> trailList)
	{
		for (int i = 0; i < trailList.Count; i++)
		{
			Transform trail = trailList[i];
			trail.parent = dropTrailGroup;
			TweenPosition tp = trail.GetComponent<TweenPosition>();
			if (tp != null)
			{
				// Removes the TweenPosition left by TrailMovePart1 so it cannot keep moving the
				// trail after its new position is set.
				Destroy(tp);
			}
			if (i == 0)
			{
				trail.localPosition = new Vector3(0, 0, trail.localPosition.z);
				trail.localScale = Vector3.one;
			}
			else
			{
				// The horizontal sign comes from 1 - 2 * Random.Range(0, 2). The int overload
				// excludes the max and returns 0 or 1, so the factor is +1 or -1. Height lies
				// between 150 and 999 and the uniform scale between 0.5 and 0.9.
				trail.localPosition = new Vector3(Random.Range(230, 60) * (1 - 2 * Random.Range(0, 2)), Random.Range(150, 1000), trail.localPosition.z);
				float scale = Random.Range(0.5f, 0.9f);
				trail.localScale = new Vector3(scale, scale, scale);
			}

			trail.gameObject.SetActive(true);
		}

		trailDropAnimation.enabled = true;
		trailDropAnimation.gameObject.SetActive(true);

		yield return new WaitForEndOfFrame();
		if (showStarAnimation.gameObject.activeInHierarchy)
		{
			showStarAnimation.gameObject.SetActive(false);
		}

		// Waits 1.6 s for the drop animation before the trails are reparented.
		yield return new WaitForSeconds(1.6f);

		foreach (Transform trail in trailList)
		{
			trail.parent = transform;
		}
	}

	public void PlayPetVoice()
	{
	}

	public void PlayGodVoice()
	{
	}

	/// <summary>
	/// Plays the god cue, sets one of ten dialogue lines (summonGodTips1 to summonGodTips10, since
	/// the int upper bound is exclusive), shows the big star, and runs the cut-in from 0.5 s to 2
	/// s.
	/// </summary>
	public IEnumerator ShowGodSummonTips()
	{
		SoundManger.PlaySound("Summon_God.mp3");
		summonGodDialogueLabel.text = Localization.Get("summonGodTips" + UnityEngine.Random.Range(1, 11));
		godBigStar.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		getGodCutIn.gameObject.SetActive(true);
		yield return new WaitForSeconds(1.5f);
		getGodCutIn.gameObject.SetActive(false);
	}

	/// <summary>
	/// Builds the final screen behind the black mask. It hides every pooled star and trail and the
	/// animation layers, stops sound effects, moves every icon in _iconArray into the grid, sets
	/// the tip text and buttons, and then fades the mask out.
	/// </summary>
	public IEnumerator ShowResult()
	{
		status = Status.ShowResult;

		// A single god result selects the god tip text. showGravelTips is true when any reward is
		// a fragment, and the label is shown only after the mask has faded.
		bool needToShowGravelTips = _resultDataList.Count == 1 && (_resultDataList[0].RewardType == RewardType.GodPet || _resultDataList[0].RewardType == RewardType.GodFragment);

		bool showGravelTips = false;
		foreach (RewardData data in _resultDataList)
		{
			showGravelTips |= data != null && (data.RewardType == RewardType.PetFragment || data.RewardType == RewardType.GodFragment);
		}

		yield return StartCoroutine(ShowBlackMask());

		godGroup.SetActive(false);
		getGodCutIn.SetActive(false);
		foreach (var obj in _NorR_StarArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		foreach (var obj in _NorR_TrailArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		foreach (var obj in _SR_StarArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		foreach (var obj in _SR_TrailArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		foreach (var obj in _SSR_StarArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		foreach (var obj in _SSR_TrailArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		foreach (var obj in _God_StarArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		foreach (var obj in _God_TrailArray)
		{
			if (obj != null)
			{
				obj.gameObject.SetActive(false);
			}
		}
		godBigStar.SetActive(false);
		godBigTrail.SetActive(false);
		petGroupPanel.gameObject.SetActive(false);
		showStarAnimation.gameObject.SetActive(false);
		trailDropAnimation.gameObject.SetActive(false);
		SoundManger.Instance._sfxAudioSource.Stop();
		foreach (RewardIconController icon in _iconArray)
		{
			icon.transform.parent = iconGrid.transform;
			icon.gameObject.SetActive(true);
		}
		iconGrid.Reposition();
		yield return new WaitForEndOfFrame();
		petGroupPanel.gameObject.SetActive(false);
		backgroundPanel.sortingOrder = 3;

		if (trailDropAnimation.gameObject.activeInHierarchy)
		{
			trailDropAnimation.gameObject.SetActive(false);
		}
		TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();

		if (needToShowGravelTips)
		{
			gravelTips.text = Localization.Get("menu_summon_god_tips");
		}
		else
		{
			gravelTips.text = Localization.Get("menu_summon_tips");
		}
		godGroup.gameObject.SetActive(false);
		resultGroupGO.gameObject.SetActive(true);
		confirmBtn.transform.parent = againBtn.transform.parent = transform;
		// During the TeamEdit tutorial step or a step gacha event, only the centred confirm button
		// is shown. Wider buttons sit at x = -120 and 120.
		if (step == TutorialStepID.TeamEdit || isStepGachaEvent)
		{
			confirmBtn.transform.localPosition = new Vector3(0, -260, 0);
		}
		else
		{
			confirmBtn.transform.localPosition = new Vector3(-120, -260, 0);
			againBtn.transform.localPosition = new Vector3(120, -260, 0);
		}

		confirmBtn.gameObject.SetActive(true);
		againBtn.gameObject.SetActive(!(step == TutorialStepID.TeamEdit || isStepGachaEvent));

		// Ticket summons also show only the centred confirm button, and this overrides the layout
		// above.
		if (isTicket)
		{
			confirmBtn.transform.localPosition = new Vector3(0, -260, 0);
			againBtn.gameObject.SetActive(false);
		}

		yield return StartCoroutine(HideBlackMask(0.5f));

		gravelTips.gameObject.SetActive(showGravelTips);

		if (reverseAction != null)
		{
			reverseAction();
			reverseAction = null;
		}
	}
	private System.Action reverseAction;
	public bool isTicket ;

	/// <summary>
	/// Advances the sequence when the player taps. In ShowStar it jumps to the trail drop. In
	/// ShowPet it reveals the next reward, restarts the star sequence for a god, or opens the
	/// results once showCount has passed the last reward.
	/// </summary>
	public	void OnTap()
	{
		tapObject.SetActive(false);
		switch (status)
		{
			case Status.ShowStar:
				StartCoroutine(TrailMovePart1());
				break;
			case Status.ShowPet:
				if (showCount < _resultDataList.Count)
				{
					if (_resultDataList[showCount].RewardType == RewardType.GodPet || _resultDataList[showCount].RewardType == RewardType.GodFragment)
					{
						StartCoroutine(StarFlashAnimation(true));
						break;
					}
					
					StartCoroutine(ShowPetAnimation(false));
				}
				else
				{
					ShowContent();
				}
				break;
		}
	}

	/// <summary>
	/// Closes the result screen. It blocks the nav bar, fades to black, hides the panels, restores
	/// the nav bar mode, calls onClose, fades back, and finally destroys this object and unblocks
	/// the nav bar. The ShowBlackMask callback runs only if the mask is not already showing, which
	/// is the case after ShowResult ends with HideBlackMask.
	/// </summary>
	public void OnConfirm()
	{
		if (status != Status.ShowResult)
		{
			return;
		}

		// Set before the fade so repeated taps return early.
		status = Status.End;
	NavBar.Instance.EnableBlocker();
		StartCoroutine(ShowBlackMask(delegate
			{
				resultGroupGO.SetActive(false);
				backgroundPanel.gameObject.SetActive(false);

				confirmBtn.gameObject.SetActive(false);
				againBtn.gameObject.SetActive(false);
				godGroup.SetActive(false);
				petGroupPanel.gameObject.SetActive(false);
				NavBar.Instance.SetUIMode(_NavBarMode, true);

				if (onClose != null)
				{
					onClose();
				}

				StartCoroutine(HideBlackMask(0.5f, delegate
					{
						if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.TeamEdit)
						{
							MainSceneController.CheckTutorialFingerBottomBar();
						}
						MainSceneController.Instance.blockBackButton = false;
						Destroy(gameObject);
						NavBar.Instance.DisableBlocker();

					}));
			}));

	}

	/// <summary>
	/// Repeats the same summon. It picks the cost, checks the player can pay, asks for
	/// confirmation, calls the summon API, and on success replays the whole sequence on this object
	/// with the new rewards. Every path that does not summon sets status back to ShowResult so the
	/// buttons work again.
	/// </summary>
	public void OnAgain()
	{
		if (status != Status.ShowResult)
		{
			return;
		}

		status = Status.End;

		
		DataDrawMachine cur_drawMachine = ServerSettingManager.Instance.dict_GachaSettings[_machineID];

		DataDrawMachine current = ServerSettingManager.Instance.dict_GachaSettings[_machineID];

		RewardType costType = RewardType.Gem;

		int costValue = 0;
		string assetId = string.Empty;
		// Multi-reward runs always pay MultiCost. Single runs charge TICKET_COST of item 4001006
		// when the machine allows tickets and the player holds at least one; otherwise they pay
		// SingleCost.
		if (_multiResult)
		{
			costType = current.MultiCost.RewardType;
			costValue = current.MultiCost.Value;
			assetId = current.MultiCost.AssetId;
		}
		else 
		{
			int ticketCount = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("4001006") ? MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY : 0;
			if(current.CanUseTicket && ticketCount > 0)
			{
				costType = RewardType.Item;
				costValue = TICKET_COST;
				assetId = "4001006";
			}
			else
			{
				costType = current.SingleCost.RewardType;
				costValue = current.SingleCost.Value;
				assetId = current.SingleCost.AssetId;
			}
		}

		if(MainGameController.RunningGame.playerInfo.HasEnoughAsset(costType, assetId, costValue))
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
			Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm") , Localization.Get("summon") , costType, costValue, assetId, delegate
							{
								Utility.showLoadingIndicator(false);
								Hashtable parameter = new Hashtable();
								parameter.Add("type", (_multiResult) ? SummonPageController.API_PARAM_MULTI : SummonPageController.API_PARAM_SINGE);
								parameter.Add("id" , _machineID);
								// cost_type tells the server which payment was chosen: 1 for an
								// item, 0 for anything else.
								if(costType == RewardType.Item)
								{
									parameter.Add("cost_type" , 1);
								}
								else
								{
									parameter.Add("cost_type" , 0);
								}
		
								System.Action<SimpleJSON.JSONNode> successCallback = (node) =>
								{
									Resources.UnloadUnusedAssets();
									SimpleJSON.JSONArray rewards = node["rewards"].AsArray;
									string[] actionId = new string[rewards.Count];
									List<RewardData> rewardDatas = new List<RewardData>();
									for(int i = 0 ; i < rewards.Count ; i++)
									{
										RewardData rewardData = new RewardData(rewards[i]);
										rewardDatas.Add(rewardData);
										actionId[i] = rewardData.AssetId;
									}
									
									int gemUpdate = 0;
									int ticketUpdate = 0;
									
									// The charged cost comes from the first entry of the
									// response's cost array. An item cost is taken off the local
									// item count directly, so the count matches without a reload.
									RewardType resultCostType = (RewardType)node["cost"].AsArray[0]["asset_type"].AsInt;
									int resultCostValue = node["cost"].AsArray[0]["value"].AsInt;
									
									if(resultCostType == RewardType.Gem)
									{
										gemUpdate = resultCostValue;
									}
									else if(resultCostType == RewardType.Item)
									{
										MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY -= resultCostValue;
										ticketUpdate = resultCostValue;
									}

									Utility.hideHalfLoadingIndicator();
									// The new run is set up behind the black mask. SetResultDetail
									// resets status to PrePare and restarts Prepare, and the mask
									// then fades over 0.5 s.
									StartCoroutine(ShowBlackMask(delegate
									{
										SetResultDetail(_machineID ,rewardDatas ,onClose ,NavBar.NavBarMode._0Normal );
										StartCoroutine(HideBlackMask(0.5f));
									}));
								};
								
								System.Action failCallback = () =>
								{
									status = Status.ShowResult;
									Utility.hideHalfLoadingIndicator();
								};
								
								APIRequest.APICall(APIPath.SummonPet , NetworkHandler.HTTP_METHOD_POST, parameter, successCallback, failCallback);
								
							}, delegate
							{
								status = Status.ShowResult;
							});
		}
		else
		{
			status = Status.ShowResult;
		}
	}

	/// <summary>
	/// Waits 0.35 s, then shows a notice whose message key is popup_no_ followed by the lower-cased
	/// name of the machine's MultiCost reward type.
	/// </summary>
	protected virtual IEnumerator showAlert()
	{
		
		yield return new WaitForSeconds(0.35f);
		
		string scriptKey = ServerSettingManager.Instance.dict_GachaSettings[_machineID].MultiCost.RewardType.ToString().ToLower();
		
		Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("popup_no_" + scriptKey),string.Empty);
	}

	/// <summary>
	/// Skips to the results. Setting showCount to the reward count makes ShowContent take the
	/// results branch, and StopAllCoroutines first halts every running animation step on this
	/// object.
	/// </summary>
	public void SkipAniamtion()
	{
		showCount = _resultDataList.Count;
		StopAllCoroutines();
		ShowContent();
	}

	/// <summary>
	/// Fades the mask in from transparent to black over 0.5 s and then runs callBack. Does nothing,
	/// callback included, if the mask is already showing.
	/// </summary>
	public IEnumerator ShowBlackMask(System.Action callBack = null)
	{
		if (!showMask)
		{
			showMask = true;
			blackMask.color = new Color(0, 0, 0, 1);
			blackMask.gameObject.SetActive(true);
			TweenAlpha.BeginFrom(blackMask.gameObject, 0.5f, 0);
			yield return new WaitForSeconds(0.5f);
			if (callBack != null)
			{
				callBack();
			}
		}

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Fades the mask out over time seconds, deactivates it, and then runs callBack. Does nothing,
	/// callback included, if the mask is not showing.
	/// </summary>
	public IEnumerator HideBlackMask(float time = 0.5f,System.Action callBack = null)
	{
		if (showMask)
		{
			showMask = false;
			blackMask.color = new Color(0, 0, 0, 0);
			TweenAlpha.BeginFrom(blackMask.gameObject, time, 1);
			yield return new WaitForSeconds(time);
			blackMask.gameObject.SetActive(false);
			if(callBack != null)
			{
				callBack();
			}
		}
		yield return new WaitForEndOfFrame();
	}

}
