/*
 * Popup listing every API server as a cell, split into pages chosen by tags. SetupPopup creates
 * one cell per server, sorted by descending sort value, and a tag row with "recommended" and "my
 * servers" tags followed by one tag per ten servers. SelectTag moves matching cells into the
 * visible grid and the rest into a hidden store. Picking a cell reports its id once through
 * selectCallBack and closes the popup; Escape also closes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Server list popup.
/// </summary>
public class ServerListPopup : PopupPageContainer
{
		#region Public Variables
		//better to implement different server pool for different
		//server list
		public List<ServerCell> 		serverCellList;
		public List<ServerTag>			serverTagList;
		public UIScrollView				scrollView;
		public UIGrid					cellGrid,tagGrid;
		/// <summary>
		/// Parent for cells not shown under the current tag.
		/// </summary>
		public Transform 				cellStore;
		public GameObject				serverCellPrefab;
		public GameObject				serverTagPrefab;
		public Action<int>				selectCallBack;
		#endregion

		#region Private Variables
		/// <summary>
		/// Set on the first cell selection so later taps are ignored.
		/// </summary>
		private bool _isSelected = false;
		#endregion

		#region Unity Lifecycle
		protected void Awake()
		{
				base.Awake ();
		}

		protected void Start()
		{
				base.Start ();
		}

		protected void Update()
		{
				base.Update ();
				if(Input.GetKeyDown(KeyCode.Escape))
						OnClose();
		}
		#endregion

		#region Public Methods
		public void SetupPopup(Action<int> selectCallBack)
		{
				this.selectCallBack = selectCallBack;
				serverCellList = new List<ServerCell>();
				serverTagList = new List<ServerTag>();

				foreach (KeyValuePair<int, ServerData> element in ServerSettingManager.Instance.dict_AllAPIServer)
				{
						ServerCell cell = GameObject.Instantiate(serverCellPrefab).GetComponent<ServerCell>();
						// Each cell reports its id back through SelectCell.
						cell.Setup(element.Value, (int id)=>{
								SelectCell(id);
						});
						cell.transform.parent = cellStore;
						cell.transform.localScale = Vector3.one;
						if(LoginManager.instance.accountAllLeaderPets.ContainsKey(element.Value.prefix)) {
							cell.SetupPetLeader(LoginManager.instance.accountAllLeaderPets[element.Value.prefix]);
						}
							
						cell.name+="_"+element.Value.sort;
						serverCellList.Add(cell);
				}

				//sort cell
				serverCellList.Sort((ServerCell x,ServerCell y)=>{
						// Sorts by descending sort value, so the highest sort value comes first.
						return y.data.sort.CompareTo(x.data.sort);
				});

				// One tag per ten cells, rounded up, plus the two fixed tags, e.g. 23 cells give 2
				// + 1 + 2 = 5 tags.
				int count = serverCellList.Count/10;
				int c = (serverCellList.Count%10==0)?0:1;
				for (int i = 0; i < count + c + 2; i++)
				{
						ServerTag tag = GameObject.Instantiate(serverTagPrefab).GetComponent<ServerTag>();
						tag.Setup(i, (int index)=>{
								SelectTag(index);
						});
						tag.transform.parent = tagGrid.transform;
						tag.transform.localScale = Vector3.one;
						tag.name+="_"+i;
						Utility.AddRenderOrder(tag.gameObject, 250);
						serverTagList.Add(tag);
				}
				tagGrid.Reposition();
				// The popup opens on the recommended tag.
				SelectTag(0);
		}

		public void SelectTag(int index)
		{
				Transform parent = null;
				for (int i = 0; i < serverTagList.Count; i++)
				{
						serverTagList[i].SetStatus(i==index);
				}
				for (int i = 0; i < serverCellList.Count; i++)
				{
						// Every cell is parked in the store first, then moved to the grid if it
						// matches the tag.
						serverCellList[i].transform.parent = cellStore;
						switch(index)
						{
						default:
								// Tag index n shows sort values from (n-2)*10 up to but not
								// including (n-1)*10, e.g. tag 3 shows 10 to 19.
								parent = (serverCellList[i].data.sort >=  (index-2)*10 && 
										  serverCellList[i].data.sort < (index-1)*10)?
										  cellGrid.transform:cellStore;
								break;
						case 0:
								parent = (serverCellList[i].data.isRecommend)?
										 cellGrid.transform:cellStore;
								break;
						case 1:
								parent = (serverCellList[i].hasUser)?
									 cellGrid.transform:cellStore;
								break;
						}
						
						if(parent != serverCellList[i].transform.parent)
								serverCellList[i].transform.parent = parent;
				}
				cellGrid.Reposition();
				scrollView.ResetPosition();
		}

		public void SelectCell(int id)
		{
				// Only the first selection counts; the callback runs at most once per popup.
				if(_isSelected)
						return;
				_isSelected = true;
				if ( null != selectCallBack )
					selectCallBack(id);
				OnClose();
		}
		#endregion
}
