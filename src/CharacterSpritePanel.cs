/*
 * Shows one story character in a left, right or centre slot, using two UITexture sprites as a
 * front and back buffer. Assigning Node loads the character image, then either replaces the front
 * texture for a new expression or runs changeCharacter. changeCharacter fits the image into the
 * back sprite, slides or fades it in, and swaps the two references in characterChanged. IsActive
 * drives talkingAction, which moves, scales and greys the panel to show who speaks, but only
 * stores the value while a change runs. quitStory animates the panel out, and its finish calls
 * reset, leaving no node.
 */
using System;
using UnityEngine;
using System.Collections;

public class CharacterSpritePanel : MonoBehaviour {

	const string _ImagePathRoot = "Textures/Pages UI/Story/";
    /// <summary>
    /// Picks the animation branch used by changeCharacter, talkingAction and quitStory.
    /// </summary>
    public CharacterPos position;
    /// <summary>
    /// Home position of the panel, captured in Start; talkingAction offsets from it and reset snaps
    /// back to it.
    /// </summary>
    public Vector3 originPos;
	public UITexture characterSprite;
	/// <summary>
	/// Back buffer: sized, placed and animated in, then swapped with characterSprite so it becomes
	/// the visible sprite.
	/// </summary>
	public UITexture tempCharacterSprite;
	protected StoryNode node;
	/// <summary>
	/// True for the length of a character change, so IsActive does not start talking tweens on the
	/// panel mid-swap.
	/// </summary>
	bool isChangingCharacter;

    protected bool isActive;
    /// <summary>
    /// False from quitStory until its fade-out finishes and quited runs.
    /// </summary>
    public bool isReady = true;

    public StoryNode Node {
        get {
            return this.node;
        }
        set {
			// The first node after reset always runs a full character change; later nodes reload
			// only when the character id or expression differs, and with both unchanged the image
			// is left alone; value is read in every branch, so it must not be null.
			if( this.node != null ) {
				if( this.node.story_character.story_character_id != value.story_character.story_character_id ) {
					Utility.Trace("[" + this.node.story_character.story_character_position + "] Change Character");
					Texture2D tex = AssetsManager.CreateTextureFromDocumentPath(value.story_character.img_path);
					StartCoroutine( this.changeCharacter(tex) );
				} 
				else if(! this.node.story_character.expression.Equals(value.story_character.expression) ) {
					Utility.Trace("[" + this.node.story_character.story_character_position + "] Change Expression");
					Texture2D tex = AssetsManager.CreateTextureFromDocumentPath(value.story_character.img_path);
					// Same character, new expression: the front texture is replaced directly, with
					// no tween.
					this.changeExpression(tex);
				}
			} else {
				Utility.Trace("imagePath: " + value.story_character.img_path);
				Texture2D tex = AssetsManager.CreateTextureFromDocumentPath(value.story_character.img_path);
				StartCoroutine( this.changeCharacter(tex) );
			}
			// Stored in every case, so the next assignment compares against this node.
			this.node = value;
		}
	}

	// Use this for initialization
	void Start () {
        originPos = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	protected IEnumerator changeCharacter(Texture2D targetSprite) {
        // A null texture leaves both sprites and isChangingCharacter untouched.
        if(targetSprite != null) {
			Utility.Trace( "[tempCharacterSprite] Current Obj Name:"  + tempCharacterSprite.name );
			Utility.Trace( "[CharacterSprite] Current Obj Name:"  + characterSprite.name );

			this.isChangingCharacter = true;

            // One depth below the front sprite and transparent, so it stays hidden until it is
            // placed.
            tempCharacterSprite.depth = characterSprite.depth - 1;
            tempCharacterSprite.alpha = 0;
            tempCharacterSprite.transform.localScale = new Vector3(1f, 1f, 1f);

			float originWidth = targetSprite.width;
			float originHeight = targetSprite.height;
            float frameWidth = GetComponent<UIPanel>().width;
			float frameHeight = GetComponent<UIPanel>().height;
            float targetWidth = tempCharacterSprite.width;
			float targetHeight = tempCharacterSprite.height;
			// Fits the image by aspect to the back sprite's current size: if the panel is
			// relatively wider than the image, height is kept and width derived, else width is
			// kept. Example: a 400x800 image in a 640x480 panel (1.33 > 0.5) with a 600-high
			// sprite gives width 600*400/800 = 300.
			if( frameWidth / frameHeight > originWidth / originHeight) {
				targetWidth = targetHeight * originWidth / originHeight;
			} else {
				targetHeight = targetWidth * originHeight / originWidth;
			}
			Utility.Trace("[CharacterSpritePanel.changeCharacter()] originWidth:"+originWidth+", originHeight:"+originHeight+", targetWidth:"+targetWidth+", targetHeight:"+targetHeight);
			tempCharacterSprite.width = (int) targetWidth;
			tempCharacterSprite.height = (int) targetHeight;

            tempCharacterSprite.mainTexture = targetSprite;

            UIPanel frame = GetComponent<UIPanel>();
            Vector3 tempImagePos = tempCharacterSprite.transform.localPosition;
            Vector3 ImagePos = characterSprite.transform.localPosition;

            // Right slot: the new sprite starts one sprite width beyond x 234 and slides to 234
            // over 0.3s while the old one slides out to that start over 0.25s; the left slot
            // mirrors this around -234.
            if (position == CharacterPos.right) {
                ImagePos.x = 234;
				// Uses the width just set from the new image, so width 300 starts it at 534.
				tempImagePos.x = tempCharacterSprite.width + ImagePos.x;
				tempCharacterSprite.transform.localPosition = tempImagePos;
				tempCharacterSprite.alpha = 1;

                moveTo(tempCharacterSprite.gameObject, ImagePos, 0.3f);
				moveTo(characterSprite.gameObject, tempImagePos, 0.25f);
            }
            else if (position == CharacterPos.left) {
				ImagePos.x = -234;
				tempImagePos.x = ImagePos.x - tempCharacterSprite.width;
				tempCharacterSprite.transform.localPosition = tempImagePos;
				tempCharacterSprite.alpha = 1;

                moveTo(tempCharacterSprite.gameObject, ImagePos, 0.3f);
                moveTo(characterSprite.gameObject, tempImagePos, 0.25f);
            }
            else if (position == CharacterPos.center) {
                // The centre slot does not move: the old sprite fades out while the new one fades
                // in.
                fadeInOut(characterSprite.gameObject, 0, 0.3f);
				fadeInOut(tempCharacterSprite.gameObject, 1, 0.25f);
            }

			// Waits just past the longest tween (0.3s) so the sprites are in place before the
			// swap.
			yield return new WaitForSeconds(0.32f);
            characterChanged();
		}
	}

	protected void changeExpression(Texture2D targetSprite) {
		if (targetSprite != null) {
			characterSprite.mainTexture = targetSprite;
		}
	}

    protected void characterChanged() {
        // switch the two sprites
		this.isChangingCharacter = false;
		UITexture aux = this.characterSprite;
		this.characterSprite = this.tempCharacterSprite;
		this.tempCharacterSprite = aux;

		Utility.Trace("[characterChanged] ------------------------------------------------------------------------");
		Utility.Trace("[tempCharacterSprite] Current Obj Name:" + tempCharacterSprite.name);
		Utility.Trace("[CharacterSprite] Current Obj Name:"  + characterSprite.name );
        // The old front sprite, now the back buffer, is moved onto the visible one and hidden,
        // ready for the next change.
        this.tempCharacterSprite.transform.localPosition = this.characterSprite.transform.localPosition;
        this.tempCharacterSprite.alpha = 0;
        // Fixed depths put the visible sprite above the back buffer whatever depth changeCharacter
        // gave it.
        characterSprite.depth = 3;
        tempCharacterSprite.depth = 2;

        this.IsActive = true;
    }

    protected void fadeInOut(GameObject gameObject, float alpha, float duration, EventDelegate.Callback endEvent = null) {
        TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, duration, alpha);
        // Set replaces the tween's finish callbacks rather than adding to them, so a callback from
        // an earlier tween on the same object does not carry over.
        EventDelegate.Set(tweenAlpha.onFinished, endEvent);
    }

    protected void tintTo(GameObject gameObject, Color color, float duration, EventDelegate.Callback endEvent = null)
    {
        TweenColor tweenColor = TweenColor.Begin(gameObject, duration, color);
        EventDelegate.Set(tweenColor.onFinished, endEvent);
    }

    protected void moveTo(GameObject gameObject, Vector3 pos, float duration, EventDelegate.Callback endEvent = null) {
        TweenPosition tweenPosition = TweenPosition.Begin(gameObject, duration, pos);
        EventDelegate.Set(tweenPosition.onFinished, endEvent);
    }

    protected void scaleTo(GameObject gameObject, Vector3 scale, float duration, EventDelegate.Callback endEvent = null) {
        TweenScale tweenFinalScale = TweenScale.Begin(gameObject, duration, scale);
        EventDelegate.Set(tweenFinalScale.onFinished, endEvent);
    }

    public void reset() {
		// Tweens are stopped first so nothing still running moves, scales, fades or tints the
		// sprites after the values below are set.
		PauseAllTweens(this.characterSprite.gameObject);
		PauseAllTweens(this.tempCharacterSprite.gameObject);
		PauseAllTweens(gameObject);

		// A zero-length tween snaps the panel back to its Start position.
		this.moveTo(gameObject, originPos, 0.0f);
        transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localScale = new Vector3(1f, 1f, 1f);
        characterSprite.transform.localScale = new Vector3(1f, 1f, 1f);
        tempCharacterSprite.transform.localScale = new Vector3(1f, 1f, 1f);
        characterSprite.mainTexture = null;
        tempCharacterSprite.mainTexture = null;
        tempCharacterSprite.alpha = 0;
        characterSprite.alpha = 1;
        // Writes the field, not IsActive, so no talking animation starts.
        isActive = true;
        tintTo(characterSprite.gameObject, new Color(1f, 1f, 1f, 1), 0.0f);
        tintTo(tempCharacterSprite.gameObject, new Color(1f, 1f, 1f, 0), 0.0f);
    	// With no node, the next Node assignment takes the first-load path and runs a full
    	// character change.
    	this.node = null;
    }

	protected void PauseAllTweens(GameObject targetGameOBJ) {
		if(targetGameOBJ != null) {
			UITweener[] Twns = targetGameOBJ.GetComponents<UITweener>();
			foreach(UITweener t in Twns) {
				// Disabled first so it stops at once, since Destroy only removes the component
				// later in the frame.
				t.enabled = false;
				Destroy(t);
			}
		}
	}

    public bool IsActive {
        get {
            return this.isActive;
        }
        set {
            this.isActive = value;
			// During a character change the value is only stored; characterChanged later sets
			// IsActive true, which animates then.
			if( !this.isChangingCharacter )
            	this.talkingAction(this.isActive);
        }
    }

    protected void talkingAction(bool isTalking) {
        UIPanel frame = GetComponent<UIPanel>();
        // Starts from the current position so y and z are kept, then tweens x against originPos
        // and the scale over 0.5s. Example on the left with originPos.x -300: talking gives -225
        // at scale 1, listening -360 at scale 0.9; the right slot mirrors the offsets.
        Vector3 newPos = new Vector3(frame.transform.localPosition.x, frame.transform.localPosition.y, frame.transform.localPosition.z);
        float finalScale;
        
        switch (position) {
            case CharacterPos.left:
                finalScale = isTalking ? 1f : 0.9f; 
                newPos.x = isTalking ? originPos.x + 75: originPos.x - 60;
                moveTo(this.gameObject, newPos, 0.5f);
                scaleTo(this.gameObject, new Vector3(finalScale,finalScale, 1), 0.5f);
                break;
            case CharacterPos.right:
                finalScale = isTalking ? 1f : 0.9f;
                newPos.x = isTalking ? originPos.x - 75: originPos.x + 60;
                moveTo(this.gameObject, newPos, 0.5f);
                scaleTo(this.gameObject, new Vector3(finalScale,finalScale, 1), 0.5f);
                break;
            case CharacterPos.center:
                finalScale = isTalking ? 1f : 0.9f;
			    // The centre slot only scales, including z.
			    Vector3 finalValue = new Vector3(finalScale, finalScale, finalScale);
                scaleTo(this.gameObject, finalValue, 0.5f);
                break;
        }

		// Only the front sprite is tinted: white when talking, half grey when not.
		tintTo(characterSprite.gameObject, isTalking ? new Color(1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f), 0.3f);
    }

    public void quitStory() {
        UIPanel frame = GetComponent<UIPanel>();
        Vector3 newPos = new Vector3(frame.transform.localPosition.x, frame.transform.localPosition.y, frame.transform.localPosition.z);

        switch (position) {
            case CharacterPos.left:
                // Slides out a quarter of the panel width from where it is now, e.g. 160 units for
                // a 640-wide panel.
                newPos.x = newPos.x - frame.width / 4;
                moveTo(this.gameObject, newPos, 0.5f);
                break;
            case CharacterPos.right:
                newPos.x = newPos.x + frame.width / 4;
                moveTo(this.gameObject, newPos, 0.5f);
                break;
            case CharacterPos.center:
                Vector3 finalScale = new Vector3(1.1f, 1.1f, 1);
                scaleTo(this.gameObject, finalScale, 0.5f);
                break;
        }

        this.isReady = false;
        // The 0.55s fade outlasts the 0.5s move or scale, and its finish calls quited.
        fadeInOut(this.gameObject, 0, 0.55f, quited);
    }

    protected void quited() {
        // reset leaves the panel at alpha 0, so alpha is restored at once before isReady allows a
        // new story.
        reset();
        fadeInOut(this.gameObject, 1, 0f);
        isReady = true;
    }
}
