/*
 * Provides a debug setup UI for pet-versus-pet battles. PetPVPSimEditBtn holds one slot's pet
 * data, extra stats and damage modifiers, and opens a PetPVPSimPetEdit page that fills text inputs
 * from those values. When the page's confirm button is pressed, it parses the inputs back into
 * values and returns them through a callback, which the button forwards with its slot index.
 * PetPVPSimGodEdit does the same for god data, reusing the inherited inputs. PetTestSetup
 * downloads and unzips assets and loads battle settings, then builds player, enemy and god input
 * rows that are prefilled from PlayerPrefs and saved back when the start button is pressed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using GameEngine_Pet;

public class PetPVPSimEditBtn : MonoBehaviour
{
	public UIButton editButton;
	public PetPVPSimPetEdit editPage;
	public UILabel btnLabel;
	/// <summary>
	/// Slot-level listener that receives this button's index along with the latest pet data, stats
	/// and modifiers; it is set in Setup and called again after every confirmed edit.
	/// </summary>
	UnityAction<int,PetSerializedData_v2,BattleAbility,DamageModification> OnPetChange;
	Transform canvas;
	int myIndex;
	PetSerializedData_v2 currentData;
	BattleAbility currentStat;
	DamageModification currentModify;
	/// <summary>
	/// The edit page that is currently open. While it refers to a live object, OpenEditPet does
	/// nothing, so at most one page per button exists at a time.
	/// </summary>
	PetPVPSimPetEdit currentPage;

	void Start ()
	{

	}

	/// <summary>
	/// Stores the slot state and wires the button to open the editor. If petData is non-null, the
	/// listener is called right away, so the owner receives the initial state without waiting for
	/// an edit.
	/// </summary>
	public void Setup (int index, PetSerializedData_v2 petData, BattleAbility extra, DamageModification damageModify, UnityAction<int,PetSerializedData_v2,BattleAbility,DamageModification> onPetChanged)
	{
		// Each call to Setup adds another click delegate to the button.
		editButton.onClick.Add (new EventDelegate (() => {
			OpenEditPet (index, petData);
		}));
		OnPetChange = onPetChanged;
		myIndex = index;
		currentData = petData;
		currentStat = extra;
		currentModify = damageModify;
		if (currentData != null) {
			 onPetChanged (myIndex, currentData, extra, damageModify);
		}
	}
	/// <summary>
	/// Both parameters are ignored; the page is filled from the stored current fields, so it shows
	/// the last confirmed values rather than the ones passed to Setup.
	/// </summary>
	void OpenEditPet (int index, PetSerializedData_v2 petData)
	{
		// Unity's overloaded == treats a destroyed object as null, so after the page below is
		// destroyed, a later click can open a fresh one.
		if (currentPage == null) {
			var page = Instantiate (editPage);
			currentPage = page;
			page.setData(currentData, currentStat,currentModify);
			// Replaces the page's callback so that a confirm updates this slot's stored state
			// first and then reports it upward with myIndex.
			page.OnPetChange = (PetSerializedData_v2 update, BattleAbility ability, DamageModification damageModify) => {
				currentData = update;
				currentStat = ability;
				currentModify = damageModify;
				// The page is destroyed only when a slot listener exists; otherwise it stays open.
				// Setting page to null clears only the captured local, not currentPage.
				if (OnPetChange != null) {
					OnPetChange (myIndex, update, ability, damageModify);
					Destroy(page.gameObject);
					page = null;
				}
			};
		}

	}
}
public class PetPVPSimGodEdit : PetPVPSimPetEdit
{
	/// <summary>
	/// Hides the base callback with a god-specific signature, so the base OnPetChange that
	/// PetPVPSimEditBtn assigns is a separate field from this one.
	/// </summary>
	public new UnityAction<GodSerializedData> OnPetChange;
	GodSerializedData currentData;
	/// <summary>
	/// Star is shown one-based: a starData.Id of 2 appears as "3", and the confirm handler
	/// subtracts 1 to get back to 2. Null data leaves the inputs unchanged.
	/// </summary>
	public void setData (GameEngine_Pet.GodSerializedData data)
	{
		currentData = data;
		if (data != null) {
			petId.value = data.pet_id.ToString ();
			star.value = (data.starData.Id+ 1).ToString ();
			level.value = data.currentLv.ToString ();
		}
	}

	void Start ()
	{
		confimBtn.onClick.Add (new EventDelegate (() => {
			try
			{
				GodSerializedData petData = null;
				if (!string.IsNullOrEmpty (petId.value)) {
					// An empty pet id skips creation and reports null. Level and star are parsed
					// only when an id is present, so bad text there throws into the catch.
					petData = PetConfigDataHelper.CreateRawGodData (GodInfoManager.Instance.GetGodInfo (petId.value), int.Parse (level.value), int.Parse (star.value) - 1);
				}
				if (OnPetChange != null) {
					OnPetChange (petData);
				}
			}catch(Exception e)
			{
				Debug.LogException(e);
				if (OnPetChange != null) {
					OnPetChange(currentData);
				}
			}		
		}));
	}
}
public class PetPVPSimPetEdit : MonoBehaviour
{
	/// <summary>
	/// Receives the parsed pet, stats and modifiers on confirm, or the previous values when parsing
	/// fails.
	/// </summary>
	public UnityAction<PetSerializedData_v2,BattleAbility,DamageModification> OnPetChange;
	public UIInput petId, quality, star, level,attack,regen,hp,speed;
	public UIInput critRate,critDamage,blockRate,blockDamagePercent,
	allDamageIncrease,allDamageReduction,regenPercent;
	BattleAbility extraAbility;
	PetSerializedData_v2 currentData;
	public UIButton confimBtn;
	/// <summary>
	/// A default DamageModification has all three fields set to 0.
	/// </summary>
	DamageModification damageModification = default(DamageModification);
	/// <summary>
	/// A null ability becomes an empty BattleAbility, so the later field reads cannot fail on null.
	/// The inputs are written only when data is non-null; otherwise they keep whatever text they
	/// had.
	/// </summary>
	public void setData (GameEngine_Pet.PetSerializedData_v2 data, BattleAbility ability = null,DamageModification damageModification = default(DamageModification))
	{
		if (ability == null)
		{
			ability = new BattleAbility();
		}
		extraAbility = ability;
		currentData = data;
		this.damageModification = damageModification;
		if (data != null) {
			petId.value = data.pet_id.ToString ();
			// Quality and star ids are zero-based internally and shown one-based: qualityId 0
			// becomes "1". The confirm handler reverses this by subtracting 1.
			quality.value = (data.qualityId + 1).ToString ();
			star.value = (data.starId + 1).ToString ();
			level.value = data.currentLv.ToString ();
			attack.value = extraAbility.atk.ToString();
			hp.value = extraAbility.hp.ToString();
			regen.value = extraAbility.rhp.ToString();
			speed.value = extraAbility.speed.ToString();
			critRate.value = extraAbility.critRate.ToString();
			critDamage.value = extraAbility.critDamage.ToString();
			blockRate.value = extraAbility.blockRate.ToString();
			blockDamagePercent.value = extraAbility.blockPercent.ToString();

			allDamageIncrease.value = damageModification.allDamageIncrease.ToString();
			allDamageReduction.value = damageModification.allDamageReduction.ToString();
			regenPercent.value = damageModification.regenPercent.ToString();
		}
	}

	/// <summary>
	/// Registers the confirm handler, which parses every input with int.Parse and reports the
	/// result.
	/// </summary>
	void Start ()
	{
		confimBtn.onClick.Add (new EventDelegate (() => {
			try
			{
				PetSerializedData_v2 petData = null;
				if (!string.IsNullOrEmpty (petId.value)) {
					petData = PetConfigDataHelper.CreateRawPetData (PetConfigManager.instance.GetPetConfigData (petId.value), int.Parse (level.value), int.Parse (star.value) - 1, int.Parse (quality.value) - 1);
				}
				// Every stat field must hold an integer string, because an empty or non-numeric
				// field throws. Stats are parsed even when the pet id is empty, so a null pet can
				// still carry stats.
				extraAbility = new BattleAbility(int.Parse(hp.value),int.Parse(attack.value),int.Parse(regen.value),int.Parse(speed.value),int.Parse(critRate.value),int.Parse(critDamage.value)
				,int.Parse(blockRate.value),int.Parse(blockDamagePercent.value),0f);
				// This runs after extraAbility has already been replaced, so a parse failure here
				// still sends the new stats with the old modifiers to the catch branch.
				damageModification = new DamageModification(int.Parse(allDamageIncrease.value),int.Parse(allDamageReduction.value),int.Parse(regenPercent.value));
				if (OnPetChange != null) {
					OnPetChange (petData, extraAbility,damageModification);
				}
			}catch(Exception e)
			{
				Debug.LogException(e);
				if (OnPetChange != null) {
					OnPetChange(currentData, extraAbility,damageModification);
				}
			}		
		}));
	}
}
/// <summary>
/// A value type holding integer modifiers that are copied through the edit page, the edit button
/// and the slot listener.
/// </summary>
public struct DamageModification
{
    public int allDamageIncrease;
    public int allDamageReduction;
    public int regenPercent;
    public DamageModification(int allDamageIncrease, int allDamageReduction, int regenPercent)
    {
        this.allDamageIncrease = allDamageIncrease;
        this.allDamageReduction = allDamageReduction;
        this.regenPercent = regenPercent;
    }
}
public class PetTestSetup : MonoBehaviour
{
	public InputEntity inputEntityPrefab;
	public UIGrid grid;
	public UIButton startBtn;
	string petId;
	string enemyPetId;
	string godPetId;
	bool initialized = false;
	AssetsDownloader downloader;
	public UILabel messageLabel;
	bool updateFinish = false;

	/// <summary>
	/// String defaults used when PlayerPrefs has no saved value for a given pet id.
	/// </summary>
	public string petStar = "3", petQuality = "3", petSkill = string.Empty, petLevel = "10",
	petPassiveSkill = string.Empty, petSkillLevel = "0";
	string enemyPetStar = "3", enemyPetQuality = "3", enemyPetSkill = string.Empty, enemyPetLevel = "10",
	enemyPetPassiveSkill = string.Empty, enemyPetSkillLevel = "0";
	string godPetStar = "3", godPetQuality = "3", godPetSkill = string.Empty, godPetLevel = "10",
	godPetPassiveSkill = string.Empty, godPetSkillLevel = "0";

	void Start ()
	{
		messageLabel.text = "Please Build with Correnct Setting";
	}

	/// <summary>
	/// Runs the asset update only once per component, because initialized stays true afterward. It
	/// then shows the start button and the three setup sections, which are added to the grid in
	/// order.
	/// </summary>
	IEnumerator DoStart ()
	{
		messageLabel.text = "Initializing...";
		startBtn.gameObject.SetActive (false);
		if (!initialized) {
			yield return StartCoroutine (StartUpdateProcess ());
		}
		messageLabel.text = "Set up Player Pet";
		startBtn.gameObject.SetActive (true);
		// The button hides itself on click so that it cannot start a second battle while loading.
		startBtn.onClick.Add (new EventDelegate (() => {
			startBtn.gameObject.SetActive (false);
			StartDummyBattleGame ();
		}));
		ShowPlayerSetupUI ();
		ShowEnemySetupUI ();
		ShowGodSetupUI ();
	}

	/// <summary>
	/// Each step waits for the previous one: check, download, unzip, then load battle settings.
	/// initialized becomes true only after the last step, which stops Update from showing progress.
	/// </summary>
	IEnumerator StartUpdateProcess ()
	{
		updateFinish = false;
		Config.Language = "zh";
		downloader = NGUITools.AddMissingComponent<AssetsDownloader> (gameObject);
		yield return downloader.CheckDownload (false);
		yield return downloader.StartDowload ();
		yield return downloader.UnZip (null, false);
		yield return MainGameController.LoadBattleSetting ();
		updateFinish = true;
		initialized = true;
	}

	void ShowPlayerSetupUI ()
	{
		var label = GameObject.Instantiate (messageLabel, grid.transform);
		label.text = "Player Pet Info";
		// The last used id is stored under "LastTestPet". Every other field is stored under a key
		// built from that id, such as "LastTestPet.7.Star" for id 7. Without a saved id, the field
		// shows "input petId".
		var p = PlayerPrefs.GetString ("LastTestPet", "input petId");
		petId = p;
		petStar = PlayerPrefs.GetString (string.Format ("LastTestPet.{0}.Star", p), petStar);
		petQuality = PlayerPrefs.GetString (string.Format ("LastTestPet.{0}.Quality", p), petQuality);
		petSkill = PlayerPrefs.GetString (string.Format ("LastTestPet.{0}.Skill", p), petSkill);
		petLevel = PlayerPrefs.GetString (string.Format ("LastTestPet.{0}.Level", p), petLevel);
		petPassiveSkill = PlayerPrefs.GetString (string.Format ("LastTestPet.{0}.PassiveSkill", p), petPassiveSkill);
		// Each input row writes its value back into a field through its callback; nothing is saved
		// until StartDummyBattleGame runs.
		var petIdEntity = CreateInputEntity ("PetId", p, (string petId) => {
			this.petId = petId;
		});
		var starEntity = CreateInputEntity ("Star", petStar, (string star) => {
			petStar = star;
		});
		var petQualiyEntity = CreateInputEntity ("Quality", petQuality, (string quality) => {
			petQuality = quality;
		});
		var skillEntity = CreateInputEntity ("SkillId", petSkill, (string skillId) => {
			petSkill = skillId;
		});
		var lvEntity = CreateInputEntity ("Level", petLevel, (string level) => {
			petLevel = level;
		});
		var passiveSkillEntity = CreateInputEntity ("PassiveSkill", petPassiveSkill, (string skill) => {
			petPassiveSkill = skill;
		});
		// Repositions the grid after all rows have been added, so the label and the six inputs are
		// laid out together.
		grid.Reposition ();
	}

	/// <summary>
	/// Mirrors ShowPlayerSetupUI, but uses the "LastTestEnemyPet" key prefix and the enemy fields.
	/// </summary>
	void ShowEnemySetupUI ()
	{
		var label = GameObject.Instantiate (messageLabel, grid.transform);
		label.text = "Enemy Pet Info";
		var p = PlayerPrefs.GetString ("LastTestEnemyPet", "input petId");
		enemyPetId = p;
		enemyPetStar = PlayerPrefs.GetString (string.Format ("LastTestEnemyPet.{0}.Star", p), enemyPetStar);
		enemyPetQuality = PlayerPrefs.GetString (string.Format ("LastTestEnemyPet.{0}.Quality", p), enemyPetQuality);
		enemyPetSkill = PlayerPrefs.GetString (string.Format ("LastTestEnemyPet.{0}.Skill", p), enemyPetSkill);
		enemyPetLevel = PlayerPrefs.GetString (string.Format ("LastTestEnemyPet.{0}.Level", p), enemyPetLevel);
		enemyPetPassiveSkill = PlayerPrefs.GetString (string.Format ("LastTestEnemyPet.{0}.PassiveSkill", p), enemyPetPassiveSkill);
		var petIdEntity = CreateInputEntity ("PetId", p, (string petId) => {
			enemyPetId = petId;
		});
		var starEntity = CreateInputEntity ("Star", enemyPetStar, (string star) => {
			enemyPetStar = star;
		});
		var petQualiyEntity = CreateInputEntity ("Quality", enemyPetQuality, (string quality) => {
			enemyPetQuality = quality;
		});
		var skillEntity = CreateInputEntity ("SkillId", enemyPetSkill, (string skillId) => {
			enemyPetSkill = skillId;
		});
		var lvEntity = CreateInputEntity ("Level", enemyPetLevel, (string level) => {
			enemyPetLevel = level;
		});
		var passiveSkillEntity = CreateInputEntity ("PassiveSkill", enemyPetPassiveSkill, (string skill) => {
			enemyPetPassiveSkill = skill;
		});
		grid.Reposition ();
	}
	/// <summary>
	/// Mirrors ShowPlayerSetupUI, but uses the "LastTestGodPet" key prefix and the god fields.
	/// </summary>
	void ShowGodSetupUI ()
	{
		var label = GameObject.Instantiate (messageLabel, grid.transform);
		label.text = "God Pet Info";
		var p = PlayerPrefs.GetString ("LastTestGodPet", "input petId");
		godPetId = p;
		godPetStar = PlayerPrefs.GetString (string.Format ("LastTestGodPet.{0}.Star", p), godPetStar);
		godPetQuality = PlayerPrefs.GetString (string.Format ("LastTestGodPet.{0}.Quality", p), godPetQuality);
		godPetSkill = PlayerPrefs.GetString (string.Format ("LastTestGodPet.{0}.Skill", p), godPetSkill);
		godPetLevel = PlayerPrefs.GetString (string.Format ("LastTestGodPet.{0}.Level", p), godPetLevel);
		godPetPassiveSkill = PlayerPrefs.GetString (string.Format ("LastTestGodPet.{0}.PassiveSkill", p), godPetPassiveSkill);
		var petIdEntity = CreateInputEntity ("PetId", p, (string petId) => {
			godPetId = petId;
		});
		var starEntity = CreateInputEntity ("Star", godPetStar, (string star) => {
			godPetStar = star;
		});
		var petQualiyEntity = CreateInputEntity ("Quality", godPetQuality, (string quality) => {
			godPetQuality = quality;
		});
		var skillEntity = CreateInputEntity ("SkillId", godPetSkill, (string skillId) => {
			godPetSkill = skillId;
		});
		var lvEntity = CreateInputEntity ("Level", godPetLevel, (string level) => {
			godPetLevel = level;
		});
		var passiveSkillEntity = CreateInputEntity ("PassiveSkill", godPetPassiveSkill, (string skill) => {
			godPetPassiveSkill = skill;
		});
		grid.Reposition ();
	}

	/// <summary>
	/// Saves the current id of each group, plus each field under a key that includes that id, so
	/// the next run restores them. Changing an id therefore stores its fields under new keys.
	/// </summary>
	void StartDummyBattleGame ()
	{
		PlayerPrefs.SetString ("LastTestPet", petId);
		PlayerPrefs.SetString (string.Format ("LastTestPet.{0}.Star", petId), petStar);
		PlayerPrefs.SetString (string.Format ("LastTestPet.{0}.Quality", petId), petQuality);
		PlayerPrefs.SetString (string.Format ("LastTestPet.{0}.Skill", petId), petSkill);
		PlayerPrefs.SetString (string.Format ("LastTestPet.{0}.Level", petId), petLevel);
		PlayerPrefs.SetString (string.Format ("LastTestPet.{0}.PassiveSkill", petId), petPassiveSkill);

		PlayerPrefs.SetString ("LastTestEnemyPet", enemyPetId);
		PlayerPrefs.SetString (string.Format ("LastTestEnemyPet.{0}.Star", enemyPetId), enemyPetStar);
		PlayerPrefs.SetString (string.Format ("LastTestEnemyPet.{0}.Quality", enemyPetId), enemyPetQuality);
		PlayerPrefs.SetString (string.Format ("LastTestEnemyPet.{0}.Skill", enemyPetId), enemyPetSkill);
		PlayerPrefs.SetString (string.Format ("LastTestEnemyPet.{0}.Level", enemyPetId), enemyPetLevel);
		PlayerPrefs.SetString (string.Format ("LastTestEnemyPet.{0}.PassiveSkill", enemyPetId), enemyPetPassiveSkill);

		PlayerPrefs.SetString ("LastTestGodPet", godPetId);
		PlayerPrefs.SetString (string.Format ("LastTestGodPet.{0}.Star", godPetId), godPetStar);
		PlayerPrefs.SetString (string.Format ("LastTestGodPet.{0}.Quality", godPetId), godPetQuality);
		PlayerPrefs.SetString (string.Format ("LastTestGodPet.{0}.Skill", godPetId), godPetSkill);
		PlayerPrefs.SetString (string.Format ("LastTestGodPet.{0}.Level", godPetId), godPetLevel);
		PlayerPrefs.SetString (string.Format ("LastTestGodPet.{0}.PassiveSkill", godPetId), godPetPassiveSkill);

		StartCoroutine (loadGame ());
	}

	/// <summary>
	/// Instantiates a row under the grid and passes its label, initial text and submit callback to
	/// the row's Setup.
	/// </summary>
	InputEntity CreateInputEntity (string name, string defaultText, System.Action<string> inInputSubmit)
	{
		var entity = GameObject.Instantiate (inputEntityPrefab, grid.transform);
		entity.Setup (name, defaultText, inInputSubmit);
		return entity;
	}

	void Update ()
	{
		if (downloader != null && !initialized) {
			// Percent is scaled by 100 for display, so a value of 0.25 shows as "Updating: 25%".
			messageLabel.text = "Updating: " + downloader.percent * 100 + "%";
		}
	}

	/// <summary>
	/// The yield sits outside the try because C# does not allow yield return inside a try block
	/// that has a catch clause. If an exception occurs, its stack trace is shown and the start
	/// button is restored so another attempt can be made.
	/// </summary>
	IEnumerator loadGame ()
	{
		try
		{
			messageLabel.text = "loading...";
		}catch(Exception e)
		{
			messageLabel.text = e.StackTrace;
			Debug.LogException(e);
			startBtn.gameObject.SetActive(true);
		}
		yield return null;
	}
}
