using System;
using UnityEngine;

/// <summary>
/// A row of tabs of which one is selected. Selecting a tab (a click, or ButtonDidClick) asks
/// OnTabBarSelectedChecking first when set, marks only that tab On and reports its index through
/// OnTabBarSelected. On Start the tab at defaultClickIndex is selected unless isDefaultClick is off.
/// </summary>
public class TabBar : MonoBehaviour
{
	public delegate void OnTabBarSelectedDelegate(int index);
	public delegate bool OnTabBarSelectedCheckingDelegate(int index);

	public TabButton[] TabBtns;
	public int defaultClickIndex = 0;
	public bool isDefaultClick = true;

	public OnTabBarSelectedDelegate OnTabBarSelected;
	public OnTabBarSelectedCheckingDelegate OnTabBarSelectedChecking;

	private int m_SelectedIndex = -1;

	public int SelectedIndex
	{
		get { return m_SelectedIndex; }
	}

	void Awake()
	{
		if (TabBtns == null || TabBtns.Length == 0)
		{
			TabBtns = GetComponentsInChildren<TabButton>(true);
		}
		foreach (TabButton tab in TabBtns)
		{
			if (tab != null)
			{
				tab.tabBar = this;
			}
		}
	}

	void Start()
	{
		if (isDefaultClick && defaultClickIndex >= 0 && defaultClickIndex < TabBtns.Length)
		{
			ButtonDidClick(TabBtns[defaultClickIndex]);
		}
	}

	public void ButtonDidClick(TabButton sender)
	{
		int index = Array.IndexOf(TabBtns, sender);
		if (index < 0)
		{
			return;
		}
		if (OnTabBarSelectedChecking != null && !OnTabBarSelectedChecking(index))
		{
			return;
		}
		m_SelectedIndex = index;
		for (int i = 0; i < TabBtns.Length; i++)
		{
			if (TabBtns[i] != null)
			{
				TabBtns[i].On = (i == index);
			}
		}
		if (OnTabBarSelected != null)
		{
			OnTabBarSelected(index);
		}
	}
}
