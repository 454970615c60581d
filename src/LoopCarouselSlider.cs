/*
 * Runs an NGUI wrap-content banner carousel. Setup instantiates one cell per MallPackageSetting
 * item through the caller's cellUpdate, wires press and release on each cell, and builds one
 * pagination dot per data item. Pages change through the arrow methods, or through Update after 15
 * idle seconds when autoPlay is set. The center callback reports the centered cell so that
 * currentIndex and the lit dot follow it. The blocker stays active from a page change until the
 * next center callback or dot rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoopCarouselSlider : MonoBehaviour
{

    public delegate void CellUpdate(GameObject go, object obj);

    public UIScrollView scrollView;
    public UIWrapContent wrapper;
    public UICenterOnChild centerOnChild;
    public MenuDot menuDotsPref;
    public UIGrid dotGrid;
    public bool autoPlay;
    public int currentIndex;
    public UIButton leftArrow;
    public UIButton rightArrow;

    public GameObject objectPrefab;
    public List<MenuDot> menuList;
    public List<GameObject> cellList;
    public List<object> dataList;
    public CellUpdate cellUpdate;
    public GameObject blocker;
    private float _time = 0;

    void Start()
    {
        // The method group binds to whichever OnCenterUpdate overload matches the onCenter
        // delegate; the parameterless overload always reports the first cell.
        centerOnChild.onCenter = OnCenterUpdate;
    }
   
    // initial all cell //
    public void Setup(List<object> dataList, CellUpdate cellUpdate)
    {
        this.dataList = dataList;
        this.cellUpdate = cellUpdate;
		_time = 0f;

        // Clearing both parents first lets Setup run again with new data without leaving old
        // banners or dots behind.
        wrapper.RemoveAllChild();
        dotGrid.RemoveAllChild();
        cellList = new List<GameObject>();
        foreach (var obj in dataList)
        {
            var go = Instantiate(objectPrefab) as GameObject;
            cellUpdate(go, obj);
            go.transform.parent = wrapper.transform;
            go.transform.localScale = Vector3.one;
            // Each item is cast to MallPackageSetting for its name, so any other item type throws
            // InvalidCastException here.
            go.name = "Banner_" + ((MallPackageSetting)obj).id;
            cellList.Add(go);
        }

        // copy banner for carousel when have less than 3
        if (dataList.Count == 2)
        {
            // With exactly two items each gets a second copy, giving four cells; OnCenterUpdate
            // folds copies back onto dots 0 and 1.
            foreach (var obj in dataList)
            {
                var go = Instantiate(objectPrefab) as GameObject;
                cellUpdate(go, obj);
                go.transform.parent = wrapper.transform;
                go.transform.localScale = Vector3.one;
                go.name = "Banner_" + ((MallPackageSetting)obj).id + 1000;
                cellList.Add(go);
            }
        }
        foreach (var obj in cellList)
        {
            // Pressing a cell pauses the carousel, and releasing it resumes with a fresh 15-second
            // count.
            UIEventTrigger trigger = obj.GetComponentInChildren<UIEventTrigger>();
            if (trigger != null)
            {
                EventDelegate.Add(trigger.onPress, OnPress);
                EventDelegate.Add(trigger.onRelease, onRelease);
            }
        }
        if (leftArrow != null)
            leftArrow.gameObject.SetActive(dataList.Count > 1);
        if (rightArrow != null)
            rightArrow.gameObject.SetActive(dataList.Count > 1);
        // A disabled component gets no Update calls, so a single banner never auto-scrolls; the
        // arrows are hidden for the same count.
        enabled = dataList.Count > 1;

        // The wrapper sorts children by name before layout, so cell names decide their order.
        wrapper.SortAlphabetically();
        wrapper.GetComponent<UIGrid>().Reposition();
        wrapper.WrapContent();
        UpdateSlider();
    }

    public void OnPress()
    {
        enabled = false;
		_time = 0f;
    }

    public void onRelease()
    {
        _time = 0;
        enabled = true;
    }

    // - Manual move for arrow - //
    public void MoveLeft()
    {
        // Scrolls first, then wraps the dot index: with three dots, stepping left from 0 gives 2.
        ChangePage();
        // Logic for Dot
        currentIndex--;
        if (currentIndex < 0)
            currentIndex = menuList.Count - 1;

        UpdateMenuDot(currentIndex);
    }

    public void MoveRight()
    {
        ChangePage(false);
        // Logic for Dot
        currentIndex++;
        if (currentIndex >= menuList.Count)
            currentIndex = 0;
        UpdateMenuDot(currentIndex);
    }

    public void ChangePage(bool left = true)
    {
        if (cellList != null && cellList.Count > 1)
        {
            // With left true this calls ScrollToNext(false); which cell ends up centered is
            // reported later through the center callback.
            scrollView.ScrollToNext(!left);
            _time = 0;
            blocker.SetActive(true);
        }
    }

    void Update()
    {
        if (autoPlay && cellList != null && cellList.Count > 1)
        {
            _time += Time.deltaTime;
            // _time only grows while the component is enabled and autoPlay is set. Past 15 seconds
            // it moves right, and ChangePage resets the timer to 0 for the next cycle.
            if (_time > 15)
            {
                ChangePage(false);
            }
        }
    }

    // - update pagination - //
    public void UpdateSlider()
    {
        // Dots are built from dataList, not cellList, so two items give two dots even when four
        // cells exist.
        menuList = new List<MenuDot>();
        for (int i = 0; i < dataList.Count; i++)
        {
            MenuDot item = Instantiate(menuDotsPref) as MenuDot;
            item.DotIndex = i;
            item.BtnState = (currentIndex == i);
            item.transform.parent = dotGrid.transform;
            item.transform.localScale = Vector3.one;
            menuList.Add(item);
            item.name = "dot_" + ((MallPackageSetting)dataList[i]).id;
        }
        dotGrid.Reposition();
        blocker.SetActive(false);
    }

    // - Update current index - //
    public void OnCenterUpdate()
    {
        if (cellList != null && cellList.Count > 0)
            OnCenterUpdate(cellList[0]);
    }

    public void OnCenterUpdate(GameObject go)
    {
        // currentIndex keeps the raw cell index while the dot index folds copies back: with two
        // items and four cells, cell 3 lights dot 1.
        int index = cellList.IndexOf(go);
        currentIndex = index;
        if (cellList.Count == 4 && dataList.Count == 2)
        {
            if (index > 1)
                index -= 2;
        }
        _time = 0;
        blocker.SetActive(false);
        UpdateMenuDot(index);
    }

    public void UpdateMenuDot(int index)
    {
        for (int i = 0; i < menuList.Count; i++)
        {
            menuList[i].BtnState = (index == i);
        }
    }

    // property
    public float ScrollForce
    {
        set { scrollView.forceFactor = value; }
        get { return scrollView.forceFactor; }
    }

    // reset position
    public void ReSet(Vector3 oriPos)
    {
        scrollView.transform.localPosition = oriPos;
        centerOnChild.Recenter();
        scrollView.panel.clipOffset = new Vector2(0, 0);
    }
}
