/*
 * Holds references to a title label and a back button, with no behavior of its own.
 */
using UnityEngine;
using UnityEngine.Events;

public class NavTitleBackButton : MonoBehaviour
{
    public UILabel TitleLabel;
    public UIButton BackButton;
}
