/*
 * Builds one wine cell per wine entry of the current event when the popup starts, linking each
 * cell to the main page and this popup.
 */
using UnityEngine;

public class EventMoraChooseWinePopup : PopupPageContainer
{
	public UITable cellTable;
	public GameObject winecell;
	public EventMoraMainPage eventMoraMainPage;

	protected override void Start()
	{
		base.Start();
		Setup();
	}

	public void Setup()
	{
		foreach (var x in EventMoraManager.CurrentEventSetting().wineDataList)
		{
			var newCell = Instantiate(winecell, cellTable.transform).GetComponent<EventMoraWineCell>();
			newCell.Setup(x, eventMoraMainPage, this);
		}

		// Runs after all cells exist so the table lays them out together.
		cellTable.Reposition();
	}
}
