/*
 * Places story characters in three panels (left, center and right) and decides which one is in
 * front. ImportStoryNode reads the position of the node's character. It gives the node to that
 * panel, marks only that panel active and raises its UIPanel depth above the other two. isReady is
 * true only when all three panels report ready, and resetController resets each panel.
 */
using UnityEngine;


//
// the controller class manager UI, animation 
// of characters in story page
//
public class CharacterController : MonoBehaviour
{
	//
	// panels
	//
	public CharacterSpritePanel leftCharacterPanel;
	public CharacterSpritePanel rightCharacterPanel;
	public CharacterSpritePanel centerCharacterPanel;

	/// <summary>
	/// Depth given to the speaking panel's UIPanel, which is one above the depth of the other two
	/// panels.
	/// </summary>
	private int _characterActiveDepth = 3;
	private int _characterInactiveDepth = 2;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
		// Runs every frame, so a scale set elsewhere on any panel is always pulled back to one.
		this.leftCharacterPanel.transform.localScale = centerCharacterPanel.transform.localScale = rightCharacterPanel.transform.localScale = Vector3.one;
	}

    // do characters transition
    public void ImportStoryNode(StoryNode node)
    {
        //STORY_CHANGE_TWO_PEOPLE_COMPATIBLE
        //
        CharacterSpritePanel panelTarget = null;
        //just deal with character[0]
        CharacterPos nodePos = node.story_character.story_character_position;
        
        // A left or right speaker closes only the center panel, so the two side characters can
        // stay on stage together. A center speaker closes both side panels. Any other position
        // changes nothing.
        switch (nodePos) {
            case CharacterPos.left:
                panelTarget = this.leftCharacterPanel;
                panelTarget.Node = node;
                this.leftCharacterPanel.IsActive = true;
                this.rightCharacterPanel.IsActive = false;
                this.centerCharacterPanel.IsActive = false;
            //
            //for animation center panel should be hidden
            //
                this.leftCharacterPanel.GetComponent<UIPanel>().depth = this._characterActiveDepth;
                this.rightCharacterPanel.GetComponent<UIPanel>().depth = this.centerCharacterPanel.GetComponent<UIPanel>().depth = this._characterInactiveDepth;
                this.centerCharacterPanel.quitStory();
                break;
            case CharacterPos.center:
                panelTarget = this.centerCharacterPanel;
                panelTarget.Node = node;
                this.centerCharacterPanel.IsActive = true;
                this.rightCharacterPanel.IsActive = false;
                this.leftCharacterPanel.IsActive = false;
                //
                // set active on the top of the panel
                //
                this.centerCharacterPanel.GetComponent<UIPanel>().depth = _characterActiveDepth;
                //
                // set inactive one depth down
                //
                this.rightCharacterPanel.GetComponent<UIPanel>().depth = this.leftCharacterPanel.GetComponent<UIPanel>().depth = this._characterInactiveDepth;
                this.leftCharacterPanel.quitStory();
                this.rightCharacterPanel.quitStory();
                break;
            case CharacterPos.right:
                panelTarget = this.rightCharacterPanel;
                panelTarget.Node = node;
                this.rightCharacterPanel.IsActive = true;
                this.leftCharacterPanel.IsActive = false;
                this.centerCharacterPanel.IsActive = false;
                //
                //for animation center panel should be hidden
                //
                this.rightCharacterPanel.GetComponent<UIPanel>().depth = _characterActiveDepth;
                //
                // set inactive one depth down
                //
                this.centerCharacterPanel.GetComponent<UIPanel>().depth = this.leftCharacterPanel.GetComponent<UIPanel>().depth = this._characterInactiveDepth;
                this.centerCharacterPanel.quitStory();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Resets the left, right and center panels in turn.
    /// </summary>
    public void resetController () {
        this.leftCharacterPanel.reset();
        this.rightCharacterPanel.reset();
        this.centerCharacterPanel.reset();

        this.PauseAllTweens(this.gameObject);
    }

	protected void PauseAllTweens (GameObject targetGameOBJ)
	{
	}

	public bool isReady {
		get {
			if (!this.leftCharacterPanel.isReady) {
				return false;
			}
		
			if (!this.rightCharacterPanel.isReady) {
				return false;
			}

			if (!this.centerCharacterPanel.isReady) {
				return false;
			}

			return true;
		}
	}
}
