/*
 * Plays back a batch of rounds one cell at a time and totals the exp won and energy lost. Setup
 * stores the per-round lists, and openPopup starts spawnCell one frame later. spawnCell animates
 * each cell, then enables dragging and the close button. Until it finishes, Update resets the
 * scroll view every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Event mora result popup.
/// </summary>
public class EventMoraResultPopup : PopupPageContainer
{
	public GameObject resultCell;
	public Transform resultTable;
	public UIScrollView scrollView;
	public UIProgressBar progressBar;
	public GameObject CloseBtn;

	public UILabel expLable;
	public UILabel wpLable;

	private int wpCount;
	private int expCount;

	/// <summary>
	/// Supplies the intimacy tier and event setting that give the energy lost on each losing round.
	/// </summary>
	public EventMoraMainPage mainPage;

	private List<EventMoraResultCell> moraResultCells = new List<EventMoraResultCell>();

	private int curRound = 0;

	private int displayround = 0;

	private int maxround;

	public UILabel curRoundLabel;
	public UILabel maxRoundLabel;

	private bool isEndAnimation = false;

	private List<int> resultListToDisplay;
	private List<string> resultListToDisplayWine;
	private List<int> resultListToDisplayWinePower;

	/// <summary>
	/// All three lists are read by the same index, so wineList and winePower need at least as many
	/// entries as resultList.
	/// </summary>
	public void Setup ( List<int> resultList, List<string> wineList, List<int> winePower){
		this.curRoundLabel.text = curRound.ToString ();
		this.maxRoundLabel.text = resultList.Count.ToString ();
		maxround = resultList.Count;
		this.resultListToDisplay = resultList;
		this.resultListToDisplayWine = wineList;
		this.resultListToDisplayWinePower = winePower;
	}

	protected override void Update () {
		base.Update ();
		// Runs only while cells are still appearing; after isEndAnimation is set the player can
		// scroll freely.
		if (!isEndAnimation) {
			scrollView.ResetPosition ();
			scrollView.gameObject.SetActive(false); // workaround for the force center bottom.
			scrollView.gameObject.SetActive(true); // workaround for the force center bottom.
			if (this.curRound >= 4) {
				progressBar.value = 1;
			}
		}
	}

	protected override IEnumerator openPopup (){
		base.openPopup ();
		// Waits one frame so the base open step has run before the first cell appears.
		yield return null;
		this.StartCoroutine(this.spawnCell ());
	}


	private IEnumerator spawnCell (){
		this.isEndAnimation = false;

		yield return new WaitForSeconds (0.5f);
		for ( int i = 0; i < this.resultListToDisplay.Count; i ++) {
			curRound ++;
			curRoundLabel.text = curRound.ToString ();
			EventMoraResultCell cell = Instantiate (resultCell, resultTable.transform).GetComponent<EventMoraResultCell>();
			// The player's sign is random; the cell then derives the opponent's sign so the pair
			// shows the recorded result.
			cell.Setupresult((MoraSign)UnityEngine.Random.Range(0,3), this.resultListToDisplay[i], this.curRound,this.resultListToDisplayWine[i],this.resultListToDisplayWinePower[i], this.mainPage.eventMoraSetting.eventMoraIntimaciesSettings[this.mainPage.IntimaciesLevel()].loseLessWP);
			// Rows are 180 units apart, so round 3 sits at y = -360.
			cell.transform.localPosition = new Vector3 (0, (curRound - 1)*-180);
			cell.transform.localScale = Vector3.zero;
			// The last cell shows the wasted effect when the player ends with less than 100
			// energy.
			if (i == this.resultListToDisplay.Count -1 && EventMoraManager.Instance.userData.CurrentWillPower <100) {
				cell.wastedEffectGo.SetActive (true);
			}

			this.moraResultCells.Add (cell);
			TweenScale ts = cell.GetComponent<TweenScale> ();
			ts.ResetToBeginning ();
			ts.PlayForward ();

			if (this.resultListToDisplay[i] == 2) {
				this.expCount = this.expCount + this.resultListToDisplayWinePower [i];
			}else if (this.resultListToDisplay[i] == 1) {
				this.wpCount = this.wpCount + this.mainPage.eventMoraSetting.eventMoraIntimaciesSettings [this.mainPage.IntimaciesLevel ()].loseLessWP;
			}

			// The totals update only after each cell's scale tween has finished.
			yield return new WaitForSeconds (ts.duration);
			this.expLable.text = "+" + this.expCount;
			this.wpLable.text = "-" + this.wpCount;
		}

		for (int i = 0; i < this.moraResultCells.Count; i++) {
			EventMoraResultCell item = this.moraResultCells [i];
			item.GetComponent<UIDragScrollView> ().enabled = true;

		}

		this.isEndAnimation = true;
		// From four rounds on, the progress bar is set full.
		if (this.curRound >= 4) {
			progressBar.value = 1;
		}
		yield return new WaitForSeconds (0.3f);
		this.CloseBtn.SetActive (true);
	}

	public override void OnClose ()
	{
		base.OnClose ();
	}
}
