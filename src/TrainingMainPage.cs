/*
 * Companion list page: Start sets the title and calls SetupList, which rebuilds the grid with one
 * cell per companion setting the player owns and wires each cell to open that companion's
 * training.
 */
using UnityEngine;

/// <summary>
/// Boss training page: the companions the player owns; tapping one opens its training room.
/// </summary>
public class TrainingMainPage : PageControllerBase
{
	public UIGrid companionGrid;
	public GameObject companionCellPrefab;

	public override void pageSignature()
	{
		signature = PageSignature.Companion;
	}

	public override void Start()
	{
		base.Start();
		title = Localization.Get("TrainRoom");
		SetupList();
	}

	public void SetupList()
	{
		companionGrid.RemoveAllChild();
		foreach (var pair in CompanionManager.Instance.CompanionSettings)
		{
			// Settings whose key is absent from UserCompanions get no cell.
			if (!CompanionManager.Instance.UserCompanions.ContainsKey(pair.Key))
				continue;
			CompanionSetting setting = pair.Value;
			GameObject cell = NGUITools.AddChild(companionGrid.gameObject, companionCellPrefab);
			cell.name = "Companion_" + setting.id;
			cell.GetComponentInChildren<UILabel>().text = setting.name;
			// Each lambda captures its own setting, since the variable is declared inside the
			// loop.
			UIEventListener.Get(cell).onClick = (go) => MainPageController.instance.OpenCompanionTrain(setting);
		}
		companionGrid.Reposition();
	}
}
