/*
 * Base class for raid icons with a countdown. Update calls Refresh at most once per second, and a
 * false result asks RaidUI to rebuild its buffs.
 */
using UnityEngine;

/// <summary>
/// 提供icon的倒數，時間到會刷新檔名排序
/// </summary>
public class RaidUIIcon : MonoBehaviour
{
	public RaidUI ui;

    public ImageFromFile tex;
    public UILabel timer;

    float last;

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        float now = Time.time;
        // Fires when at least one second has passed since the last refresh. Since last starts at
        // 0, the first refresh comes once game time reaches one second.
        if ((now - last).CompareTo(1f) >= 0)
        {
            last = now;
            if (!Refresh())
            {
                ui.RefreshBuffs(); 
            }
        }
    }

    public virtual bool Refresh()
    {
        return true;
    }
}
