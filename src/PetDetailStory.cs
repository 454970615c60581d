/*
 * Reads a pet's grade and background text from PetConfigManager and shows them in a story panel
 * that slides vertically in and out. Load decides whether the story button appears.
 * OnClick_PetStory fills the panel and starts StoryIn, and OnClick_CloseStory starts StoryOut.
 * Both coroutines run on storyWidget and share storyTween, and any running slide is stopped before
 * a new one starts. StoryMove resumes from the widget's current height, so an interrupted slide
 * continues from where it stopped instead of jumping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mathf = UnityEngine.Mathf;
using Vector3 = UnityEngine.Vector3;
using Transform = UnityEngine.Transform;
using Coroutine = UnityEngine.Coroutine;
using WaitForEndOfFrame = UnityEngine.WaitForEndOfFrame;
using Time = UnityEngine.Time;
using PetConfigManager = GameEngine_Pet.PetConfigManager;

// 寵物故事
public class PetDetailStory : UnityEngine.MonoBehaviour
{
    public UISprite button;
    public UIPanel storyPanel;
    public UIWidget storyWidget;
    public UILabel storySerial;
    public UILabel storyText;
    public UIScrollView storyView;
    public UIScrollBar storyBar;
    
    public bool hasStory = false;
    public string storyFile = String.Empty;
    public string petSerial = String.Empty;
    public string petStory = String.Empty;
    
    public Coroutine storyTween = null;
    public bool isShow = false;


    // {0} : Lite | *
    // {1} : Pet ID
    // {2} : Pet story filename
    protected virtual string StoryPath => "{0}/Assets/pets/Pet{1}/{2}";
    
    // 開啟時需要讀取故事
    public virtual void Load(string petID)
    {
        PetConfigData data = PetConfigManager.instance.petConfigMap[petID];
        this.petSerial = data.grade;
        this.petStory = data.background;
        // The button appears only when the background is non-null; an empty string still counts as
        // a story.
        hasStory = this.petStory != null;
        button.gameObject.SetActive(hasStory);
    }

    // 點選寵物故事
    public void OnClick_PetStory()
    {
        if (this.storyTween != null)
        {
            // Stopping first keeps two slides from driving the widget in opposite directions.
            this.storyWidget.StopCoroutine(this.storyTween);
        }

        this.storyPanel.gameObject.SetActive(true);
        // The scroll view's panel sorts one above the story panel, so the scrolled text draws over
        // it.
        this.storyPanel.sortingOrder = 60 + 155;
        this.storyView.panel.sortingOrder = 60 + 156;
        this.storySerial.text = this.petSerial;
        this.storyText.text = this.petStory;
        // Scroll position and bar are reset on every opening rather than kept from the last view.
        this.storyView.ResetPosition();
        this.storyBar.value = 0;
        this.storyTween = this.storyWidget.StartCoroutine(this.StoryIn());
        return;
    }

    // 關閉寵物故事
    public void OnClick_CloseStory()
    {
        if (this.storyTween != null)
        {
            this.storyWidget.StopCoroutine(this.storyTween);
        }

        this.storyTween = this.storyWidget.StartCoroutine(this.StoryOut());
        return;
    }

    // 寵物故事動畫
    public IEnumerator StoryIn()
    {
        this.isShow = true;
        // Slides from -420 up to 0.
        yield return this.StoryMove(-420f, 0f);
        // A null storyTween tells the click handlers that no slide is running.
        this.storyTween = null;
    }

    // 寵物故事動畫
    public IEnumerator StoryOut()
    {
        yield return this.StoryMove(0f, -420f);
        // The panel is deactivated only after the slide ends, and isShow stays true until then.
        this.storyPanel.gameObject.SetActive(false);
        this.storyTween = null;
        this.isShow = false;
    }

    // 寵物故事動畫
    public IEnumerator StoryMove(float a, float b)
    {
        var waitFrame = new WaitForEndOfFrame();
        var trans = this.storyWidget.transform;
        var duration = 0.18f;
        // Backdates the start by progress already made: at -210 sliding from -420 to 0,
        // InverseLerp gives 0.5, so start is 0.09 s back and 0.09 s remain.
        var alpha = Mathf.InverseLerp(a, b, trans.localPosition.y) * duration;
        var start = Time.time - alpha;
        var end = start + duration;

        // Each frame places the widget by elapsed fraction; the last frame stops short, hence the
        // final snap to b.
        while (Time.time.CompareTo(end) < 0)
        {
            var step = Mathf.InverseLerp(start, end, Time.time);
            var height = Mathf.LerpUnclamped(a, b, step);
            trans.localPosition = new Vector3(0f, height, 0f);
            yield return waitFrame;
        }

        trans.localPosition = new Vector3(0f, b, 0f);
    }
}
