/*
 * Draws one pagination dot; BtnState toggles the lit overlay and the button's normal sprite, and a
 * click only logs the dot's index.
 */
using UnityEngine;

public class MenuDot : MonoBehaviour
{
    //const
    private const string DOT_OFF = "Dot_Off";
    private const string DOT_ON = "Dot_On";

    [SerializeField]
    protected UISprite m_BtnOn;

    private int m_Index;
    private bool m_State;

    public int DotIndex
    {
        set { this.m_Index = value; }
        get { return m_Index; }
    }

    public bool BtnState
    {
        set
        {
            m_State = value;
            m_BtnOn.gameObject.SetActive(m_State);
            // Needs a UIButton on the same object; false selects the off sprite and true the on
            // sprite.
            GetComponent<UIButton>().normalSprite = !m_State ? DOT_OFF : DOT_ON;
        }
        get
        {
            return m_State;
        }
    }

    public void OnMenuDotClicked()
    {
        Debug.Log(m_Index);
    }
}
