/*
 * Holds references to a wave widget, its icon sprite and the wave label.
 */
using UnityEngine;

public class UiWave : MonoBehaviour
{
    public UIWidget ui;
    public UISprite icon;
    public UILabel wave;
}
