/*
 * Runs a recycling scroll list. initPool builds a fixed pool of cells, and assigning data moves up
 * to PoolSize of them onto the grid. The grid then calls UpdateCellFunction with each cell's
 * index, which is made positive to pick a data item for the caller's callback. SetDataList,
 * RefreshDataList and AddData each set the grid's index range from -(count-1) to 0. A SetDataList
 * call made while initPool is still running is stored and replayed when it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UIScrollModule : MonoBehaviour 
{
	/// <summary>
	/// initPool overwrites this with its row count before it sets TotalDisplayCells.
	/// </summary>
	private int BUFFER_CELL_SIZE = 3;	//Item Pool buffer size
	
	public UIScrollView _scrollView;
	public UIBetterGrid _listGrid;
	public UIPanel scrollViewPanel;
	private GameObject viewMargin;

	public GameObject _elePrefab;
	public GameObject ElementPrefab
	{
		get
		{
			return _elePrefab;
		}

		set
		{
			_elePrefab = value;
		}
	}
	
	/// <summary>
	/// Visible cell counts for initPool by list size.
	/// </summary>
	public static class ColumnType
	{
		public const int Size_Xs = 4;
	}

	public delegate void OnCellUpdate( GameObject go, object data );
	public OnCellUpdate CellUpdateFunction;

	private int _totalDisplayCells;
	private bool needOffset;
	private int moreOffset;
	/// <summary>
	/// Stays 5 until TotalDisplayCells is set.
	/// </summary>
	private int _poolSize = 5;	 
	private int _cloumnLimit = 1;
	/// <summary>
	/// Starts true, so SetDataList before any initPool is not deferred and returns early because
	/// the pool is null.
	/// </summary>
	protected bool isInitPoolFinished = true;
	protected bool isNeedRecallSetDataList = false;
	public Transform poolObject;

	List<GameObject> _elementPool;	
	public List<GameObject> elementPool
	{
		get
		{
			return _elementPool;
		}
	}

	List<object> _dataList;
	public List<object> dataList
	{
		get
		{
			return _dataList;
		}
	}

	/// <summary>
	/// While this object is inactive, cells are left untouched. Indices beyond the data hide the
	/// cell.
	/// </summary>
	private void UpdateCellFunction( GameObject item, int index, int realIndex )
	{
		if (gameObject.activeInHierarchy)
		{
			// Grid indices are zero or negative: -3 selects item 3.
			int realDataIndex = Mathf.Abs(realIndex);
			if( _dataList != null && _dataList.Count > realDataIndex )
			{
				item.SetActive(true);
				if( CellUpdateFunction != null )
				{
					CellUpdateFunction( item, _dataList[ realDataIndex ] );
				}
			}
			else
			{
				item.SetActive( false );
			}
				
		}
	}
	

	void Update()
	{
	}

	void Awake()
	{
	}

	void Start ()
	{	
		_listGrid.onInitializeItem = UpdateCellFunction;
	}
	
	void OnEnable()
	{
		_listGrid.onInitializeItem = UpdateCellFunction;
		checkMargin();
	}

	/// <summary>
	/// OnEnable recreates the margin through checkMargin if an offset is still requested.
	/// </summary>
	void OnDisable()
	{
		if (viewMargin != null)
		{
			GameObject.Destroy(viewMargin);
		}
	}

	void OnDestroy()
	{
		DestoryPool();
	}

	public void DestoryPool()
	{
		if (_elementPool != null)
		{
			foreach (GameObject go in _elementPool)
			{
				GameObject.Destroy(go);
			}
		}
		_elementPool = null;
	}

	/// <summary>
	/// Column count and buffer rows are stored first, so the TotalDisplayCells setter sizes the
	/// pool from them: 8 cells, 2 columns and 2 rows give 12.
	/// </summary>
	public IEnumerator initPool(int totalDisplayCell, OnCellUpdate cellUpdateCallback, int columnLimit = 1, int buffer_row_count = 2)
	{

		_cloumnLimit = columnLimit;
		BUFFER_CELL_SIZE = buffer_row_count;

		TotalDisplayCells = totalDisplayCell;
		CellUpdateFunction = cellUpdateCallback;

		DestoryPool();

		_elementPool = new List<GameObject>() ;

		isInitPoolFinished = false;
		for (int i = 0; i < _poolSize; i++)
		{	
			GameObject iconInstance = GameObject.Instantiate(_elePrefab);
			iconInstance.SetActive (false);
			iconInstance.transform.parent = poolObject;
			_elementPool.Add (iconInstance);

			// Waits a frame after instances 0, 30, 60 and so on, spreading a large pool over
			// several frames.
			if ( i % 30 == 0 )
				yield return new WaitForEndOfFrame();
		}
		yield return new WaitForEndOfFrame();

		isInitPoolFinished = true;
		
		// Replays with the latest data and offset settings that SetDataList stored.
		if (isNeedRecallSetDataList)
			SetDataList(_dataList, needOffset, moreOffset);
	}

	/// <summary>
	/// Hides every cell that still exists and parks it back under poolObject.
	/// </summary>
	public void ClearGrid()
	{
		if (_elementPool != null)
		{
			foreach (GameObject go in _elementPool)
			{
				if (go)
				{			
					go.SetActive (false);
					go.transform.parent = poolObject;
				}		
			}
		}
	}

	public void RefreshDataList(List<object> dataList)
	{	
		// Rebuilds fully when there is no earlier list or the count changed. Otherwise it swaps
		// the list and repaints the cells in place.
		if (_dataList == null || (dataList != null && dataList.Count != _dataList.Count))
		{
			Vector3 localPosition = _scrollView.transform.localPosition;
			var clipOffset = _scrollView.GetComponent<UIPanel>().clipOffset;
			if (_scrollView.movement == UIScrollView.Movement.Horizontal)
			{
				clipOffset = new Vector2(localPosition.x + clipOffset.x, clipOffset.y);
				localPosition += new Vector3(1.0f,0f,0f);
			}
			else if (_scrollView.movement == UIScrollView.Movement.Vertical)
			{
				clipOffset = new Vector2(clipOffset.x, localPosition.y + clipOffset.y);
				localPosition += new Vector3(0f, 1.0f, 0f);
			}
			_dataList = dataList;
			ClearGrid();
			if (_dataList != null)
			{
				int dataCount = _dataList.Count;
				// Only as many cells as there are items are placed: 3 items with a pool of 12 use
				// 3 cells.
				int poolCount = dataCount <= _poolSize ? dataCount : _poolSize;
				for (int i = 0; i < poolCount; i++)
				{
					_elementPool[i].transform.parent = _listGrid.transform;
					_elementPool[i].transform.localScale = _listGrid.transform.localScale;
					_elementPool[i].transform.localPosition = Vector3.zero;
					_elementPool[i].gameObject.SetActive(true);
					
				}
				if (dataCount > 0)
				{
					
					if( dataCount > 1 )
					{
						// With 5 items the range is -4 to 0. A single item gives 0 to 1.
						_listGrid.minIndex = -(dataCount-1);
					}
					else
					{
						_listGrid.minIndex = 0;
					}
				}
				else
				{
					_listGrid.minIndex = 0;
				}
				_listGrid.maxIndex = dataCount == 1 ? 1 : 0;
				
				RefreshList();
			}
		}
		else 
		{
			_dataList = dataList;
			_listGrid.UpdateAllItems();
		}
		
	}

	/// <summary>
	/// Hides the scroll view for one frame, then shows it again; it must run as a coroutine.
	/// </summary>
	IEnumerator ReActive()
	{
		_scrollView.gameObject.SetActive(false);
		yield return new WaitForEndOfFrame();
		_scrollView.gameObject.SetActive(true);
	}

	public void SetDataList(List<object> dataList, bool needOffset = false, int moreOffset = 0)
	{
		// Clears the grid even when it then returns early.
		ClearGrid();
		if (_listGrid == null || _elementPool == null)	
			return;

		this.needOffset = needOffset;
		this.moreOffset = moreOffset;

		_dataList = dataList;
		
		// Data and offsets are already stored, so the replay at the end of initPool uses them.
		if (!isInitPoolFinished)
		{
			isNeedRecallSetDataList = true;
			return;
		}
			
		if (_dataList != null)
		{
			int dataCount = _dataList.Count;
			int poolCount = dataCount <= _poolSize ? dataCount : _poolSize;
			for (int i = 0; i < poolCount; i++)
			{
				_elementPool[i].transform.parent = _listGrid.transform;
				_elementPool[i].transform.localScale = _listGrid.transform.localScale;
				_elementPool[i].transform.localPosition = Vector3.zero;
				_elementPool[i].gameObject.SetActive(true);
				
			}
			if (dataCount > 0)
			{
				
				if( dataCount > 1 )
				{
					_listGrid.minIndex = -(dataCount-1);
				}
				else
				{
					_listGrid.minIndex = 0;
				}
			}
			else
			{
				_listGrid.minIndex = 0;
			}
			_listGrid.maxIndex = dataCount == 1 ? 1 : 0;
			
			RefreshList();
			isNeedRecallSetDataList = false;

			checkMargin();
		}
	}

	/// <summary>
	/// Keeps an empty widget below the items only while needOffset is set. Its y is 100 -
	/// itemSize*count - moreOffset, so itemSize 100, 3 items and offset 20 give -220. dataList must
	/// be non-null here.
	/// </summary>
	public void checkMargin()
	{
		if (viewMargin != null)
		{
			viewMargin.SetActive(true);
			if (!needOffset)
			{
				GameObject.Destroy(viewMargin);
			}
			else
				viewMargin.transform.localPosition = new Vector3(0, 100 - _listGrid.itemSize * dataList.Count - moreOffset, 0f);
		}
		else
		{
			if (needOffset)
			{
				// The template gets a widget, and a copy of it is placed under the scroll view as
				// the margin.
				GameObject marginTemplate = new GameObject();
				UIWidget marginWidget = marginTemplate.AddComponent<UIWidget>();
				viewMargin = GameObject.Instantiate(marginTemplate, _scrollView.transform);
				viewMargin.name = "View Margin";
				viewMargin.transform.localPosition = new Vector3(0, 100 - _listGrid.itemSize * dataList.Count - moreOffset, 0f);
			}
		}
	}

	public int PoolSize
	{
		get 
		{
			return _poolSize;
		}
	}

	public int TotalDisplayCells
	{
		get
		{
			return _totalDisplayCells;
		}

		set
		{
			_totalDisplayCells = value;
			// Visible cells plus buffer rows for each column.
			_poolSize = _totalDisplayCells + BUFFER_CELL_SIZE*_cloumnLimit;
		}
	}

	/// <summary>
	/// Lays out the grid again and scrolls back to the start.
	/// </summary>
	public void RefreshList()
	{
		_listGrid.SortList();
		_scrollView.ResetPosition();
	}

	public void AddScrollRect()
	{
		_scrollView.AddScrollRect();
	}
	
	public bool ActiveScrollView 
	{
		get
		{
			return _scrollView.enabled;
		}
		
		set
		{
			_scrollView.enabled = value;
		}
	}
	
	public void RefreshDisplayData()
	{
		_listGrid.UpdateDisplayItems();
	}
	
	public void RemoveData(object data )
	{
		_dataList.Remove( data );

		// Post-increment: index takes the old minimum, and the range shrinks by one. With 5 items,
		// index is 4 and minIndex becomes -3.
		int index = _listGrid.minIndex++;
		index = Mathf.Abs(index);
		GameObject removeObject = null;
		for( int i = 0 ;i < _listGrid.AllCells.Count ; ++i )
		{
			Transform t = _listGrid.transform.GetChild( i );
			int realIndex = _listGrid.GetRealIndex( t );
			if( realIndex == index )
			{
				removeObject = t.gameObject;
				break;
			}
			
			
		}
		
		if( removeObject != null )
		{
			// The matching cell is flagged through IconData rather than destroyed.
			IconData iconData = removeObject.GetComponent<IconData>();
			if( iconData )
				iconData.isKilled = true;
		}
		
		_listGrid.UpdateAllItems();
	}

	/// <summary>
	/// Appends to the current list, so a list must already be assigned.
	/// </summary>
	public void AddData( List<object> dataList )
	{
		if (_listGrid == null || _elementPool == null)	
			return;

		_dataList.AddRange(dataList);

		if (_dataList != null)
		{
			int dataCount = _dataList.Count;
			int poolCount = dataCount <= _poolSize ? dataCount : _poolSize;
			for (int i = 0; i < poolCount; i++)
			{
				_elementPool[i].transform.parent = _listGrid.transform;
				_elementPool[i].transform.localScale = _listGrid.transform.localScale;
				_elementPool[i].transform.localPosition = Vector3.zero;
				_elementPool[i].gameObject.SetActive(true);
				
			}
			if (dataCount > 0)
			{
				
				if( dataCount > 1 )
				{
					_listGrid.minIndex = -(dataCount-1);
				}
				else
				{
					_listGrid.minIndex = 0;
				}
			}
			else
			{
				_listGrid.minIndex = 0;
			}
			_listGrid.maxIndex = dataCount == 1 ? 1 : 0;
			
			// Sorts without resetting the scroll position, so the view stays where it was.
			_listGrid.SortList();

			checkMargin();
		}
	}
	
}
