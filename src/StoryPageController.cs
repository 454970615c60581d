using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Drives one story scene: imports nodes from JSON, builds one dialog object per node, then
/// advances one node per click until the list runs out and the root panel fades out.
/// </summary>
public class StoryPageController : MonoBehaviour
{
    /// <summary>
    /// Set by ShowStory and cleared by the finish callback; stays true until the end fade
    /// completes.
    /// </summary>
    public static bool IsShowing;
    public delegate void OnFinished();
    public OnFinished finish;

    private const string _ImagePathRoot = "Textures/Pages UI/Story/"; 
    private const string BG_PATH_BASE = "";

    private int currentStoryIndex = 0;
    public List<StoryNode> storyNodeList = new List<StoryNode>();
    public List<StoryNodeGameObject> storyNodeGameObjectList = new List<StoryNodeGameObject>();
    
    private const int gap = 50;
    private int currentY = 0;

    public BGController bgController;       // The backGround class

    public UIButton btn_skip;               // The Skip Button
    public UIPanel pl_dialogue;             // the panel container of the dialogue
    public UISprite dialogWaitingSprite;    // The sprite displayed below the message panel when waitting (for click action). It is also one of the part of dialog. And it belong to the dialog.
    public UISprite storyBaseSprite;        // The Background of the dialog that contain story nodes. It should NOT belong to the dialog since the dialog factors are moving
    public UIPanel mainStoryRootPanel;      // to make it easy for animation, this panel will contain all the sprites like background sprite, base sprite and the dialog panel/button
    
    public CharacterController characterController;
    public UILabel lb_name;

    [SerializeField]
    private UI2DSprite _fullPageBackground = null;
    [SerializeField]
    private UIButton _darkDefaultBackground = null;
    
    private int storyID = 0;
    private string storyName = null;

    public GameObject prefab = null;

    private bool isFirstResize = true;
    private bool canStart = true;
    private bool canMove = false;

    private UITweener _moveTweener;
    private Vector3 _dialogPosition;

    /// <summary>
    /// Once true, clicks and skips are ignored so the closing fade and finish callback run only
    /// once.
    /// </summary>
    bool storyFinish = false;               // for endness click detection
    /// <summary>
    /// Time.time before which clicks are ignored; nextStroyNode sets it half a second ahead.
    /// </summary>
    float clickDisable = 0f;                // for too fast click detection
    float startTimer = 0f;


    private void Start()
    {
    }


    /// <summary>
    /// The static StoryPageController. Resource 'StoryPageRootPanel' in Prefabs/Stroy will be used 
    /// (Output: Story page manager instance; Required input: Story page manager instance.)
    /// </summary>
    public static StoryPageController ShowStory(SimpleJSON.JSONNode storyNode, UnityEngine.GameObject parent, EventDelegate.Callback onStoryFinished = null)
    {
        StoryPageController storyController = null;
        // With a null parent nothing is created, the method returns null and IsShowing becomes
        // false.
        if (parent != null)
        {
            // An existing controller object is reused by name, so a second call replaces the story
            // shown rather than stacking a new page.
            GameObject storyCtrlObj = GameObject.Find("StoryPageController");
            if (storyCtrlObj == null)
            {
                // Load from resouces
                storyCtrlObj = UnityEngine.GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/StoryPage/StoryPageRootPanel")) as UnityEngine.GameObject;
                storyCtrlObj.name = "StoryPageController";
            }
            // Ensure side panels, top panels, etc. are rendered over the subspace battle raid background (PageSubspaceEvent.raidBackground)
            storyCtrlObj.transform.parent = parent.transform.parent;
            storyCtrlObj.transform.localScale = Vector3.one;
            storyCtrlObj.transform.localPosition = new Vector3(0f, 0f, -60f);

            storyController = storyCtrlObj.GetComponentInChildren<StoryPageController>();
            storyController.improtStoryJSON(storyNode);
            storyController.storyFinish = false;
            // The finish callback destroys the whole page object before running the caller's
            // callback, so that callback must not touch this controller's scene objects.
            storyController.finish = () =>
            {
                GameObject.Destroy(storyCtrlObj);
                if (onStoryFinished != null)
                {
                    onStoryFinished();
                }
                IsShowing = false;
            };
        }
        IsShowing = storyController != null;
        return storyController;
    }



    // Update is called once per frame
    private void Update()
    {
        // Dialog sizes are laid out on the first frame after an import, once panel dimensions are
        // available.
        if (this.isFirstResize)
        {
            this.isFirstResize = false;
            resizeDialogs();
        }
        if (this.canStart)
        {
            // Starting waits about 0.1 seconds of frame time after an import before the opening
            // animation.
            if (this.startTimer < 0.1f)
            {
                this.startTimer += Time.deltaTime;
                return;
            }
            else
            {
                this.canStart = false;
                Utility.Trace("[Story Base] Start animation");
                startScene();
            }
        }
    }


    /// <summary>
    /// Set the background for full screen story, this is way more backgrounds, hence there is no prefix needed.
    /// </summary>
    public void SetFullScreentBackground(Sprite sprite)
    {
        _fullPageBackground.sprite2D = sprite;

        // With no sprite the dim overlay stays at half alpha; with a sprite it is lightened to 0.1
        // so the picture shows through.
        if (sprite == null)
        {
            _darkDefaultBackground.defaultColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            _darkDefaultBackground.hover = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            _darkDefaultBackground.pressed = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        }
        else
        {
            // The sprite colour is set directly as well, because the button colours only take
            // effect on the next state change.
            _darkDefaultBackground.GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f, 0.1f);

            _darkDefaultBackground.defaultColor = new Color(1.0f, 1.0f, 1.0f, 0.1f);
            _darkDefaultBackground.hover = new Color(1.0f, 1.0f, 1.0f, 0.1f);
            _darkDefaultBackground.pressed = new Color(1.0f, 1.0f, 1.0f, 0.1f);
        }
    }


    public void startScene()
    {
        // START SCENE
        if (this.currentStoryIndex == -1 && !string.IsNullOrEmpty(this.storyNodeGameObjectList[0].myStoryNode.bgImagePath))
        {
            string path = _ImagePathRoot + this.storyNodeGameObjectList[0].myStoryNode.bgImagePath;
            Texture2D tex = AssetsManager.CreateTextureFromDocumentPath(path, TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
            bgController.changeBG(tex);
        }

        // then fade in the Root panel
        fadeInOut(gameObject: this.mainStoryRootPanel.gameObject, alpha: 1f, duration: 0.5f, delay: 0f, endEvent: this.startSceneAnimationEnded);
    }

    /// <summary>
    /// Runs when the root panel fade-in ends; the first node advances the index from -1 to 0.
    /// </summary>
    private void startSceneAnimationEnded()
    {
        Utility.Trace("Start First Story Node");
        // character controller will be called inside the nextStroyNode method.
        this.nextStroyNode();

        // when showing dialog, dialogWaiting Sprite will not be shown. Hence, it will be shown in nextStoryNode method 
        // when message labels are moved.
        this.fadeInOut(this.pl_dialogue.gameObject, 1, 0.3f, 0.2f, null);
        this.bgController.storyStartAnimation();
    }


    public void clicked()
    {
        if (storyFinish)
        {
            return;
        }
        // Clicks within the cooldown after the previous step are dropped so one tap cannot skip
        // several nodes.
        if (Time.time.CompareTo(this.clickDisable) < 0)
        {
            return;
        }
        Utility.Trace("Clicked on screen!!!! next step");
        // Clicks are ignored while the character animation is still running.
        if (characterController.isReady)
        {
            this.nextStroyNode();
        }
        return;
    }

    public void skipClicked()
    {
        if (storyFinish)
        {
            return;
        }
        if (Time.time.CompareTo(this.clickDisable) < 0)
        {
            return;
        }

        Utility.Trace("[Skip] End Story");
        endStoryReader();
    }


    private void endStoryReader()
    {
        // Disabling the root collider stops further taps during the closing fade.
        this.mainStoryRootPanel.GetComponent<BoxCollider>().enabled = false;
        this.fadeInOut(this.mainStoryRootPanel.gameObject, 0.0f, 0.5f, 0.0f, delegate
        {
            if (this.finish != null)
            {
                this.finish();
            }
        });
        this.storyFinish = true;
    }


    /// <summary>
    /// Advances to the next node: earlier nodes slide up and fade out, the current and later ones
    /// restack below it, and past the last node the story ends.
    /// </summary>
    public void nextStroyNode()
    {
        this.currentStoryIndex++;

        // hide the waiting sprite for next dialog.
        this.dialogWaitingSprite.alpha = 0.0f;


        if (this.currentStoryIndex < this.storyNodeGameObjectList.Count)
        {
            this.currentY = 0;

            // Every node is repositioned each step, not just the new one, because the stack offset
            // depends on the current index.
            for (int i = 0; i < this.storyNodeGameObjectList.Count; i++)
            {
                StoryNodeGameObject currentStoryNode = this.storyNodeGameObjectList[i];

                // if CurrentNodeIndex is larger than i  (the count is smaller) mean that the dialog exists in the dialog history area and the panel should be hidden
                if (this.currentStoryIndex > i)
                {
                    // push the dialog panel
                    Vector3 finalPos = new Vector3(0, (int)(pl_dialogue.height / 2 + Math.Abs(currentStoryNode.lb_message.drawingDimensions.w - currentStoryNode.lb_message.drawingDimensions.y) + 23), 0);
                    moveTo(currentStoryNode.gameObject, finalPos, 0.5f, null);

                    fadeInOut(currentStoryNode.gameObject, 0.0f, 0.2f, 0.05f, null);
                }

                // here I did not put the MoveTo together with the fadeInOut function, maybe the animation of both series or parallel SOUNDS better...
                else
                {
                // 	if index is matched, means that this new dialog is started!!
                    if (this.currentStoryIndex == i)
                    {
                // ==> 1. activate the dialog
                        currentStoryNode.IsActive = true;
                // ==> 2. The char animation requires the information of the newly displayed dialog
                        this.characterController.ImportStoryNode(currentStoryNode.myStoryNode);
                // ==> 3. set the name label at the first line
                        lb_name.text = currentStoryNode.myStoryNode.story_character.name.Replace("$name", MainGameController.RunningGame.playerInfo.PlayerName);
                    }

            // for other (either active or not) dialogs, simply move them.
                    Vector3 finalPos = new Vector3(0, this.pl_dialogue.height / 2 - this.currentY - currentStoryNode.lb_message.height / 2 - this.pl_dialogue.clipSoftness.y + 23);
                    moveTo(currentStoryNode.gameObject, finalPos, 0.4f, resetWaitingSpritePos);
            // ==> the next dialog position will be further down.
                    this.currentY += currentStoryNode.lb_message.height + gap;
                }

                // Only change background when the newly active dialog is animated.
                if (this.currentStoryIndex == i && this.currentStoryIndex > 0)
                {
            // ==> change background if needed.
                    if (!string.IsNullOrEmpty(currentStoryNode.myStoryNode.bgImagePath))
                    {
                        string path = _ImagePathRoot + currentStoryNode.myStoryNode.bgImagePath;
                        Texture2D tex = AssetsManager.CreateTextureFromDocumentPath(path, TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
                        bgController.changeBG(tex);
                    }

                    // A message containing this run of dots triggers the shake effect and sound.
                    bool isShocked = storyNodeGameObjectList[currentStoryIndex].lb_message.text.Contains("...........");
                    if(isShocked)
                    {

                        // If dialogue is shocked, shift baseSprite quickly to simulate sake
                        _dialogPosition = storyBaseSprite.transform.localPosition;
                        // A PingPong tween of 8 units over 0.05 seconds oscillates until
                        // stopShakeAfterDelay disables it.
                        _moveTweener = TweenPosition.Begin(storyBaseSprite.gameObject, 0.05f, new Vector3(_dialogPosition.x, _dialogPosition.y + 8.0f, _dialogPosition.z));
                        _moveTweener.delay = 0.3f;
                        _moveTweener.style = UITweener.Style.PingPong;

                        // Play sound after delay
                        StartCoroutine(playsoundAfterDelay(0.3f));

                        // Stop shaking baseSprite soon after, simulate quick shaking of the page
                        StartCoroutine(stopShakeAfterDelay(0.8f));
                    }
                }            
            }
        }
        else
        {
        // end event
            Utility.Trace("[Normal] End Story");
            endStoryReader();
        }
        // Also set after ending so stray clicks during the end fade are suppressed.
        clickDisable = Time.time + 0.5f;
    }

    /// <summary>
    /// Play sound effect after clicking, with a small delay
    /// </summary>
    private IEnumerator playsoundAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        SoundManger.PlaySound(SoundManger.SoundEffectType.story_shake);
    }
    
    /// <summary>
    /// Stop shaking baseSprite after a delay, simulate quick shake of the page.
    /// </summary>
    private IEnumerator stopShakeAfterDelay(float delay)
    {
        // Restores the saved position after disabling the tween, since the PingPong can stop
        // mid-swing.
        yield return new WaitForSeconds(delay);
        if (_moveTweener != null)
        {
            _moveTweener.enabled = false;
            _moveTweener = null;
            storyBaseSprite.transform.localPosition = _dialogPosition;
        }
    }
    #region (function) Event Methods

    private void startAnimationEnded()
    {
        Utility.Trace("Story base Move event ended!!!!!!!!!!!");
    }

    private void alphaEventEnded()
    {
        Utility.Trace(" Alpha event ended!!!!!!!!!!!");
    }

    private void moveEventEnded()
    {
        Utility.Trace(" Move event ended!!!!!!!!!!!");
    }
    #endregion

    #region Move Methods
    private void moveTo(GameObject gameObject, Vector3 targetPos, float duration, EventDelegate.Callback endEvent = null)
    {
        var moveTween = TweenPosition.Begin(gameObject, duration, targetPos);
        moveTween.style = UITweener.Style.Once;
        // EventDelegate.Set replaces any earlier finish handler, so a restarted tween on the same
        // object only calls the latest callback.
        EventDelegate.Set(moveTween.onFinished, endEvent);
    }

    private void fadeInOut(GameObject gameObject, float alpha, float duration, float delay, EventDelegate.Callback endEvent = null)
    {
        var fadeInOutTween = TweenAlpha.Begin(gameObject, duration, alpha);
        fadeInOutTween.delay = delay;
        EventDelegate.Set(fadeInOutTween.onFinished, endEvent);
    }
    #endregion

    #region Story method

    /// <summary>
    /// Rebuilds the scene from JSON: destroys old dialog objects, parses messages in order, and
    /// resets state so Update replays the opening sequence.
    /// </summary>
    public void improtStoryJSON(SimpleJSON.JSONNode jsonObjCurrentStory)
    {
        // reset
        this.storyNodeList.Clear();
        if (this.storyNodeGameObjectList.Count > 0)
        {
            foreach (StoryNodeGameObject tmpObj in this.storyNodeGameObjectList)
            {
                UISprite sprite = tmpObj.GetComponent<UISprite>();
                if (sprite)
                {
                    UnityEngine.GameObject.Destroy(sprite.gameObject);
                }
            }
        }
        this.storyNodeGameObjectList.Clear();

        this.storyID = jsonObjCurrentStory["story_id"].AsInt;
        this.storyName = jsonObjCurrentStory["name"].Value;

        int count = 0;
        Utility.Trace("storyID: " + this.storyID + ", storyName: " + this.storyName + ", Total Story Node: " + this.storyNodeList.Count);
        foreach (SimpleJSON.JSONNode storyNode in jsonObjCurrentStory["messages"].AsArray)
        {
            StoryNode newStoryNode = createStoryNode(storyNode);
            // nodeID is the message's position in the JSON array, starting at 0.
            newStoryNode.nodeID = count;
            this.storyNodeList.Add(newStoryNode);
            count++;
        }

        if (mainStoryRootPanel != null)
        {
            this.mainStoryRootPanel.alpha = 0f;
            this.dialogWaitingSprite.alpha = 0f;
        }

        // secondly reset all internal attributes and create all the story nodes.
        this.startTimer = 0f;
        // -1 means no node is shown yet; the first nextStroyNode moves it to 0.
        this.currentStoryIndex = -1;
        this.createStoryScene();
        bgController.resetController();
        characterController.resetController();
        this.canMove = false;
        this.isFirstResize = true;
        this.canStart = true;
        this.pl_dialogue.alpha = 0f;
        
    }

    private StoryNode createStoryNode(SimpleJSON.JSONNode jsonObject)
    {
        StoryNode storyNode = new StoryNode();

        SimpleJSON.JSONNode tmpCharNode = jsonObject["character"];

        storyNode.story_character.story_character_id = jsonObject["story_character_id"].AsInt;
        storyNode.story_character.name = tmpCharNode["name"].Value;
        storyNode.story_character.expression = tmpCharNode["expression"].Value;
        storyNode.story_character.img_path = tmpCharNode["frontend_name"].Value;
        try
        {
            CharacterPos charPos = (CharacterPos)Enum.Parse(typeof(CharacterPos), jsonObject["story_character_position"].Value);
            // Enum.Parse also accepts numbers and comma lists; numbers outside the enum are
            // rejected, comma lists are kept.
            if (System.Enum.IsDefined(typeof(CharacterPos), charPos) | charPos.ToString().Contains(","))
            {
                storyNode.story_character.story_character_position = charPos;
            }
            else
            {
                // On a failed parse the node keeps its default position.
                Utility.Trace("" + jsonObject["story_character_position"].Value + " is not an underlying value of the CharacterPos enumeration.");
            }
        }
        catch (ArgumentException)
        {
            Utility.Trace("'" + jsonObject["story_character_position"].Value + "' is not a member of the CharacterPos enumeration.");
        }

        storyNode.message = jsonObject["message"].Value;
        storyNode.is_click_to_next_step = jsonObject["is_click_to_next_step"].AsBool;

        storyNode.bgImagePath = jsonObject["bg_img"].Value;
        storyNode.bgMusicPath = jsonObject["bg_music"].Value;

        return storyNode;
    }

    #endregion



    #region create Story Scene Method
    public void createStoryScene()
    {
        for (int i = 0; i < this.storyNodeList.Count; i++)
        {
            GameObject nodeGameObject = UnityEngine.GameObject.Instantiate(prefab);
            StoryNodeGameObject storyNodeGameObject = nodeGameObject.GetComponent<StoryNodeGameObject>();
            storyNodeGameObject.transform.parent = this.pl_dialogue.transform;
            storyNodeGameObject.transform.localScale = new Vector3(1, 1, 1);

            StoryNode nodeInstance = this.storyNodeList[i];
            storyNodeGameObject.myStoryNode = nodeInstance;

            // Add the dialog StoryNode
            this.storyNodeGameObjectList.Add(storyNodeGameObject);
        }
    }



    #endregion

    // update the view to change the treatment.
    private void resizeDialogs()
    {
        this.currentY = 0;
        for (int i = 0; i < this.storyNodeGameObjectList.Count; i++)
        {
            StoryNodeGameObject storyNodeGameObject = this.storyNodeGameObjectList[i];
            // Labels are 40 units narrower than the dialog panel, leaving margin on the sides.
            storyNodeGameObject.lb_message.width = (int)(this.pl_dialogue.width - 40);
            storyNodeGameObject.transform.localPosition = new Vector3(0, this.pl_dialogue.height / 2 - this.currentY - storyNodeGameObject.lb_message.height / 2);
            this.currentY += storyNodeGameObject.lb_message.height + gap;
        }

        return;
    }

    /// <summary>
    /// Called when each move tween ends; places the waiting marker under the current message and
    /// fades it in after a one second delay.
    /// </summary>
    private void resetWaitingSpritePos()
    {
        Vector3 pos = new Vector3(0, 0, 0);
        // Bails out before the first node and after the last, when there is no current message.
        if(this.storyNodeGameObjectList == null || this.storyNodeGameObjectList.Count <= 0 || this.currentStoryIndex <= -1 || this.currentStoryIndex >= this.storyNodeGameObjectList.Count) 
        {
            return;
        }

        UILabel _currentMsg = this.storyNodeGameObjectList[this.currentStoryIndex].lb_message;
        Vector3 _msgPos = _currentMsg.transform.localPosition;

        pos.y = _msgPos.y - _currentMsg.height / 2 - this.dialogWaitingSprite.height - 10;
        // Sits three quarters of the way from the label's centre to its right edge.
        pos.x = _currentMsg.transform.localPosition.x + _currentMsg.width / 2f * 3f / 4f;

        // put the small triangle below the dialog frame.
        this.dialogWaitingSprite.transform.localPosition = pos;

        
        // after that fade in the dialog waiting sprite after finished.
        fadeInOut(this.dialogWaitingSprite.gameObject, 1, 0.2f, 1f, null);

    }
}
