/*
 * Flashes every block of one colour on a BlockSystem's board once per period, moving through red,
 * blue, green and yellow and then back to red while the cycle runs.
 */
using UnityEngine;

public class BlocksFlashing : MonoBehaviour {
	
	public BlockSystem sys;
	public bool isCycle = false;
	public float period = 5.0f;
	/// <summary>
	/// Time.time at which the next flash fires.
	/// </summary>
	public float next = 0;
	public BlockType color = BlockType.COLOR_RED;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		if (isCycle) {
			if (Time.time.CompareTo(next) >= 0) {

				/* reset timer */
				next = Time.time + period;

				/* flash color blocks */
				Flash(color);

				/* next */
				switch (color) {
				// Any colour outside the four-step cycle restarts it at red.
				case BlockType.COLOR_RED:
					color = BlockType.COLOR_BLUE;
					break;
				case BlockType.COLOR_BLUE:
					color = BlockType.COLOR_GREEN;
					break;
				case BlockType.COLOR_GREEN:
					color = BlockType.COLOR_YELLOW;
					break;
				case BlockType.COLOR_YELLOW:
					color = BlockType.COLOR_RED;
					break;
				default:
					color = BlockType.COLOR_RED;
					break;
				}
			}
		}

	}

	public void StartCycle ()
	{
		// Starting is refused without a board or while already running, so repeated calls never
		// push the timer back; the first flash waits one full period.
		if (!isCycle && sys != null) {
			isCycle = true;
			next = Time.time + period;
		}
	}

	public void StopCycle ()
	{
		isCycle = false;
	}

	public void Flash (BlockType block)
	{
		Block[,] source = sys.blocks;
		
		int row = source.GetLength (0);
		int col = source.GetLength (1);
		
		for (int i = 0; i < row; i++) {
			for (int j = 0; j < col; j++) {
				Block b = source [i, j];
				
				// Empty cells are skipped, and the enum is cast to int to match the block's stored
				// type.
				if (b != null && b._type == (int)block) {
					Flash(b);
				}
			}
		}
	}

	public void Flash (Block block)
	{
		block.Flash ();
	}
}
