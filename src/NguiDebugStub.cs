/*
 * Plays a scripted story scene. Show takes a JSON node whose "messages" array drives a coroutine.
 * For each entry it changes background and music, shows the speaker's name and text, plays voice
 * and moves character actors into a left, middle or right slot on the stage. Each entry then waits
 * for a tap through StoryNext, which sets a shared stepNext flag that also makes animations finish
 * at once. The three slot fields and an id-keyed actor cache carry state between entries. StoryEnd
 * runs the completion callback once, lifts the back-button block and deactivates the player;
 * StoryStage supplies slot transforms and rails.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoryPlayer : MonoBehaviour
{
    public enum Stand
    {
        LEFT, MIDDLE, RIGHT
    }

    /// <summary>
    /// Message entries for the current story; replaced on every Show call.
    /// </summary>
    SimpleJSON.JSONArray json;
    /// <summary>
    /// Completion callback, invoked once by StoryEnd and then cleared.
    /// </summary>
    System.Action after;
    /// <summary>
    /// Handle of the running Play or Recycle coroutine, so a new Show or StoryEnd can stop it
    /// first.
    /// </summary>
    Coroutine co;
    /// <summary>
    /// Set by StoryNext on a tap. Play polls it to advance, and while it is true actor and rail
    /// animations are told to finish at once.
    /// </summary>
    bool stepNext;

    public UIPanel panel;
    /// <summary>
    /// Static, so other code can check whether any story is showing; true from a successful Show
    /// until StoryEnd.
    /// </summary>
    public static bool isShow;
    public bool hasStory;
    bool inBattle;
    bool storyEnd;
    bool hasChangeMusic;
    public GameObject goMask;
    public GameObject goUI;
    public GameObject goStage;
    public GameObject goCurtain;
    public UIWidget black;

    [Header("- 舞台 -")]
    public StoryStage stage;
    public Camera camPlayer;
    public Camera camStage;
    public Camera camCurtain;
    /// <summary>
    /// Actor currently occupying each slot, or null; read and written through GetActorOnStage and
    /// SetActorOnStage.
    /// </summary>
    protected StoryActor left, middle, right;

    [Header("- UI -")]
    public StoryBackground storyBG;
    public StoryMsgBox msgBox;
    public StoryMessage message;
    public UIButton BtnAuto;
    public UIButton BtnLog;
    public UIButton BtnSkip;
    public UIWidget cover;
    public UISprite white;

    [Header("- Prefabs -")]
    public GameObject prefabActor;
    public List<GameObject> prefabInEffects;
    public List<GameObject> prefabOutEffects;
    public List<GameObject> prefabEffects;

    /// <summary>
    /// Fixed iteration order for passes that visit every slot.
    /// </summary>
    private readonly Stand[] allStand = { Stand.LEFT, Stand.MIDDLE, Stand.RIGHT };

    static System.Type standType = typeof(Stand);

    public List<GameObject> disableList = new List<GameObject>();
    /// <summary>
    /// Actors reused across entries, keyed by the character's frontend_name.
    /// </summary>
    public Dictionary<string, StoryActor> actors = new Dictionary<string, StoryActor>();

    /// <summary>
    /// Case-insensitive: "right" gives RIGHT and "Center" gives MIDDLE. Any unrecognised text, such
    /// as "top", falls back to LEFT.
    /// </summary>
    public static Stand NameToStand(string stand)
    {
        stand = stand.ToUpper();

        if (System.Enum.IsDefined(standType, stand))
        {
            return (Stand)System.Enum.Parse(standType, stand);
        }
        if (stand.Equals("CENTER"))
        {
            return Stand.MIDDLE;
        }
        return Stand.LEFT;
    }

    /// <summary>
    /// onFloor picks the floor anchor for the slot, otherwise its ceiling anchor.
    /// </summary>
    public Transform GetStand(Stand stand, bool onFloor = true)
    {
        switch (stand)
        {
            case Stand.LEFT: return onFloor ? stage.floorLeft : stage.ceilingLeft;
            case Stand.MIDDLE: return onFloor ? stage.floorMiddle : stage.ceilingMiddle;
            case Stand.RIGHT: return onFloor ? stage.floorRight : stage.ceilingRight;
        }
        return null;
    }

    public StoryActor GetActorOnStage(Stand stand)
    {
        switch (stand)
        {
            case Stand.LEFT:
                return left;
            case Stand.MIDDLE:
                return middle;
            case Stand.RIGHT:
                return right;
        }
        return null;
    }

    public void SetActorOnStage(Stand stand, StoryActor actor)
    {
        switch (stand)
        {
            case Stand.LEFT:
                left = actor;
                break;
            case Stand.MIDDLE:
                middle = actor;
                break;
            case Stand.RIGHT:
                right = actor;
                break;
        }
    }

    public GameObject GetEffect(int id)
    {
        // Ids at or past the end of prefabEffects give null.
        if (id < prefabEffects.Count) return prefabEffects[id];

        return null;
    }

    /// <summary>
    /// The setter applies value to the panel and lowers each child UITexture to at most value
    /// without raising any. Outside battle it also dims the nav bar mask to 65% of value, e.g. 0.5
    /// gives 0.325.
    /// </summary>
    private float Alpha
    {
        get { return panel.alpha; }
        set
        {
            panel.alpha = value;

            foreach (var texture in panel.GetComponentsInChildren<UITexture>())
            {
                texture.alpha = Mathf.Min(texture.alpha, value);
            }

            if (!inBattle && NavBar.Instance != null)
            {
                NavBar.Instance.blackMask.alpha = value * 0.65f;
            }
        }
    }

    /// <summary>
    /// Sets the callback StoryEnd will run; Show keeps it unless passed a non-null fn.
    /// </summary>
    public void SetAfter(System.Action fn)
    {
        after = fn;
    }

    /// <summary>
    /// "messages" may be a JSON array or a string holding one, so the string form is parsed as a
    /// fallback. With no messages the object is hidden and StoryEnd runs the callback right away.
    /// </summary>
    public void Show(SimpleJSON.JSONNode story, bool inBattle, System.Action fn = null)
    {
        json = null;
        if (!(fn == null))
        {
            after = fn;
        }
        if (story["messages"] != null)
        {
            json = story["messages"].AsArray ?? SimpleJSON.JSON.Parse(story["messages"].Value).AsArray;
        }
        hasStory = !(json == null) && json.Count > 0;
        base.gameObject.SetActive(hasStory);
        this.inBattle = inBattle;
        // Cleared before the hasStory branch so StoryEnd's once-only guard is re-armed for this
        // story.
        storyEnd = false;
        hasChangeMusic = false;
        white.alpha = 0f;
        if (hasStory)
        {
            ConfigForBattle();
            if (black != null)
            {
                black.gameObject.SetActive(!inBattle);
            }
            // Stop any earlier sequence so two Play coroutines never share stepNext and the slots.
            if (co != null)
            {
                StopCoroutine(co);
            }
            isShow = true;
            if (MainSceneController.Instance != null)
            {
                MainSceneController.Instance.blockBackButton = true;
            }
            co = StartCoroutine(Play(json));
        }
        else
        {
            StoryEnd();
        }
    }

    /// <summary>
    /// Fits the stage and curtain cameras to the top part of the screen. A width/height ratio above
    /// the threshold, e.g. 768x1024 = 0.75, takes the fixed rect. Taller screens take the else
    /// branch.
    /// </summary>
    public void ConfigForBattle()
    {
        float num = (float)Screen.width / (float)Screen.height;
        if (num.CompareTo(0.563380301f) > 0)
        {
            camStage.orthographicSize = 0.471831024f;
            camStage.rect = new Rect(0f, 0.528169f, 1f, 1f);
            camStage.transform.localPosition = new Vector3(0f, 300f, 0f);
        }
        else
        {
            // Lowers the viewport by an offset that grows with screen height. For 1125x2436:
            // (640/1125*2436 - 1136)/2436*0.5 ≈ 0.0513, so the rect starts at about 0.4769. For
            // 720x1280 it is only about 0.0007.
            float num2 = (640f / (float)Screen.width * (float)Screen.height - 1136f) / (float)Screen.height * 0.5f;
            camStage.orthographicSize = 0.471831f;
            camStage.rect = new Rect(0f, 0.528169f - num2, 1f, 0.471831f);
            camStage.transform.localPosition = new Vector3(0f, 300f, 0f);
        }
        // The curtain camera copies the stage camera so both cover the same area.
        camCurtain.orthographicSize = camStage.orthographicSize;
        camCurtain.rect = camStage.rect;
        camCurtain.transform.localPosition = camStage.transform.localPosition;
        stage.panel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
        stage.panel.clipOffset = new Vector2(0f, -300f);
        stage.panel.baseClipRegion = new Vector4(0f, 600f, 640f, 536f);
        stage.bg.transform.localPosition = new Vector3(0f, -70f, 0f);
        msgBox.dialog.bottomAnchor.Set(0.5f, 436f);
        msgBox.dialog.topAnchor.Set(0.5f, 438f);
        msgBox.dialog.UpdateAnchors();
        cover.gameObject.SetActive(false);
    }

    /// <summary>
    /// Alternative fixed layout with a larger stage area and the cover shown. Show always applies
    /// the battle layout, so this must be called afterwards to take effect.
    /// </summary>
    public void ConfigForMenu()
    {
        camStage.orthographicSize = 0.5528169f;
        camStage.rect = new Rect(0f, 0.4471831f, 1f, 0.5528169f);
        camStage.transform.localPosition = new Vector3(0f, 254f, 0f);
        camCurtain.orthographicSize = camStage.orthographicSize;
        camCurtain.rect = camStage.rect;
        camCurtain.transform.localPosition = camStage.transform.localPosition;
        stage.panel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
        stage.panel.clipOffset = new Vector2(0f, -254f);
        stage.panel.baseClipRegion = new Vector4(0f, 508f, 640f, 628f);
        stage.bg.transform.localPosition = new Vector3(0f, -70f, 0f);
        msgBox.dialog.bottomAnchor.Set(0.5f, 326f);
        msgBox.dialog.topAnchor.Set(0.5f, 328f);
        msgBox.dialog.UpdateAnchors();
        cover.gameObject.SetActive(true);
    }

    /// <summary>
    /// Waits one frame, then runs every entry in order as a nested coroutine; StoryEnd runs only
    /// after the last entry's tap.
    /// </summary>
    private System.Collections.IEnumerator Play(SimpleJSON.JSONArray story)
    {
        yield return new WaitForEndOfFrame();
        foreach (SimpleJSON.JSONNode item in story)
        {
            yield return Play(item);
        }
        StoryEnd();
    }

    /// <summary>
    /// Runs one story entry: background and music, message and voice, then actor placement, then
    /// waits for a tap.
    /// </summary>
    IEnumerator Play(SimpleJSON.JSONNode story)
    {
        Stand stand = StoryPlayer.NameToStand((string)story["story_character_position"]);
        SimpleJSON.JSONNode character = story["character"];
        bool showActor = character != null && character.Count > 0;
        string name = string.Empty;
        string id = string.Empty;
        StoryActor target = null;
        StoryActor standActor = null;
        bool hasMovieBG = false;
        // Discards any tap left over from the previous entry.
        stepNext = false;
        List<int> inEffect = new List<int>();
        List<int> outEffect = new List<int>();
        List<int> effect = new List<int>();
        if (story["in"] != null && story["in"].Count > 0)
        {
            inEffect.AddRange(story["in"].AsArray.AsInt());
        }
        if (story["out"] != null && story["out"].Count > 0)
        {
            outEffect.AddRange(story["out"].AsArray.AsInt());
        }
        if (story["effect"] != null && story["effect"].Count > 0)
        {
            effect.AddUnqiue(story["effect"].AsArray.AsInt());
        }
        if (story["bg_music"] != null)
        {
            string bg = story["bg_music"].Value;
            if (!string.IsNullOrEmpty(bg))
            {
                SoundManger.PlayBackgroundMusic(bg);
                hasChangeMusic = true;
            }
        }
        // A movie background clears the message, sends every slotted actor off and hides Skip. It
        // then waits 0.7 s for their leave animations before emptying the slots.
        if (story["bg_img"] != null)
        {
            string next_bg = story["bg_img"].Value;
            if (!string.IsNullOrEmpty(next_bg))
            {
                hasMovieBG = storyBG.hasMovieBG(next_bg);
                storyBG.StartCoroutine(storyBG.ChangeBG(next_bg, effect));
                if (hasMovieBG)
                {
                    message.LeaveEffect();
                    message.Show(string.Empty, string.Empty);
                    Stand[] array = allStand;
                    for (int i = 0; i < array.Length; i++)
                    {
                        Stand _stand = array[i];
                        standActor = GetActorOnStage(_stand);
                        if (standActor != null)
                        {
                            standActor.StartCoroutine(standActor.Leave());
                        }
                    }
                    BtnSkip.gameObject.SetActive(false);
                    yield return new WaitForSeconds(0.7f);
                    stepNext = false;
                    left = null;
                    right = null;
                    middle = null;
                }
            }
        }
        // Blocks until the movie finishes; StoryNext ignores taps during this time.
        if (hasMovieBG && storyBG.movie != null)
        {
            while (storyBG.movie != null && !storyBG.movie.isEnd)
            {
                yield return null;
            }
        }
        BtnSkip.gameObject.SetActive(storyBG.movie == null || storyBG.movie.isEnd);
        if (storyBG != null && storyBG.gameObject.activeInHierarchy)
        {
            StartCoroutine(storyBG.Ride(prefabEffects, effect));
        }
        string msg = MessageReplace(story["message"].Value);
        message.LeaveEffect();
        name = ((!(character["name"] != null)) ? string.Empty : MessageReplace(character["name"].Value));
        message.Show(name, msg);
        if (msgBox != null && msgBox.gameObject.activeInHierarchy)
        {
            StartCoroutine(msgBox.Ride(prefabEffects, effect));
        }
        if (message != null && message.gameObject.activeInHierarchy)
        {
            StartCoroutine(message.Ride(prefabEffects, effect));
        }
        // Without an effect carrying the message, effect tween 36 is played on it directly.
        if (message.carrier == null)
        {
            StoryTween story2 = message.RideEffect(36);
            story2.SetMessage(message);
            story2.PlayForward();
        }
        if (SoundManger.Instance.voiceSource != null)
        {
            // The previous line's voice always stops. The new clip plays only when "message_audio"
            // is present and not the literal text "null".
            SoundManger.Instance.StopVoice();
            if (story["message_audio"] != null)
            {
                string voice_clip = story["message_audio"].Value;
                if (voice_clip != "null")
                {
                    SoundManger.Instance.PlayVoice(voice_clip, false);
                }
            }
        }
        // An actor appears only if the character node has entries and a non-empty frontend_name.
        if (showActor)
        {
            id = character["frontend_name"].Value;
            showActor &= !string.IsNullOrEmpty(id);
        }
        if (showActor)
        {
            standActor = GetActorOnStage(stand);
            // A different actor in the target slot is removed. If the player already tapped it is
            // hidden instantly, so the activeInHierarchy check then skips its leave animation.
            if (standActor != null && !standActor.id.Equals(id))
            {
                if (stepNext)
                {
                    standActor.gameObject.SetActive(false);
                }
                if (standActor.gameObject.activeInHierarchy)
                {
                    standActor.StartCoroutine(standActor.Leave());
                }
                SetActorOnStage(stand, null);
            }
            // A speaker entering the middle overrides the side actors' exit effects with ids 1 and
            // 6.
            if (stand == Stand.MIDDLE)
            {
                if (left != null)
                {
                    left.outEffect.Clear();
                    left.outEffect.Add(1);
                }
                if (right != null)
                {
                    right.outEffect.Clear();
                    right.outEffect.Add(6);
                }
            }
            if (actors.ContainsKey(id))
            {
                target = actors[id];
            }
            bool isNew = false;
            if (target == null)
            {
                GameObject fab = null;
                fab = UnityEngine.Object.Instantiate(prefabActor);
                // New actors spawn far off-screen until they are parented to a slot below.
                fab.transform.localPosition = new Vector3(0f, 50000f, 0f);
                target = fab.GetComponent<StoryActor>();
                target.id = id;
                // The fresh instance is cached only when its prefab stand value isn't MIDDLE.
                // Otherwise the next entry with this id instantiates another one.
                if (target.stand != Stand.MIDDLE)
                {
                    actors[id] = target;
                }
                isNew = true;
            }
            target.gameObject.SetActive(true);
            target.name = MessageReplace(character["name"].Value);
            target.stand = stand;
            // A middle entry using in-effect 14 starts with a transparent body.
            if (target.stand == Stand.MIDDLE && inEffect.Contains(14))
            {
                target.body.alpha = 0f;
            }
            else
            {
                target.body.alpha = 1f;
            }
            target.Makeup(character["frontend_name"].Value);
            target.body.depth = 3;
            target.white.depth = 4;
            // True when the same actor already holds this slot, so its entry animation is not
            // replayed.
            bool hasPrevebt = standActor != null && target != null && standActor.id == target.id;
            Stand[] array2 = allStand;
            // Every slotted actor gets NextStep. The first flag marks the speaker's slot, and the
            // second is true when the speaker is in the middle, except for a middle actor who
            // stays. The delay is 0 once the player has tapped, else 0.2 s.
            foreach (Stand _stand2 in array2)
            {
                StoryActor actor = GetActorOnStage(_stand2);
                if (actor != null)
                {
                    if (actor.gameObject.activeInHierarchy)
                    {
                        actor.StartCoroutine(actor.NextStep(_stand2 == stand, (!hasPrevebt || _stand2 != Stand.MIDDLE) && stand == Stand.MIDDLE, stepNext ? 0f : 0.2f));
                    }
                    actor.body.depth = 1;
                    actor.white.depth = 2;
                }
            }
            // A cached actor returning to the stage drops its old effects and state before new
            // ones are assigned.
            if (!hasPrevebt && !isNew)
            {
                target.LeaveEffect();
                if (target.gameObject.activeInHierarchy)
                {
                    target.StartCoroutine(target.NextStep(true, false));
                }
                target.inEffect.Clear();
                target.outEffect.Clear();
            }
            target.transform.SetParent(GetStand(stand));
            target.transform.Reset();
            target.carrier = null;
            // Effects listed in the entry replace the actor's own; empty lists keep whatever the
            // actor already has.
            if (inEffect.Count > 0)
            {
                target.inEffect.Clear();
                target.inEffect.AddRange(inEffect);
            }
            if (outEffect.Count > 0)
            {
                target.outEffect.Clear();
                target.outEffect.AddRange(outEffect);
            }
            // Default effects per slot when none are set: LEFT uses 1, MIDDLE 14 and RIGHT 6, for
            // both entry and exit.
            if (target.inEffect.Count <= 0)
            {
                switch (stand)
                {
                    case Stand.LEFT:
                        target.inEffect.Add(1);
                        break;
                    case Stand.MIDDLE:
                        target.inEffect.Add(14);
                        break;
                    case Stand.RIGHT:
                        target.inEffect.Add(6);
                        break;
                }
            }
            if (target.outEffect.Count <= 0)
            {
                switch (stand)
                {
                    case Stand.LEFT:
                        target.outEffect.Add(1);
                        break;
                    case Stand.MIDDLE:
                        target.outEffect.Add(14);
                        break;
                    case Stand.RIGHT:
                        target.outEffect.Add(6);
                        break;
                }
            }
            // Rails of the other two slots drive; a tap makes all three jump to their end state.
            stage.railcarL.Drive(stand != Stand.LEFT);
            stage.railcarM.Drive(stand != Stand.MIDDLE);
            stage.railcarR.Drive(stand != Stand.RIGHT);
            if (stepNext)
            {
                stage.railcarL.Finish();
                stage.railcarM.Finish();
                stage.railcarR.Finish();
            }
            // A middle speaker takes the whole stage, so the side slots are emptied; their actors
            // were already sent NextStep above.
            if (stand == Stand.MIDDLE)
            {
                left = null;
                right = null;
            }
            if (!hasPrevebt)
            {
                // After sorting, the smallest in-effect id decides the entry side. Ids 1 to 3
                // enter from LEFT; any other id uses the actor's own slot.
                target.inEffect.Sort();
                int enter = target.inEffect.First();
                if (enter == 1 || enter == 2 || enter == 3)
                {
                    target.entrySide = Stand.LEFT;
                }
                else if (enter == 4 || enter == 5 || enter == 6)
                {
                    target.entrySide = stand;
                }
                else
                {
                    target.entrySide = target.stand;
                }
                // Actors in the right slot are mirrored horizontally.
                if (target.stand == Stand.RIGHT)
                {
                    target.body.flip = UIBasicSprite.Flip.Horizontally;
                }
                else
                {
                    target.body.flip = UIBasicSprite.Flip.Nothing;
                }
                target.widget.alpha -= 0.001f;
                target.StartCoroutine(target.Entry(stepNext));
            }
            if (target != null && target.gameObject.activeInHierarchy)
            {
                target.StartCoroutine(target.Ride(prefabEffects, effect));
            }
            SetActorOnStage(stand, target);
        }
        // The next tap is accepted only after at least 0.3 s (sooner if tapped) plus 0.15 s.
        // stepNext is reset after each pause, so only a tap during the final loop advances.
        float startTime = Time.time;
        while (!stepNext && (Time.time - startTime).CompareTo(0.3f) < 0)
        {
            yield return null;
        }
        stepNext = false;
        yield return new WaitForSeconds(0.15f);
        stepNext = false;
        while (!stepNext)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Tap handler; taps are ignored while a background movie is still playing.
    /// </summary>
    public void StoryNext()
    {
        if (storyBG.movie != null && !storyBG.movie.isEnd)
        {
            return;
        }
        stepNext = true;
    }

    private void StoryEnd()
    {
        // Guard so the callback and cleanup run once per story even if Skip and the natural end
        // both call this.
        if (!storyEnd)
        {
            storyEnd = true;
            isShow = false;
            if (MainSceneController.Instance != null)
            {
                MainSceneController.Instance.blockBackButton = false;
            }
            if (after != null)
            {
                after();
            }
            after = null;
            SoundManger.Instance.StopSource();
            // Stops the playing sequence so no more entries run, e.g. on a mid-story Skip. The
            // first step of Recycle runs at once and deactivates the object.
            if (base.gameObject.activeInHierarchy)
            {
                if (co != null)
                {
                    StopCoroutine(co);
                }
                co = StartCoroutine(Recycle());
            }
        }
    }

    public void OnClick_Auto()
    {
    }

    public void OnClick_Log()
    {
    }

    /// <summary>
    /// Ends the story at once, running the completion callback.
    /// </summary>
    public void OnClick_Skip()
    {
        StoryEnd();
    }

    /// <summary>
    /// Null or empty gives an empty string. Otherwise every "$name" becomes the player's name, e.g.
    /// "Hi $name" with name P1 gives "Hi P1".
    /// </summary>
    public static string MessageReplace(string msg)
    {
        if (string.IsNullOrEmpty(msg))
        {
            return string.Empty;
        }
        msg = msg.Replace("$name", MainGameController.RunningGame.playerInfo.PlayerName);
        return msg;
    }

    IEnumerator Recycle()
    {
        base.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
    }

    [Beebyte.Obfuscator.SkipRename]
    private void InActive()
    {
        // Deactivates the player straight away, without the frame wait Recycle adds.
        base.gameObject.SetActive(false);
    }
}
/// <summary>
/// Holds the stage anchors, rails, background and clip panel that StoryPlayer positions actors and
/// cameras with.
/// </summary>
public class StoryStage : MonoBehaviour
{
    [Header("- 舞台位置 -")]
    public Transform floor;

    /// <summary>
    /// Per-slot floor anchors returned by GetStand when onFloor is true; the ceiling ones below
    /// serve the false case.
    /// </summary>
    public Transform floorLeft;

    public Transform floorMiddle;

    public Transform floorRight;

    public Transform ceiling;

    public Transform ceilingLeft;

    public Transform ceilingMiddle;

    public Transform ceilingRight;

    /// <summary>
    /// Rails driven by StoryPlayer for each slot: the two not being spoken from drive, and all
    /// finish instantly on a tap.
    /// </summary>
    public StageRail railcarL;

    public StageRail railcarM;

    public StageRail railcarR;

    public UIWidget bg;

    public UIPanel panel;

    public float Width
    {
        get
        {
            // Width of the floor's UIWidget; throws if floor has none.
            return floor.GetComponent<UIWidget>().width;
        }
    }

    public float Height
    {
        get
        {
            // Vertical distance between ceiling and floor, absolute so their order doesn't matter:
            // ceiling y 400 and floor y -100 give 500.
            return Mathf.Abs(ceiling.localPosition.y - floor.localPosition.y);
        }
    }
}
