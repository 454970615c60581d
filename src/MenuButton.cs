/*
 * Gives a menu button an enabled or disabled look by tinting its base sprite and label, and
 * switches a glow object on or off. The page prefab and page flag fields are stored for other code
 * to read.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour
{
    [SerializeField]
    protected UISprite buttonBase;
    private string textColor = "#FFFCDCFF";
    protected bool isEnable = true;
    public GameObject connectPagePrefab;
    public MenuPageEnum pageFlag;
    public UILabel lb_btnText;
    public GameObject glowEffect;

    public bool IsEnable
    {
        get { return isEnable; }
    }

    public void setEnable(bool isEnable)
    {
        this.isEnable = isEnable;
        if (isEnable)
        {
            if (buttonBase != null) { buttonBase.color = Color.white; }
            // Enabled text uses the color parsed from textColor; if parsing fails, btnColor keeps
            // its default value.
            if (lb_btnText != null)  
            {
                Color btnColor;
                ColorUtility.TryParseHtmlString(textColor, out btnColor);
                lb_btnText.color = btnColor; 
            } 
        }
        else
        {
            // The disabled state dims the sprite to mid grey and the label to light grey; each is
            // skipped when unassigned.
            if (buttonBase != null) { buttonBase.color = new Color(0.5f, 0.5f, 0.5f); }
            if (lb_btnText != null) { lb_btnText.color = new Color(0.8f, 0.8f, 0.8f); } 
        }
    }

    public void SetGlowEffect(bool isEnable)
    {
        // SetActive is called only when the state changes; glowEffect must be assigned, because it
        // is read without a null check.
        if (glowEffect.activeSelf != isEnable)
        {
            glowEffect.SetActive(isEnable);
        }
    }
}
