/*
 * Shows shop items in a pooled scroll view. The first Setup starts the pool with UpdateCell as its
 * cell filler. Each Setup then resets the list, or refreshes it in place when its length is
 * unchanged.
 */
using UnityEngine;

public class ShopCellGroup : UnityEngine.MonoBehaviour
{
	public UIScrollModule scrollModule;

	private bool isFiretSetup = true;

	public System.Action onClickAction;

	public System.Collections.Generic.List<object> dataList;

	public ShopItemCell.OnClickCallBack onClickCallBack;

	public void Setup(System.Collections.Generic.List<object> dataList, ShopItemCell.OnClickCallBack onClickCallBack = null)
	{
		if (isFiretSetup)
		{
			((MonoBehaviour)this).StartCoroutine(scrollModule.initPool(30, (UIScrollModule.OnCellUpdate)UpdateCell, 1, 2));
			isFiretSetup = false;
		}
		this.dataList = dataList;
		this.onClickCallBack = onClickCallBack;
		if (scrollModule.dataList == null || scrollModule.dataList.Count != dataList.Count)
		{
			scrollModule.SetDataList(dataList, false, 0);
		}
		else
		{
			scrollModule.RefreshDataList(dataList);
		}
	}

	public void RefreshDisplay()
	{
		// Nothing is refreshed before the first Setup supplies a list.
		if (dataList != null)
		{
			scrollModule.RefreshDisplayData();
		}
	}

	public void UpdateCell(UnityEngine.GameObject go, object data)
	{
		if (!((UnityEngine.Object)go == (UnityEngine.Object)null) && data != null)
		{
			// An exception is swallowed, such as from a cell without ShopItemCell or data that is
			// not ShopItemData, so that cell is skipped.
			try
			{
				ShopItemCell component = go.GetComponent<ShopItemCell>();
				component.SetData((ShopItemData)data);
				component.onClickCallBack = onClickCallBack;
			}
			catch (System.Exception)
			{
			}
		}
	}
}
