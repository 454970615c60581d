/*
 * Holds an episode level id and an animation setting as assignable fields; Start does nothing.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;

public class CompanionEpisodeButton : MonoBehaviour
{
    enum buttonStatus
    {
        button_normal = 0,
        button_locked = 1
    };

    public int companionEpisodeLvId;

    public CompanionAnimationSetting episodeSetting;

    public void Start()
    {
    }
}
