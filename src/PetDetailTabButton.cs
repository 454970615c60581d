/*
 * Tab button that passes its clicks to a single delegate and holds a selected flag and a content
 * page. IsSelected only stores the flag and does not change the image.
 */
using UnityEngine;

public class PetDetailTabButton : MonoBehaviour
{
    protected bool isSelected;
    public UISprite myImage;
    public string normalName;
    public string selectedlName;

    protected UIPanel contentPage;
    public UIButton Button;

    public delegate void ClickDelegate(PetDetailTabButton sender);
    public ClickDelegate btnClickedDelegate;

    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            isSelected = value;
        }
    }

    public UIPanel ContentPage
    {
        get { return contentPage; }
        set
        {
            // The page can be assigned once; once it is non-null, later assignments are ignored.
            if (contentPage == null)
            {
                contentPage = value;
            }
        }
    }

    void Start()
    {
    }

    void Update()
    {

    }

    // UIButton Event Function
    public void btn_ckicked(UISprite sender)
    {
        // With no delegate attached the click does nothing; the tab passes itself, not the sprite
        // argument.
        if (btnClickedDelegate != null)
        {
            btnClickedDelegate(this);
        }
    }
}
