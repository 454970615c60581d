/*
 * Shows a PvP tower team's action points as a row of sprites. Setup grows the sprite pool to the
 * maximum and lights the first point entries; Reduce subtracts the server-set cost, relights the
 * row and replays the fade and slide tweens on the cost label.
 */
using System.Collections.Generic;
using UnityEngine;


public class PVPTowerActionBar : MonoBehaviour
{
	public UIGrid                 grid;
	public UILabel                reduceLabel;
	public TweenAlpha             tweenAlpha;
	public TweenPosition          tweenPos;
	public GameObject             pointPrefab;
	public List<UISprite>         actionPoints = new List<UISprite>();
	private int                   _point;
	private int                   _maxPoint;

	public void Setup(int point, int maxPoint = 0)
	{
		_point = point;
		if (maxPoint > 0)
			_maxPoint = maxPoint;

		// Creates sprites only for the gap between the current pool size and _maxPoint, so calling
		// Setup again does not duplicate them.
		for (var i = actionPoints.Count; i < _maxPoint; i++)
		{
			var go = Instantiate(pointPrefab, grid.transform) as GameObject;
			go.SetActive(true);
			actionPoints.Add(go.GetComponent<UISprite>());
		}

		// Splits a fixed 105-unit width among all sprites; e.g. 5 points give 21-wide cells and
		// 22-wide sprites, so neighbours overlap by one.
		grid.cellWidth = 105f / actionPoints.Count;

		for (int i = 0; i < actionPoints.Count; i++)
		{
			actionPoints[i].gameObject.SetActive(i < point);
			actionPoints[i].width = (int)(grid.cellWidth + 1);
		}

		grid.Reposition();
	}

	public void Reduce()
	{
		_point -= ServerSettingManager.Instance.pvpTowerPetActionCost;
		for (var i = 0; i < actionPoints.Count; i++)
		{
			actionPoints[i].gameObject.SetActive(i < _point);
		}

		reduceLabel.text = "-" + ServerSettingManager.Instance.pvpTowerPetActionCost;
		tweenAlpha.value = 0f;
		tweenPos.value   =  Vector3.zero;
		tweenAlpha.enabled = tweenPos.enabled = true;
	}
}
