/*
 * Shows an integer percentage on a label, so 25 displays as "25%".
 */
using UnityEngine;

public class UIExtraEnemyAttack : MonoBehaviour
{
    public UIWidget widget;
    public UILabel label;

    public UIExtraEnemyAttack()
    {
    }

    public void SetPercent(int percent)
    {
        this.label.text = string.Format("{0}%", percent);
    }
}
