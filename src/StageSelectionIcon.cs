/*
 * Drives one stage marker on a chapter map. Setting Status picks the marker sprite, its size and
 * whether its collider accepts taps, and it also hides the cursor and leader objects for locked
 * and cleared stages. The light sprite mirrors every change to the main icon sprite. Difficulty
 * must be set before the stage is marked cleared, because the setter reads it only at that moment.
 */
using UnityEngine;

public class StageSelectionIconBase : MonoBehaviour {

	public StageObject StageObj;
}

public class StageSelectionIcon : StageSelectionIconBase {
	[SerializeField]
	protected UISprite _iconSprite;
	[SerializeField]
	protected UISprite _iconLight;
	protected GameObject _currentStageCursorPrefab;
	
	public GameObject arrow;
	public ChapterDifficulty difficulty;
    public StageSelectionStatus _status;
    public GameObject _currentStageCursorObj;
    public GameObject mapLeader;
	public GameObject unlockTips;
	
	public StageDropTips dropTips;
	
	public GameObject missionTab;
	public UISprite missionCrown;
	public UILabel missionCount;

	public GameObject missionProgressController;
	
	public ImageFromFile companionTipsLoader;
	
    /// <summary>
    /// Any status not handled below is stored without changing the marker.
    /// </summary>
    public StageSelectionStatus Status {
        get {
            return _status;
        }
        set {
            _status = value;
            switch (value) {
                case StageSelectionStatus.StatusDisabled:
                case StageSelectionStatus.StatusLocked:
                    if (_currentStageCursorObj != null) {
                        _currentStageCursorObj.SetActive(false);
                    }
                    if (mapLeader != null)
                    {
                        mapLeader.SetActive(false);
                    }

                    // Locked and disabled stages show a 50x60 lock and turn their collider off, so
                    // they ignore taps.
                    _iconSprite.spriteName = "lock_icon";
                    _iconSprite.width = 50;
                    _iconSprite.height = 60;
					_iconLight.spriteName = "lock_icon";
                    _iconLight.width = 50;
                    _iconLight.height = 60;
                    GetComponent<BoxCollider>().enabled = false;
                    break;
                // Available and current stages show the arrow but leave the cursor and leader as
                // they are.
                case StageSelectionStatus.StatusAvailable:
                case StageSelectionStatus.StatusCurrent:
                    _iconSprite.spriteName = "Map_stage_point2";
                    _iconSprite.width = 96;
                    _iconSprite.height = 96;
					_iconLight.spriteName = "Map_stage_point2";
                    _iconLight.width = 96;
                    _iconLight.height = 96;
                    if (arrow != null) arrow.SetActive(true);
                    GetComponent<BoxCollider>().enabled = true;
                    break;
                case StageSelectionStatus.StatusCleared:
                    if (_currentStageCursorObj != null) {
                        _currentStageCursorObj.SetActive(false);
                    }
                   if (mapLeader != null)
                    {
                        mapLeader.SetActive(false);
                    }
                   // Hard uses point3; Normal and every other difficulty use point1, all drawn at
                   // 120x120.
                   if (difficulty == ChapterDifficulty.Normal)
                    {
                        _iconSprite.spriteName = "Map_stage_point1";
                        _iconLight.spriteName = "Map_stage_point1";
                    }
                    else if (difficulty == ChapterDifficulty.Hard)
                    {
                        _iconSprite.spriteName = "Map_stage_point3";
						_iconLight.spriteName = "Map_stage_point3";
                    }
                    else
                    {
                        _iconSprite.spriteName = "Map_stage_point1";
                        _iconLight.spriteName = "Map_stage_point1";
                    }
                    _iconSprite.width = 120;
                    _iconSprite.height = 120;
					_iconLight.width = 120;
                    _iconLight.height = 120;
                    GetComponent<BoxCollider>().enabled = true;
                    break;
            }
        }
    }
	
	/// <summary>
	/// Sizes both sprites at half of the main icon's native size, with truncation, e.g. a 101x80
	/// sprite becomes 50x40.
	/// </summary>
	public void ChangeIconSprite(string spriteName) {
		_iconSprite.spriteName = spriteName;
        _iconSprite.MakePixelPerfect();
        // The size is read from the main icon only, so the light gets the same dimensions even if
        // its own native size differs.
        Vector2 vec = _iconSprite.localSize;
        _iconSprite.SetDimensions((int)(vec.x * 0.5f), (int)(vec.y*0.5f));
		
		_iconLight.spriteName = spriteName;
        _iconLight.MakePixelPerfect();
        _iconLight.SetDimensions((int)(vec.x*0.5f), (int)(vec.y*0.5f));
	}
	
	public void SetDifficulty (ChapterDifficulty currentDifficulty) {
		difficulty = currentDifficulty;
	}
	
	public void SetCompanionTips (string companionID) {
		if (companionTipsLoader != null) {
			// The id fills both placeholders, e.g. "123" loads "/pets/Pet123/123_Icon_rd.png".
			companionTipsLoader.LoadTex (string.Format("/pets/Pet{0}/{0}_Icon_rd.png", companionID));
			companionTipsLoader.gameObject.SetActive (true);
		}
	}
}
