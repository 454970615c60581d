/*
 * Shows a 0–3 star rating by switching each of three star sprites between the unlit and lit names.
 */
using UnityEngine;

public class MissionProgressController : MonoBehaviour {

    /// <summary>
    /// All three elements must be assigned, because setStar writes to indexes 0, 1 and 2.
    /// </summary>
    public UISprite[] star = new UISprite[3];

	public void setStar(int done)
    {
        star[0].spriteName = "Map_stage_starsx0";
        star[1].spriteName = "Map_stage_starsx0";
        star[2].spriteName = "Map_stage_starsx0";
        // Lights the first done stars in order, e.g. done 2 lights stars 0 and 1 and leaves star 2
        // unlit; a value above 3 lights all three.
        switch (done)
        {
            case 0:
                star[0].spriteName = "Map_stage_starsx0";
                star[1].spriteName = "Map_stage_starsx0";
                star[2].spriteName = "Map_stage_starsx0";
                break;
            case 1:
                star[0].spriteName = "Map_stage_starsx1";
                star[1].spriteName = "Map_stage_starsx0";
                star[2].spriteName = "Map_stage_starsx0";
                break;
            case 2:
                star[0].spriteName = "Map_stage_starsx1";
                star[1].spriteName = "Map_stage_starsx1";
                star[2].spriteName = "Map_stage_starsx0";
                break;
            case 3:
                star[0].spriteName = "Map_stage_starsx1";
                star[1].spriteName = "Map_stage_starsx1";
                star[2].spriteName = "Map_stage_starsx1";
                break;
            default:
                star[0].spriteName = "Map_stage_starsx1";
                star[1].spriteName = "Map_stage_starsx1";
                star[2].spriteName = "Map_stage_starsx1";
                break;
        }
	}
}
