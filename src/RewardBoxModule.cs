/*
 * A reward box button with three states. Setting BoxState swaps the button sprite and toggles a
 * bobbing tween, a particle effect and a prompt icon, which are active only while the state is
 * Reached. A click plays a sound and reports the box's ID through onRewardBoxDelegateClicked.
 * Destroying the box also destroys its label object.
 */
using UnityEngine;

public class RewardBoxModule : UIButtonModule
{
    public enum RewardBoxState
    {
        Closed,
        Reached,
        Opened
    }

    public delegate void RewardBoxClickedDelegate(int rewardID);
    public RewardBoxClickedDelegate onRewardBoxDelegateClicked;

    private const string BOX_CLOSED = "battle_treasure_box_1";
    private const string BOX_REACHED = "battle_treasure_box_2";
    private const string BOX_OPENED = "battle_treasure_box_1_Open";

    [SerializeField]
    protected UISprite m_LightBG = null;
    public GameObject m_Particle;
    public GameObject promptIcon;
    public TweenPosition tweenPosition;

    private RewardBoxState m_State = RewardBoxState.Closed;
    private int m_id;

    public bool isLast;

    private void OnDestroy()
    {
        if (m_UILabel != null)
        {
            Destroy(m_UILabel.gameObject);
        }
    }

    void UpdateBoxState()
    {
        switch (m_State)
        {
            case RewardBoxState.Opened:
                {
                    Btn.normalSprite = BOX_OPENED;
                    break;
                }
            case RewardBoxState.Reached:
            case RewardBoxState.Closed:
                {
                    // Reached and Closed share one sprite rule: the last box shows BOX_REACHED and
                    // the others BOX_CLOSED. A reached box that is not the last looks different
                    // only through the tween, particles and prompt.
                    Btn.normalSprite = isLast ? BOX_REACHED : BOX_CLOSED;
                    break;
                }
        }

        if (tweenPosition != null)
        {
            // The tween range is taken from the current position on every state change, so the box
            // bobs 3 units up from wherever it sits at that moment.
            tweenPosition.from = transform.localPosition;
            tweenPosition.to = transform.localPosition + new Vector3(0, 3, 0);
            tweenPosition.enabled = (m_State == RewardBoxState.Reached);
        }

        m_Particle.SetActive(m_State == RewardBoxState.Reached);

        if(promptIcon != null)
        {
            promptIcon.SetActive(m_State == RewardBoxState.Reached);
        }
    }

    void Awake()
    {

    }

    void Start()
    {

    }

    public RewardBoxState BoxState
    {
        get
        {
            return m_State;
        }
        set
        {
            m_State = value;
            UpdateBoxState();
        }
    }

    public void OnBoxClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // With no subscriber, a click only plays the sound.
        if (onRewardBoxDelegateClicked != null)
        {
            onRewardBoxDelegateClicked(ID);
        }
    }

    public int ID
    {
        get { return m_id; }
        set { m_id = value; }
    }
}
