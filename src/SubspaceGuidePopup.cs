/*
 * Pages through tutorial images stored under the persistent assets folder. Start counts the files
 * matching the page-name pattern, adds one dot per page and shows page 1. LoadContent lights the
 * current dot, loads that page's image and enables the arrows. Prev and Next wrap around at the
 * ends. With allowLoop off, the ends are reached only by disabled buttons.
 */
using UnityEngine;
using System;

public class SubspaceGuidePopup : PopupPageContainer {
    private int totalPage;
    private int currentPage = 1;
    public ImageFromFile contentLoader;
    public UIGrid dotsGrid;
    public GameObject dotPrefab;
    public UISprite[] dots;
    public UILabel labelPrev;
    public UIButton btnPrev;
    public UILabel labelNext;
    public UIButton btnNext;
    public bool allowLoop = false;

    protected override void Start() {
        base.Start();
        TitleLabel.text = Localization.Get("SubspaceInfoTitle");
        labelPrev.text = Localization.Get("battle_guide_prev");
        labelNext.text = Localization.Get("battle_guide_next");

        // If the folder is missing, totalPage stays 0 and nothing is shown.
        var dir = new System.IO.DirectoryInfo(Config.PersistentAssetsDirectory + "/subspace/Tutorial");
        if (dir.Exists) {
            totalPage = dir.GetFiles("subspace_tutor_p*.png").Length;

            for (var i = 0; i < totalPage; i++) {
                var dot = GameObject.Instantiate(dotPrefab);
                dot.name = "Dot" + (System.Char)(i + 1);
                dot.transform.parent = dotsGrid.transform;
                dot.transform.localScale = new Vector3(1, 1, 1);
                dot.SetActive(true);
            }
            dotsGrid.Reposition();
            // Replaces the dots array with the sprites found under the grid.
            dots = dotsGrid.GetComponentsInChildren<UISprite>();

            LoadContent();
        }
    }

    public void LoadContent() {
        // When no pages exist, currentPage 1 is greater than 0, so nothing loads.
        if (currentPage <= totalPage) {
            for (var i = 0; i < totalPage; i++)
                dots[i].spriteName = (i == currentPage - 1) ? "Dot_On" : "Dot_Off";

            contentLoader.LoadTex("/subspace/Tutorial/subspace_tutor_p" + currentPage + ".png");

            btnPrev.isEnabled = allowLoop || (currentPage > 1);
            btnNext.isEnabled = allowLoop || (currentPage < totalPage);
        }
    }

    public void OnClick_Prev() {
        if (currentPage > 1) {
            currentPage--;
        }
        else {
            // Wraps to the last page; for example, with 3 pages, Prev on page 1 shows page 3.
            currentPage = totalPage;
        }
        LoadContent();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }

    public void OnClick_Next() {
        if (currentPage < totalPage) {
            currentPage++;
        }
        else {
            // Wraps to the first page; for example, with 3 pages, Next on page 3 shows page 1.
            currentPage = 1;
        }
        LoadContent();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }
}
