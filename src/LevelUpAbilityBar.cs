/*
 * Shows a stat on a level-up screen as two fill sprites and two labels: the committed value and a
 * previewed new value, each drawn as a fraction of a limit. Every property setter stores its value
 * and redraws at once through updateAbilityBar. Setting CurrentAbility also resets the preview, so
 * NewAbility must be set after it.
 */
using UnityEngine;

public class LevelUpAbilityBar : MonoBehaviour
{
    [SerializeField]
    private UISprite currentAbilitySprite;

    [SerializeField]
    private UISprite newAbilitySprite;

    [SerializeField]
    private UILabel lb_current_ability;

    [SerializeField]
    private UILabel lb_addition_ability;

    protected int currentAbility;
    protected int newAbility;
    protected int abilityLimit = 1;

    public int AbilityLimit
    {
        set
        {
            abilityLimit = value;
            updateAbilityBar();
        }
    }
    public int CurrentAbility
    {
        set
        {
            currentAbility = value;
            // Setting the current value clears any pending preview by matching it, which is why
            // callers set NewAbility afterwards.
            newAbility = value;
            updateAbilityBar();
        }
    }

    public int NewAbility
    {
        get { return newAbility; }
        set
        {
            newAbility = value;
            updateAbilityBar();
        }
    }

    #region UI life circle

    void Start()
    {
    }


    void Update()
    {

    }

    #endregion

    #region UI Setup Utility

    protected void updateAbilityBar()
    {
        lb_current_ability.text = currentAbility.ToString();
        // Example: current 5 and new 8 show "8" and "+3"; a new value at or below current shows
        // the current value and "+0".
        if (newAbility > currentAbility)
        {
            lb_addition_ability.text = "+" + (newAbility - currentAbility);
            lb_current_ability.text = newAbility.ToString();
        }
        else
        {
            lb_addition_ability.text = "+0";
        }

        // Current
        float fillAmount = 1f * currentAbility / abilityLimit;
        // Fill is value over limit, so 5 with limit 10 gives 0.5; nothing here clamps the ratio to
        // 0..1.
        this.currentAbilitySprite.fillAmount = fillAmount;

        // New
        fillAmount = 1f * newAbility / abilityLimit;
        this.newAbilitySprite.fillAmount = fillAmount;
    }

    public void resetAbilityBar()
    {
        CurrentAbility = 0;
        NewAbility = 0;
        // Each assignment redraws the bar, and the limit goes back to 1, the field's starting
        // value.
        AbilityLimit = 1;
    }

    #endregion
}
