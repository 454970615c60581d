/*
 * Lazily created shared holder for a count of finished battles; the first read of
 * CurrentGuideManager creates it, and later reads return the same object.
 */
using UnityEngine;

public class UserGuideManager {
	
	private static UserGuideManager _currentGuideManager;

	public int FinishedBattleCount;

	public static UserGuideManager CurrentGuideManager{
		get{
			if(_currentGuideManager == null)
			{
				_currentGuideManager = new UserGuideManager();
			}
			return _currentGuideManager;
		}
	}
}
