/*
 * Sets the frame rate at start: 60 when the stored FPS setting is 1, otherwise 30.
 */
using UnityEngine;

public class ScenController : MonoBehaviour {
    // Use this for initialization
    void Start()
    {
		//FPS Setting
		if( Config.CurrentSetting != null && Config.CurrentSetting[ ConfigKey.kLocalSettingFPS ].AsInt == 1 ) {
			Application.targetFrameRate = 60;
		} else {
			Application.targetFrameRate = 30;
		}
    }
}
