using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup listing the player's death match records (the opponent and the outcome, newest first).
/// Choosing a record loads its three games into the battle cells; the replay button plays the
/// chosen record.
/// </summary>
public class DeathMatchRecordPopup : PopupPageContainer
{
	[SerializeField]
	protected UILabel _LabelClose;
	[SerializeField]
	protected DeathMatchBattleCell[] battleCells;
	[SerializeField]
	protected UIButton replayButton;
	[SerializeField]
	protected GameObject noRecordLabel;

	protected UIScrollModule _scrollModule;

	private DeathMatchRecord _selected;
	private bool _inited;

	protected override void Awake()
	{
		base.Awake();
		_scrollModule = GetComponent<UIScrollModule>();
	}

	void RecordCellUpdate(GameObject go, object data)
	{
		DeathMatchRecord record = (DeathMatchRecord)data;
		DeathMatchPlayerCell cell = go.GetComponent<DeathMatchPlayerCell>();
		record.player.battleStauts = record.isWin ? BattleResultStatus.Win : BattleResultStatus.Lose;
		cell.SetupPlayerData(record.player);
		cell.onClickCell = delegate { SelectRecord(record); };
	}

	/// <summary>
	/// Guarded so the scroll pool is set up once even if the popup is set up again.
	/// </summary>
	public void initPage()
	{
		if (_inited)
		{
			return;
		}
		_inited = true;
		TitleLabel.text = Localization.Get("pvpRecord");
		_LabelClose.text = Localization.Get("close");
		StartCoroutine(_scrollModule.initPool(5, RecordCellUpdate, 1, 2));
		replayButton.isEnabled = false;
		foreach (DeathMatchBattleCell cell in battleCells)
		{
			cell.gameObject.SetActive(false);
		}
	}

	public void SetupRecordList(Dictionary<int, DeathMatchRecord> recordList)
	{
		List<DeathMatchRecord> records = new List<DeathMatchRecord>(recordList.Values);
		records.Sort((x, y) => y.recordID.CompareTo(x.recordID));
		if (noRecordLabel != null)
		{
			noRecordLabel.SetActive(records.Count == 0);
		}
		_scrollModule.SetDataList(new List<object>(records.ToArray()));
	}

	private void SelectRecord(DeathMatchRecord record)
	{
		DeathMatchManager.instance.GetRecordDeatil(record, detail =>
		{
			_selected = detail;
			replayButton.isEnabled = true;
			for (int i = 0; i < battleCells.Length; i++)
			{
				bool hasBattle = i < detail.battles.Length && detail.battles[i] != null;
				battleCells[i].gameObject.SetActive(hasBattle);
				if (hasBattle)
				{
					battleCells[i].SetupBattleDetail(detail.battles[i]);
				}
			}
		});
	}

	/// <summary>
	/// Wired to the replay button.
	/// </summary>
	public void OnReplayClicked()
	{
		if (_selected != null)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			DeathMatchManager.instance.PlayBattleRecord(_selected);
		}
	}
}
