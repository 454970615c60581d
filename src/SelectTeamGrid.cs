using UnityEngine;

/// <summary>
/// The team row of the pet backpack in team selection: the grid of the selected pets and the
/// number of slots a team has.
/// </summary>
public class SelectTeamGrid : MonoBehaviour
{
	public UIGrid teamGrid;
	public int petSlotAmount = 5;

	public int SelectedPetsCount
	{
		get { return teamGrid.transform.childCount; }
	}
}
