/*
 * Popup showing an item's icon and name over a two-column scrolling list of location cells.
 * Closing it plays the cancel sound before the base close runs.
 */
using UnityEngine;

public class ItemLocationPopup : PopupPageContainer {

	[SerializeField] private RewardIconController m_RewardIcon;
	[SerializeField] private UILabel m_ItemName;
	[SerializeField] private UIScrollModule m_ScrollModule;

	protected void Start() {
		base.Start();
		// Pool of 4 cells, two columns per row.
		StartCoroutine (m_ScrollModule.initPool (4, LocationCellUpdate, columnLimit: 2));
	}

	private void LocationCellUpdate(GameObject go, object data) {
		var cell = go.GetComponent<LocationCell> ();

	}

	public override void OnClose() {
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_cancel);
		base.OnClose();
	}
}
