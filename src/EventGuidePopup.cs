/*
 * Pages through an event's tutorial images stored on disk, with one dot per page and prev/next
 * buttons. Start counts the event_tutor_p*.png files in the event's Tutorial folder, builds the
 * dots and shows page 1. The click handlers change currentPage, wrapping at both ends, and
 * LoadContent then redraws the dots, the image and the button states.
 */
using UnityEngine;
using System.IO;

public class EventGuidePopup : PopupPageContainer
{
    public ImageFromFile contentLoader;
    public UIGrid dotsGrid;
    public GameObject dotPrefab;
    public UISprite[] dots;
    public UILabel labelPrev;
    public UIButton btnPrev;
    public UILabel labelNext;
    public UIButton btnNext;

    private int currentPage = 1;
    private int totalPage;

    public string eventId = string.Empty;

    public bool allowLoop;

    protected override void Start()
    {
        base.Start();

        TitleLabel.text = Localization.Get("EventDescriptionTitle");
        labelPrev.text = Localization.Get("battle_guide_prev");
        labelNext.text = Localization.Get("battle_guide_next");

        DirectoryInfo tutorDir = new DirectoryInfo(Config.PersistentAssetsDirectory + "/pet_event" + ("/Tutorial" + eventId));
        
        if (tutorDir.Exists)
        {
            // Pages are loaded by number from 1 to totalPage, so the files have to be numbered
            // contiguously from 1 to match this count. If the folder is missing, totalPage stays 0
            // and nothing loads.
            totalPage = tutorDir.GetFiles("event_tutor_p*.png").Length;
            
            // Create navigation dots
            for (int i = 0; i < totalPage; ++i)
            {
                GameObject dotNav = GameObject.Instantiate(dotPrefab) as GameObject;
                dotNav.name = "Dot" + (char)(i+1);
                dotNav.transform.parent = dotsGrid.transform;
                dotNav.transform.localScale = new Vector3(1f, 1f, 1f);
                dotNav.SetActive(true);
            }

            dotsGrid.Reposition();
            // LoadContent indexes this array by page, so it relies on each dot contributing
            // exactly one UISprite.
            dots = dotsGrid.GetComponentsInChildren<UISprite>();

            // Load First Page
            LoadContent();
        }
    }

    public void LoadContent()
    {
        if (currentPage <= totalPage)
        {
            for (int i = 0; i < totalPage; ++i)
            {
                dots[i].spriteName = i == (currentPage - 1) ? "Dot_On" : "Dot_Off";
            }

			contentLoader.LoadTex("/pet_event" + ("/Tutorial" + eventId) + "/event_tutor_p" + this.currentPage + ".png");
            // Without looping, for example with 3 pages, page 1 disables Prev and page 3 disables
            // Next; with allowLoop both buttons stay enabled.
            btnPrev.isEnabled = allowLoop ? true : currentPage > 1;
            btnNext.isEnabled = allowLoop ? true : currentPage < totalPage;
        }
    }

    /// <summary>
    /// Moving back from page 1 wraps to the last page.
    /// </summary>
    public void OnClick_Prev()
    {
        if (currentPage > 1)
            currentPage--;
        else
            currentPage = totalPage;

        LoadContent();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }

    /// <summary>
    /// Moving forward from the last page wraps to page 1; for example, page 3 of 3 goes to 1.
    /// </summary>
    public void OnClick_Next()
    {
        if (currentPage < totalPage)
            currentPage++;
        else
            currentPage = 1;

        LoadContent();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }
}
