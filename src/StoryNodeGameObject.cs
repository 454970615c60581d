/*
 * Shows one story message in a label and animates it as active or inactive. The label is filled
 * once from the first assigned node with the player name substituted, and IsActive fades and
 * scales the object, with a short settle tween after it becomes active.
 */
using UnityEngine;

public class StoryNodeGameObject : MonoBehaviour {
    public UILabel lb_message;

    protected TweenAlpha _tweenAlpha;
    protected TweenScale _tweenScale;

    protected StoryNode storyNode;
    protected bool isActive;

    public StoryNode myStoryNode {
        get {
            return this.storyNode;
        }
        set {
            // Only the first assignment is kept; later ones are ignored, so the label text never
            // changes after that.
            if (this.storyNode == null) {
                this.storyNode = value;
                this.lb_message.text = value.message.Replace("$name", MainGameController.RunningGame.playerInfo.PlayerName);
            }
        }
    }

    public bool IsActive {
        get {
            return this.isActive;
        }
        set {
            this.isActive = value;
            // Active: fade in and stretch to 1.1 high over 0.3s, then feedback settles to scale 1
            // over 0.1s. Inactive: fade out and shrink to 0.9, and feedback returns early.
            this.fadeInOut(this.gameObject, this.isActive ? 1 : 0, 0.3f);
            Vector3 finalScale = this.isActive ? new Vector3(1, 1.1f, 1) : new Vector3(0.9f, 0.9f, 1);
            scaleTo(this.gameObject, finalScale, 0.3f, this.feedback);
        }
    }

    // Use this for initialization
    void Start () {
        // Starts hidden and shrunk until made active.
        this.IsActive = false;
	}
	
	// Update is called once per frame
	void Update () {
	}

    void fadeInOut(GameObject gameObject, float alpha, float duration, EventDelegate.Callback endEvent = null) {
        _tweenAlpha = TweenAlpha.Begin(gameObject, duration, alpha);
        EventDelegate.Set(_tweenAlpha.onFinished, endEvent);
    }

    public void scaleTo(GameObject gameObject, Vector3 scale, float duration, EventDelegate.Callback endEvent = null) {
        _tweenScale = TweenScale.Begin(gameObject, duration, scale);
        EventDelegate.Set(_tweenScale.onFinished, endEvent);
    }

    void feedback() {
        if (!this.isActive) {
            return;
        }
        Vector3 finalScale = new Vector3(1, 1, 1);
        scaleTo(this.gameObject, finalScale, 0.1f);
    }
}
