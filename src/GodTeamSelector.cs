/*
 * Holds inspector-assigned god icon, lock and add sprite lists and a backpack prefab, with an enum
 * numbering the main slot and two resonance slots 0 to 2; it defines no behavior.
 */
using System.Collections.Generic;
using UnityEngine;

public class GodTeamSelector : MonoBehaviour {
    public enum GodTeamIndexMapping {
        main = 0,
        resonance_1 = 1,
        resonance_2 = 2,
    }

    public List<UI2DSprite> GodIconList;
    public List<UISprite> GodIconLockList;
    public List<UISprite> addGodList;

    private List<GodPetTeam> godTeamList;
    private int currentTeamIndex;
    
    [SerializeField]
    private GameObject _godBackpackPrefab;
	
}
