/*
 * Highlights the dots of a chained block group and spawns pooled flying dots whose number and pace
 * grow with the chain's length. Show lights one dot per block and picks a fly color from the first
 * block's type. Update spawns one fly per period until HowManyFly is reached, and PoolFly hides a
 * fly, returns it to the pool and lowers the count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GroupDots : MonoBehaviour
{
    public TweenAlpha tween;
    [Header("- 烏蠅 -")]
    public GameObject flyPrefab;
	public int flyCount;
	public float flyTime;
    [Header("Component")]
    public GameObject[,] map = new GameObject[7, 5];
    public List<GameObject> listOn = new List<GameObject>();
    public Stack<GameObject> flyPool = new Stack<GameObject>();
    public float flySpeedBase = 1f;
    public float flySpeed = 1f;
    public float flyPeriod = 0.1f;
    public Color flyColor = Color.white;

	public void Reset()
	{
		GameObject[,] cells = map;
		int sizeX = cells.GetLength(0);
		int sizeY = cells.GetLength(1);
		for (int i = 0; i < sizeX; i++)
		{
			for (int j = 0; j < sizeY; j++)
			{
				GameObject cell = cells[i, j];
				if (cell != null)
				{
					cell.SetActive(false);
				}
			}
		}
		listOn.Clear();
		// Adds the TweenAlpha only if it is missing and leaves it disabled; once enabled, it
		// pulses alpha between 0.7 and 1 every 0.5 s.
		tween = NGUITools.AddMissingComponent<TweenAlpha>(base.gameObject);
		tween.from = 0.7f;
		tween.to = 1f;
		tween.style = UITweener.Style.PingPong;
		tween.duration = 0.5f;
		tween.enabled = false;
	}

	internal void Show(List<Block> list)
	{
		foreach (GameObject item in listOn)
		{
			item.SetActive(false);
		}
		listOn.Clear();
		// The component's enabled flag gates Update, so with fewer than two blocks no new flies
		// spawn.
		base.enabled = (list.Count >= 2);
		if (base.enabled)
		{
			foreach (Block block in list)
			{
				int x = (int)block._posInBoard.x;
				int y = (int)block._posInBoard.y;
				// Every listed block's position must be a filled cell inside the 7x5 map.
				map[x, y].SetActive(true);
				listOn.Add(map[x, y]);
			}
			switch ((BlockType)list[0]._type)
			{
			case BlockType.COLOR_RED:
				flyColor = new Color32(190, 35, 20, 255);
				break;
			case BlockType.COLOR_BLUE:
				flyColor = new Color32(25, 105, 195, 255);
				break;
			case BlockType.COLOR_GREEN:
				flyColor = new Color32(35, 195, 0, 255);
				break;
			case BlockType.COLOR_YELLOW:
				flyColor = new Color32(230, 190, 0, 255);
				break;
			default:
				flyColor = Color.white;
				break;
			}
		}
	}

    private void Update()
    {
        int flyLimit = HowManyFly();
        // Each allowed fly shortens the spawn period by 5% and raises fly speed by 5%; for
        // example, 4 flies give a period of 0.1 x 0.95^4 ≈ 0.081 s.
        float period = flyPeriod * Mathf.Pow(0.95f, flyLimit);
        flySpeed = flySpeedBase * Mathf.Pow(1.05f, flyLimit);
        if (flyCount < flyLimit && (Time.time - flyTime).CompareTo(period) >= 0)
        {
            PathFlyDot fly = GetFly();
            fly.group = this;
            fly.SetToBegin();
            fly.gameObject.SetActive(true);
            flyCount++;
            flyTime = Time.time;
        }
    }

    private int HowManyFly()
    {
        if (listOn.Count > 0)
        {
            int onCount = listOn.Count;
            // Allows one fly per lit dot plus one more for every two dots beyond the first: 1 dot
            // gives 1, 3 give 4 and 4 give 5.
            int extraFly = Mathf.FloorToInt((float)(onCount - 1) / 2f);
            return onCount + extraFly;
        }
        return 0;
    }

    private PathFlyDot GetFly()
    {
        GameObject flyObject = null;
        // Reuses a pooled fly when there is one; a new fly is parented here at unit scale.
        if (flyPool.Count > 0)
        {
            flyObject = flyPool.Pop();
        }
        if (flyObject == null)
        {
            flyObject = Object.Instantiate(flyPrefab);
            flyObject.transform.parent = base.transform;
            flyObject.transform.localScale = Vector3.one;
        }
        return flyObject.GetComponent<PathFlyDot>();
    }

    internal void PoolFly(PathFlyDot fly)
    {
        fly.gameObject.SetActive(false);
        flyPool.Push(fly.gameObject);
        // Lowering the count lets Update spawn a replacement once the next period has passed.
        flyCount--;
    }
}
