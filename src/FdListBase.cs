/*
 * Base for a scrollable friend list. Awake takes the UIScrollModule on the same GameObject, and
 * Start fills that module's cell pool. Each cell is bound through FdCellUpdate. Tapping a cell
 * opens a detail popup whose change callback calls reloadFdListUI, which subclasses override to
 * reload.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class FdListBase : MonoBehaviour
{
	[SerializeField]
	protected UIGrid _fdListGrid;
	
	[SerializeField]
	protected GameObject _fdSelecionBasePerfab;
	
	protected List<FriendSelectionBase> _friendList;
	
	protected UIScrollModule _scrollModule;
	
	/// <summary>
	/// Number of cells passed to the pool in Start; a subclass can change it before Start runs.
	/// </summary>
	protected int _displayCells = 5;
	
    #region VMethods
	
	protected virtual void loadFdList()
	{
	
	}
	
	public virtual void Awake () 
	{   
        _scrollModule = GetComponent<UIScrollModule>();
	}
	
	// Use this for initialization
	public virtual void Start () {		
        // Relies on Awake having already set _scrollModule; the pool calls FdCellUpdate with each
        // cell object and its data item.
        StartCoroutine( _scrollModule.initPool(_displayCells, FdCellUpdate) );
	}
    
    #endregion 
	
	#region Tap Event Listener

	public void OnFdListCellTapped(FriendSelectionBase sender)
	{
        GameObject fdDetailWindow = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject);
        // Only a popup that carries FdDetailPage gets the teammate data and the change callback.
        if (fdDetailWindow.GetComponent<FdDetailPage>() != null)
        {
            FdDetailPage theDPage = fdDetailWindow.GetComponent<FdDetailPage>();
            theDPage.importTeamateData(sender.teamateData, FdDetailPage.DetailPageMode.Friend);
            theDPage.OnTeamdateChanged = OnDetailPageDelegate;
        }
	}
    
    //Callback from detail page.
    public void OnDetailPageDelegate(FdDetailPage sender)
    {
		reloadFdListUI();
    }
    
    //Some user info have been changed ,such as friendship points and exhaust , so reload the list to refleash the new UI.
    protected virtual void reloadFdListUI()
    {
     
    }
	
	#endregion
	
	#region FDListCell Setup and Btn Event
	//Update the test object in list.
	protected virtual void FdCellUpdate( GameObject go , System.Object data)
    {
		// The data item must be a TeamateData and the cell must carry FriendSelectionBase, since
		// both are used without checks.
		TeamateData _data = (TeamateData)data;

		FriendSelectionBase theCell = go.GetComponent<FriendSelectionBase>();
        theCell.SelectionType = FriendSelectionBase.PlayerSelectionType.FriendManage;
		theCell._FDClicked = OnFdListCellTapped;
        theCell.importTeamateData(_data);
    }
    #endregion
}
