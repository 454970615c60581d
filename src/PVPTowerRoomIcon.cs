/*
 * Stands for one room on the tower map. SetupIcon, called by the tower page after the index is
 * set, shows the first pet of that battle's team and the room number. It then marks the room
 * against currentLevel: locked ahead, completed behind, and bobbing on the current room. Clicking
 * a cleared room only shows an alert; any other room opens the enemy detail popup for its battle.
 */
using UnityEngine;

public class PVPTowerRoomIcon : MonoBehaviour
{

	public PetIconController_v2 petIconPrefab;
	public UILabel levelLabel;
	public UISprite locker;
	public UISprite completed;
	public int index;
	private PetIconController_v2 icon;
	public GameObject TweenTarget;

	public void SetupIcon()
	{
		icon = GameObject.Instantiate<PetIconController_v2>(petIconPrefab, TweenTarget.transform);
		icon.transform.localPosition = new Vector3(0, 6);
		// Find with an always-true predicate returns the team's first pet, or null when the list
		// is empty.
		icon.setupIcon(PVPTowerManager.instance.battleList[index].team.PetList.Find((p) => true), PetIconController_v2.Mode.Normal, false, false, false);
		icon.DisplayMode = PetIconController_v2.Mode.Selection;
		icon.promptRoot.Disable();
		icon._iconClicked = OnIconClicked;
		icon.longPressed = OnIconLongPress;
		// Rooms are numbered from 1, so index 0 reads "1".
		levelLabel.text = (index + 1).ToString();

		// Both markers start hidden, so only the branch that matches below turns one on.
		locker.gameObject.SetActive(false);
		completed.gameObject.SetActive(false);
		if (index > PVPTowerManager.instance.currentLevel)
		{
			locker.gameObject.SetActive(true);
		}

		if (index < PVPTowerManager.instance.currentLevel)
		{
            completed.gameObject.SetActive(true);
		}

		if (index == PVPTowerManager.instance.currentLevel)
		{
			// A new tween is added that ping-pongs between the current spot and 10 units above it.
			TweenPosition tweenPos = TweenTarget.AddComponent<TweenPosition>();
			tweenPos.to = TweenTarget.transform.localPosition + Vector3.up * 10;
			tweenPos.from = TweenTarget.transform.localPosition;
			tweenPos.style = UITweener.Style.PingPong;
			tweenPos.PlayForward();
		}
	}

	public void OnIconLongPress(PetIconController_v2 icon)
	{
		Debug.Log("on long press");
	}

	public void OnIconClicked(PetIconController_v2 icon)
	{
		// Locked rooms ahead of currentLevel also reach the popup below; only cleared rooms are
		// stopped.
		if (PVPTowerManager.instance.currentLevel > index)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("PVPTower_LevelCompleted"), 2f, "FF2B00FF", 10002);

			return;
		}

		GameObject res = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/PVPTowerUI/PVPTowerEnemyDetailPopup") as GameObject);
		PVPTowerEnemyDetailPopup enemyPopup = res.GetComponent<PVPTowerEnemyDetailPopup>();
		if (enemyPopup != null)
		{
			enemyPopup.Setup(PVPTowerManager.instance.battleList[index]);
		}
	}
}
