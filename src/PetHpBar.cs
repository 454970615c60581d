/*
 * Shows a pet's HP as a bar clamped to 0..1 and as a percent rounded up and capped at 100 (1 of 3
 * HP reads "34%"), along with the pet's element sprite.
 */
using UnityEngine;

public class PetHpBar : MonoBehaviour {
    public UISprite elementSprite;
    public UISprite hpBar;
    public UILabel hpLabel;

    public void Setup(Pet pet)
    {
        var hpPercent = Mathf.Clamp01((float)pet.PetData.CurrentHP / (float)pet.PetData.FullHP);
        hpBar.fillAmount = hpPercent;
        hpLabel.text = Mathf.Min(100, Mathf.CeilToInt(hpPercent * 100)) + "%";
        elementSprite.spriteName = Pet.GetPropertySpriteName(pet.displayRune);
    }
}
