/*
 * Drives an expandable panel listing previous-season top players. Awake detaches every grid child
 * into a reusable pool. SetUpTopPlayers re-parents and fills one pooled element per JSON entry,
 * hides the rest and refreshes the grid. Toggling tweens the height between 204 and 520, then
 * endOfTweenAnimation adds a short overshoot that settles back. _animationFinished blocks new
 * toggles during the tween.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PvPTopPlayers : MonoBehaviour
{
	private const int MAX_DISLAYED_PLAYERS = 50;

	private const int HEIGHT_WHEN_CLOSED = 204;

	private const int HEIGHT_WHEN_EXPANDED = 520;

	private const float ANIMATION_DURATION = 0.2f;

	[SerializeField]
	protected TweenHeight _TopPanelTween;

	[SerializeField]
	protected UIScrollView _scrollView;

	[SerializeField]
	protected UIGrid _grid;

	public bool _panelOpening;

	private bool _animationFinished = true;

	private bool _springAnimation;

	private List<Transform> _displayObjectList;

	private int _displayCount;

	public void SetUpTopPlayers(JSONArray nodeList)
	{
		// Entries beyond the pool size are ignored. With 5 entries and 8 pooled elements, 5 are
		// filled and 3 are hidden.
		int count = nodeList.Count;
		for (int i = 0; i < _displayObjectList.Count; i++)
		{
			if (count > i)
			{
				PlayerData playerData = new PlayerData(null);
				playerData.SetPlayerInfo(nodeList[i]);
				_displayObjectList[i].gameObject.GetComponent<TopPlayerListEle>().SetupTopListElement(playerData, i + 1);
				_displayObjectList[i].parent = _grid.transform;
				_displayObjectList[i].transform.localScale = Vector3.one;
				_displayObjectList[i].gameObject.SetActive(true);
				_displayCount++;
			}
			else
			{
				_displayObjectList[i].gameObject.SetActive(false);
			}
		}
		RefreshList();
	}

	private void Awake()
	{
		_animationFinished = true;
		_displayObjectList = new List<Transform>();
		// Children leave the grid here so that only filled elements are placed back under it.
		List<Transform> childList = _grid.GetChildList();
		foreach (Transform item in childList)
		{
			item.parent = null;
			item.gameObject.SetActive(false);
			_displayObjectList.Add(item);
		}
	}

	private void Start()
	{
		_scrollView.AddScrollRect();
		_scrollView.ScrollRectActivate = false;
		// An empty array hides every pooled element.
		SetUpTopPlayers(new JSONArray());
		RefreshList();
	}

	private void Update()
	{
	}

	public void RefreshList()
	{
		_grid.Reposition();
		_scrollView.ResetPosition();
		// Scrolling is enabled only once more than 10 entries have been displayed.
		_scrollView.enabled = _displayCount > 10;
	}

	public void OnBtnExpandTopPanelClick()
	{
		if (_animationFinished)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			_animationFinished = false;
			_panelOpening = !_panelOpening;
			if (!_panelOpening)
			{
				_scrollView.ScrollBackToTop();
			}
			// Opening runs from 204 to 520 and closing from 520 to 204.
			_TopPanelTween.from = ((!_panelOpening) ? 520 : 204);
			_TopPanelTween.to = ((!_panelOpening) ? 204 : 520);
			_TopPanelTween.ResetToBeginning();
			_scrollView.ScrollRectActivate = false;
			_TopPanelTween.duration = 0.2f;
			_TopPanelTween.PlayForward();
		}
	}

	public void OnPanelTweenAnimationFinished()
	{
		// While the spring steps run, _springAnimation is set, so a finish event raised then does
		// not restart them.
		if (!_springAnimation)
		{
			_animationFinished = true;
			if (_panelOpening)
			{
				_scrollView.ScrollRectActivate = true;
			}
			StartCoroutine(endOfTweenAnimation());
		}
	}

	protected IEnumerator endOfTweenAnimation()
	{
		_springAnimation = true;
		float springDuration = 0.1f;
		// Overshoots by 2 and then 6 before settling on the exact height, giving 522, 526 and then
		// 520 when open.
		CommonMethod.expandTo(GetComponent<UIWidget>(), ((!_panelOpening) ? 204 : 520) + 2, springDuration);
		yield return new WaitForSeconds(springDuration);
		springDuration = 0.05f;
		CommonMethod.expandTo(GetComponent<UIWidget>(), ((!_panelOpening) ? 204 : 520) + 6, springDuration);
		yield return new WaitForSeconds(springDuration);
		springDuration = 0.05f;
		CommonMethod.expandTo(GetComponent<UIWidget>(), (!_panelOpening) ? 204 : 520, springDuration, 0f, UITweener.Style.Once, UITweener.Method.Linear, OnPanelTweenAnimationFinished);
		yield return new WaitForSeconds(springDuration);
		_springAnimation = false;
		_animationFinished = true;
	}
}
