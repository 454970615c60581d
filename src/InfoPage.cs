/*
 * Detail page for one album entry, filled either from a character through
 * Setup(CharacterBaseInfo_v2) or from a companion through Setup(UserCompanionRecord). The
 * character path writes profile labels from the pet config, builds the animated background and
 * plays the star animation saved in PlayerPrefs. The companion path writes its labels, spawns the
 * companion's Spine object and counts collected episode animations. The pet and companion fields
 * record which path ran and are read later by the button handlers, the gallery toggle and
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.Assertions;
using GameEngine_Pet;

public class InfoPage : PageControllerBase {

	public bool isFullView;
	public GameObject bgObject;
	public GameObject fvbgObject;
	public UIWidget petBGContainer;
	public PetPanel petBG;
	public Pet PetBGSpine;
	/// <summary>
	/// Spine instance made by CreateMonsterSpine; OnEnable rebuilds it when its data asset is gone.
	/// </summary>
	SkeletonAnimation skeleton;

    public UIPanel backGround;
	public UISprite rarityIcon;

	public CharacterBaseInfo_v2 pet;
	public UserCompanionRecord companion;

    [Header("Character Info")]
	public UILabel cName;
	public UILabel cHeight;
	public UILabel cWeight;
	public UILabel cBirthday;
	public UILabel cClub;
	public UILabel cAge;
	public UILabel cBodySize;
	public UILabel cHobbies;
	public UILabel cIntro;

    [Header("Monster Info")]
    public UILabel mName;
	public UILabel mHeight;
	public UILabel mWeight;
	public UILabel mBirthday;
	public UILabel mRace;
	public UILabel mHobbies;
	public UILabel mIntro;

    public GameObject normalView;
	public GameObject fullView;
	public GameObject closeFullViewButton;
	public GameObject characterBoard;
	public GameObject monsterBoard;
	public UILabel GalleryLabel;
	public UILabel VideoLabel;
    public UIButton eventAlbumButton;
    public PetDetailFullViewButton fullViewBtnController;

	public ImageFromFile backgroundImage;

	public override void pageSignature () {
		signature = PageSignature.TeamArrangementPage;
	}

	public override void Start ()
	{
        backGround.sortingOrder = -1;
		
	}

	public void OnEnable()
	{
		SetVideoText ();
		// Rebuilds only when a companion skeleton exists but has lost its data asset: it removes
		// the object two levels above the skeleton, then spawns a fresh one from companion.id.
		if (skeleton != null && skeleton.skeletonDataAsset == null) {
			Destroy (skeleton.transform.parent.parent.gameObject);
			CreateMonsterSpine ();
		}
	}


	void OnDestroy () {
		if (this.pet != null) {
			// Only the character Setup sets pet, so only that path has a background to release.
			AssetsManager.UnloadPetBG (pet.pet_id);
		}
	}

	public void Setup(GameEngine_Pet.CharacterBaseInfo_v2 pet)
	{

		Title = Localization.Get("CHARACTER_INFO");
		this.cName.text = pet.Name;

		backgroundImage.Unload ();
		backgroundImage.LoadTex ("/menu/album_bg.png");

		// The indexer throws if the config has no entry for this pet_id.
		PetConfigData petConfigData = GameEngine_Pet.PetConfigManager.instance.petConfigMap[pet.pet_id];
		this.cHeight.text = petConfigData.height;
		this.cWeight.text = petConfigData.weight;
		this.cAge.text = petConfigData.age;
		this.cBodySize.text = petConfigData.info_body_size;
		this.cBirthday.text = petConfigData.birthday;
		// With no clan, the label keeps whatever text it had before.
		if(petConfigData.ClanList.Count >0)
		{
			this.cClub.text = petConfigData.ClanList[0].Clan;
		}
		this.cHobbies.text = petConfigData.hobbies;
		this.cIntro.text = petConfigData.intro + "\n";

        StartupUIMode = NavBar.NavBarMode._1HiddenBottomBar;

		this.pet = pet;
		this.characterBoard.SetActive (true);
		this.monsterBoard.SetActive (false);

		rarityIcon.gameObject.SetActive (true);
		rarityIcon.spriteName = "rare_" + pet.rarity.ToString ().ToLower ();

		CreatePetBigBG (pet.pet_id);
        if (PetBGSpine != null)
        {
			// Defaults to star 1 when nothing was saved. The key combines the server prefix and
			// pet id, so each server and pet keeps its own choice. OnClickChangeCardViewStar
			// writes it.
			string starCount="1";
			string pet_idBg = MainGameController.RunningGame.playerInfo.ServerPrefix+"Pet" + pet.pet_id + "_BG";
			if (PlayerPrefs.HasKey (pet_idBg)) {
				starCount = PlayerPrefs.GetString (pet_idBg);
			}
			ChangeBGSpine (int.Parse(starCount));
        }

		// starId is zero-based, so starId 2 shows 3/5 and a missing SerialPetData shows 1/5.
		GalleryLabel.text = ((pet.SerialPetData == null ? 0 : pet.SerialPetData.starId) + 1) + "/" + "5";

        fullViewBtnController.SetUp(pet.SerialPetData == null ? 0 : pet.SerialPetData.starId, pet.pet_id);
        // Enabled only when the first CG setting holds at least one CG entry; the Count checks
        // guard both [0] accesses.
        eventAlbumButton.isEnabled = petConfigData.cgSettingList.Count > 0 && petConfigData.cgSettingList[0].cgInfoList.Count > 0;
        backGround.sortingOrder = -1;
    }

	public void Setup(UserCompanionRecord companion)
	{
		Title = Localization.Get("MONSTER_INFO");
		backgroundImage.Unload ();
		backgroundImage.LoadTex ("/menu/album_bg2.png");

		CompanionSetting monsterConfigData = CompanionManager.Instance.CompanionSettings[companion.id];

		this.mName.text = monsterConfigData.name;
		this.mHeight.text = monsterConfigData.height;
		this.mWeight.text = monsterConfigData.weight;
		this.mBirthday.text = monsterConfigData.birthday;
		this.mRace.text= monsterConfigData.race;
		this.mHobbies.text = monsterConfigData.hobbies;
		this.mIntro.text = monsterConfigData.intro + "\n";

        StartupUIMode = NavBar.NavBarMode._1HiddenBottomBar;
		this.companion = companion;

		characterBoard.SetActive (false);
		monsterBoard.SetActive (true);
		rarityIcon.gameObject.SetActive (false);
		CreateMonsterSpine ();
		SetVideoText ();
		backGround.sortingOrder = -1;
    }

	public void CreatePetBigBG (string petID)
    {
        AssetsManager.CreatePetAnimationSpine(petID, petBGContainer.gameObject, out petBG);
        if (petBG != null) {
            PetBGSpine = petBG._petObject.GetComponent<Pet>();
        }
    }

	public void ChangeBGSpine(int starID)
    {
        if (PetBGSpine != null)
        {
            SkeletonAnimation pet = PetBGSpine.SkeletonAnim;
            if (pet != null)
            {
                pet.enabled = true;
                // Tracks are cleared first so no earlier star animation keeps playing; the new one
                // loops on track 0.
                pet.state.ClearTracks();
                pet.state.SetAnimation(0, "star"+starID.ToString(), true);

				pet.gameObject.GetComponent<MeshRenderer>().sortingOrder = 4;
            }
        }
    }

    public void OnClickChangeCardViewStar(GameObject sender)
    {
		string pet_idBg = MainGameController.RunningGame.playerInfo.ServerPrefix+"Pet" + pet.pet_id + "_BG";
		// The button's GameObject name must be an integer string, since int.Parse throws
		// otherwise, and pet must already be set by the character Setup. Saving the name lets
		// Setup restore the same star next time.
		PlayerPrefs.SetString (pet_idBg,sender.name);
        ChangeBGSpine(int.Parse (sender.name));
    }

	public void CreateMonsterSpine(){
		GameObject skeletonPrefab = AssetsManager.LoadCompanionSpine(companion.id);
		if (skeletonPrefab != null) {
			// Parented to this page's transform, so it is destroyed together with the page.
			GameObject skletonObject = Instantiate (skeletonPrefab, transform) as GameObject;
			skeleton = skletonObject.GetComponentInChildren<SkeletonAnimation> ();
			skeleton.gameObject.GetComponent<MeshRenderer>().sortingOrder = 4;
			skeleton.state.SetAnimation (0, "Train_Idle", true);
		}
	}

    public void SetVideoText()
    {
		if (this.companion != null) {
			
			int collect = 0;
			int total = 0;
			int episodesIndex = 1;

			// Episodes and phases are numbered from 1, and phases restart for each episode. For
			// example, two episodes with 3 and 2 phases check (1,1), (1,2), (1,3), (2,1) and
			// (2,2), giving a total of 5.
			foreach (var s in CompanionManager.Instance.CompanionAnimationSetting [companion.id]) {
				
				int phaseIndex = 1;
				foreach (var e in s.Value) {
					if (CompanionSettingHelper.GetEpisodeAnimationStatus (companion.id, episodesIndex, phaseIndex) == CompanionAnimationSetting.AnimationStatus.Collected) {
						collect++;
					}
					phaseIndex++;
					total++;
				}
				episodesIndex++;
			}
			this.VideoLabel.text = collect + "/" + total;

		}
    }

	//Callback of Button 回憶畫廊	
	public void GalleryButtonClick()
	{
		this.normalView.SetActive(false);
		this.closeFullViewButton.SetActive(true);
		// The full view opens only for characters; for companions, only the normal view is hidden.
		if (pet != null && companion == null) {
			fullView.SetActive(true);
		}
	}

    public void EventAlbumClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // The page prefab is loaded from Resources, set up with this pet and pushed as a new
        // navigation layer.
        var go = Instantiate(Resources.Load("Prefabs/Pages UI/Event/EventAlbum/EventAlbumPage") as GameObject);
        var page = go.GetComponent<EventAlbumPage>();
        page.Setup(pet);
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
    }

	public void VideoButtonClick()
	{
		CompanionSetting setting;
		// TryGetValue makes a companion without settings a no-op instead of a throw; companion
		// itself must be non-null.
		if (CompanionManager.Instance.CompanionSettings.TryGetValue (companion.id, out setting)) {
			MainPageController.instance.SwitchEpisodeGalleryViewPage (setting);
		}
	}

	public void ExitButtonClick()
	{
		// Undoes GalleryButtonClick, restoring the normal view and hiding both full-view objects.
		this.normalView.SetActive(true);
		this.fullView.SetActive(false);
		this.closeFullViewButton.SetActive(false);

	}
}
