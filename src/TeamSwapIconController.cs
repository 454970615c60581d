/*
 * Coordinates drag-and-drop among a fixed list of TeamDragDropItem slots and allows only one drag
 * at a time. Start wires each item's start, move and end callbacks to this controller. During a
 * drag, the slot under the pointer is highlighted. On release, the first slot whose horizontal
 * span contains the release point is reported through OnItemSwaped by list index. OnSwaping
 * reports false when a drag starts and true when it ends, so a listener can pause other input.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeamSwapIconController : MonoBehaviour {
	public TeamArrangementPage teampage;
	
    public delegate void OnItemSwapedDelegate(int index_1, int index_2);
    public OnItemSwapedDelegate OnItemSwaped;
	public delegate void OnSwapDelegate(bool canDragController);
	public OnSwapDelegate OnSwaping;
    
	[SerializeField]
	private List<TeamDragDropItem> dragItemList;

    public TeamDragDropItem onDragingItem;
    /// <summary>
    /// Last slot highlighted during a move, so the same slot is not highlighted again on every
    /// move.
    /// </summary>
    private TeamDragDropItem _lasrDragTarget;

	// Use this for initialization
	void Start () {
		teampage = GetComponentInParent<TeamArrangementPage>();
		foreach (TeamDragDropItem item in dragItemList) {
            if (item != null) {
			    item.OnTeamItemDragStart = this.OnItemDragStart;
			    item.OnTeamItemDragMove = this.OnItemDragMove;
			    item.OnTeamItemDragEnd = this.OnItemDragEnd;
            }
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Returns false to refuse the drag if battle is starting, another item is already being
    /// dragged, or the sender is inactive.
    /// </summary>
    public bool OnItemDragStart(TeamDragDropItem sender) {
		if(teampage != null && teampage.isGoingBattle)
		{
			return false;
		}
        if (onDragingItem != null) {
            return false;
        }
        if (!sender.isActiveAndEnabled) {
            return false;
        }
		
        onDragingItem = sender;
        if (sender.GetComponent<TeamPetIconController>() != null) {
            sender.GetComponent<TeamPetIconController>().setStartDrag(true);
        }
		
		if(OnSwaping != null)
		{
			OnSwaping (false);
		}
        return true;
    }

    /// <summary>
    /// Only the item that started the drag can end it; every slot's highlight is cleared as the
    /// loop passes it.
    /// </summary>
    public void OnItemDragEnd(TeamDragDropItem sender, Vector3 releasePos) {
		if(teampage != null && teampage.isGoingBattle)
		{
			return;
		}

        if (onDragingItem != null && onDragingItem == sender) {
            foreach (TeamDragDropItem item in dragItemList) {
                if (item.GetComponent<TeamPetIconController>() != null) {
                    item.GetComponent<TeamPetIconController>().setDragTarget(false);
                }

                if (sender != item && item.isActiveAndEnabled && item.GetComponent<UIWidget>() != null) {
                    float targetW = item.GetComponent<UIWidget>().width;
                    float targetH = item.GetComponent<UIWidget>().height;

                    Vector3 pos = item.transform.localPosition;
                    // Treats the local position as the slot's center: a 100-wide slot at x = 200
                    // spans 150 to 250. Only x is tested, so the vertical position of the release
                    // does not matter.
                    pos.x = pos.x - targetW / 2;
                    pos.y = pos.y - targetH / 2;
                    Rect target = new Rect(pos, new Vector2(targetW, targetH));

                    if (releasePos.x >= target.xMin && releasePos.x <= target.xMax) {
                        if (OnItemSwaped != null) {
                            // Reports the indices of the dragged slot and the target slot,
                            // stopping at the first match in list order.
                            OnItemSwaped(dragItemList.IndexOf(sender), dragItemList.IndexOf(item));
                        }
                        break;
                    }
                }
            }

            if (sender.GetComponent<TeamPetIconController>() != null) {
                sender.GetComponent<TeamPetIconController>().setStartDrag(false);
            }

			if(OnSwaping != null)
			{
				OnSwaping (true);
			}
            // Clearing this lets the next drag start.
            onDragingItem = null;
        }
    }

    /// <summary>
    /// Highlights a slot whose horizontal span contains the dragged position and unhighlights the
    /// other slots that have an icon controller.
    /// </summary>
    public void OnItemDragMove(TeamDragDropItem sender, Vector3 dragedItemPos) { 
		if(teampage != null && teampage.isGoingBattle)
		{
			return;
		}

        if (onDragingItem != null && onDragingItem == sender) {
            foreach (TeamDragDropItem item in dragItemList) {
                if (sender != item && item.isActiveAndEnabled && item.GetComponent<UIWidget>() != null) {
                    float targetW = item.GetComponent<UIWidget>().width;
                    float targetH = item.GetComponent<UIWidget>().height;

                    Vector3 pos = item.transform.localPosition;
                    pos.x = pos.x - targetW / 2;
                    pos.y = pos.y - targetH / 2;
                    Rect target = new Rect(pos, new Vector2(targetW, targetH));

                    if (item.GetComponent<TeamPetIconController>() != null) {
						if (dragedItemPos.x >= target.xMin && dragedItemPos.x <= target.xMax) {
                            if (_lasrDragTarget != item) {
                                _lasrDragTarget = item;
                                item.GetComponent<TeamPetIconController>().setDragTarget(true);
                            }
                        } else {
                            item.GetComponent<TeamPetIconController>().setDragTarget(false);
                        }
                    }
                }
            }
        }
    }
}
