/*
 * A popup that lists one button per data item. Selecting a button passes that item to the callback
 * and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectOnePopup : PopupPageContainer
{
    System.Action<object> callback;

    List<object> dataList;

    public UIGrid grid;
    public UISprite board;
    [Header(" - Prefabs - ")]
    public GameObject buttonPrefab;

    List<GameObject> buttons = new List<GameObject>();

    public void Setup(string title, List<string> buttonTextList, List<object> dataList, System.Action<object> callback)
    {
        TitleLabel.text = title;

        this.dataList = dataList;
        this.callback = callback;

        // Each button's label is taken from buttonTextList at the same index as its data item, so
        // both lists need to line up.
        foreach (var data in dataList)
        {
            var btn = GameObject.Instantiate(buttonPrefab, grid.transform);
            btn.SetActive(true);
            buttons.Add(btn);

            var label = btn.GetComponentsInChildren<UILabel>();
            label[0].text = buttonTextList[buttons.Count - 1];
        }

        // The board grows by 100 for each item beyond the first. For example, 3 items give a
        // height of 400.
        board.height = 200 + (dataList.Count - 1) * 100;
        grid.Reposition();
    }

    public void Select(GameObject sender)
    {
        // The clicked button's index picks the data item. A button not in the list skips the
        // callback, but the popup still closes.
        int index = buttons.IndexOf(sender);
        if (callback != null && index >= 0 && dataList.Count > index)
        {
            callback(dataList[index]);
        }
        OnClose();
    }
}
