/*
 * Opens the sort or filter popup from the menu button's linked page prefab and passes the new
 * popup container to openSortFilter. With no prefab set, it only plays a blocked-button sound.
 */
using UnityEngine;






public class SortFilterMenuButton : MenuButton {



    public delegate void OnClickDelegate(PopupPageContainer popup);



    public OnClickDelegate openSortFilter;



    public UIWidget widget;



    public UILabel lb_text;

    public UISprite icon;



    // Use this for initialization

    void Start()

    {

    }



    // Update is called once per frame

    void Update()

    {

    }



    public void clicked()

    {

        // The click sound plays only when a page will open.
        if (connectPagePrefab != null)

        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            
            GameObject page = CommonMethod.ShowPopUpPage(connectPagePrefab, false);



            if (page.GetComponent<PopupPageContainer>() != null)

            {

                PopupPageContainer popup = page.GetComponent<PopupPageContainer>();



                // The popup still opens when no callback is assigned; it is just not configured.
                if (openSortFilter != null)

                {

                    openSortFilter(popup);

                }

            }

        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
        }
    }
}
