/*
 * Shows a restriction's amount as colored text in one of two labels: the stat label for percentage
 * changes or the full label for cooldown changes. Each setter turns its own label on and the other
 * label off.
 */
using UnityEngine;

public class PetRestrictionLabel : MonoBehaviour {

    public UILabel textLabelWithDebuff;
    public UILabel fullTextLable;
    
    void Awake()
    {
    }

    void Start()
    {

    }

    /// <summary>
    /// A positive value is shown in red as a decrease, e.g. 20 becomes "-20%"; other values are
    /// shown in green with a plus prefix.
    /// </summary>
    public void setStatModify(int value)
    {
        this.textLabelWithDebuff.gameObject.SetActive(true);
        this.fullTextLable.gameObject.SetActive(false);
        if (value > 0)
        {
            this.textLabelWithDebuff.color = Color.red;            
            this.textLabelWithDebuff.text = string.Format("-{0}%", value);
        }
        else
        {
            this.textLabelWithDebuff.color = Color.green;
            this.textLabelWithDebuff.text = string.Format("+{0}%", value);
        }
    }

    /// <summary>
    /// A positive value is shown in red as a longer cooldown, e.g. 3 becomes "CD +3"; other values
    /// are shown in green, with 0 giving "CD -0".
    /// </summary>
    public void setCDModify(int value)
    {
        this.textLabelWithDebuff.gameObject.SetActive(false);
        this.fullTextLable.gameObject.SetActive(true);
        if (value > 0)
        {
            this.fullTextLable.color = Color.red;
            this.fullTextLable.text = string.Format("{0} +{1}", "CD", value);
        }
        else
        {
            this.fullTextLable.color = Color.green;
            this.fullTextLable.text = string.Format("{0} -{1}", "CD", value);
        }
    }
}
