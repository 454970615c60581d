/*
 * Holds the 7 by 5 board of blocks and answers questions about it: where each cell sits, which
 * blocks are basic or special, whether the board is full or has changed, and which touching
 * same-type blocks form groups. Start lays out a staggered hex grid and takes the shared random
 * table, so it must run before any random pick or shuffle. Grouping fills grouping, groupCnt and
 * groupMax for GetCount to read. AnyChange keeps colour bitmasks between calls.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class BlockSystem : MonoBehaviour
{
    public GameSystem_LinkMatch core;
	public Vector2[,] position;             // 7X,5Y (roll)
    public Block[,] blocks = new Block[7, 5];
	internal RandomTable rand;
    internal BlocksFlashing flashing;

    public BlockAppendage appendage;
    public Vector2 upOffset = new Vector2(0f, 96f);    //方塊掉落的起始位置偏移
	
	[HideInInspector]
    public int[,] grouping = new int[7,5]; // 連結分組(index)
	[HideInInspector]
    public int[,] groupCnt = new int[7,5]; // 連結分組數量
	[HideInInspector]
	public int groupMax;

    /// <summary>
    /// Red, blue, green and yellow cell bitmasks from the last AnyChange call, with bit y * 7 + x
    /// for each cell.
    /// </summary>
    public long codeR;
    public long codeB;
    public long codeG;
    public long codeY;

    public Block this[int x, int y]
    {
        get { return blocks[x, y]; }
        set { blocks[x, y] = value; }
    }

    void Start()
    {
		rand = core._arcR;
        appendage.core = this.core;

    	float[] px = {-253,-167,-82,3,88,173,258};
		float[] pyb = { -154.5f, -242.5f, -330.5f, -419f, -507f };
		float[] pyg = { -110, -198, -286.5f, -374.5f, -463f };
		position = new Vector2[7, 5];
		for (int y = 0; y < 5; y++ )
		{
			for (int x =0;x<7;x++)
			{
	            // Odd columns take pyg, which sits 44 to 44.5 units above pyb, about half the
	            // 88-unit row step, giving the staggered hex layout.
	            if ((x & 1) == 0)
	            {
					position[x,y] = new Vector2(px[x],pyb[y]);
	            }
	            else
	            {
					position[x,y] = new Vector2(px[x],pyg[y]);
	            }
			}
        }
        flashing = NGUITools.AddMissingComponent<BlocksFlashing>(gameObject);
        flashing.sys = this;
    }

    public Vector2 GetPosition(int x, int y) {
        // Out-of-range cells give Vector2.zero rather than throwing.
        if (x >= 7 || x < 0) return Vector2.zero;
        if (y >= 5 || y < 0) return Vector2.zero;

        return position[x,y];
    }

    public int Cols {
        get { return blocks.GetLength(0); }
    }

    public int Rows {
        get { return blocks.GetLength(1); }
    }

    /// <summary>
    /// GetPosition as a local position in the board.
    /// </summary>
    public Vector3 getPosition(int x, int y) {
        return GetPosition(x, y);
    }

    /// <summary>
    /// Blocks stand at their own size in the board, as the core sets them up.
    /// </summary>
    public Vector3 scale() {
        return Vector3.one;
    }

    /// <summary>
    /// A new colour block for cell (x, y): colour type 1 to 4, or for -1 the colour the balancer
    /// draws next. It stands in its cell once startBlock puts it there.
    /// </summary>
    public Block createBlock(int x, int y, int type) {
        if (type < 0) {
            // NextBase returns 0 to 3, so the colour type is 1 to 4; the call also advances the
            // balancer's counters.
            type = core.blockBalancer.NextBase() + 1;
        }
        Block block = core.pushNewColorBlock(type).GetComponent<Block>();
        block.SetPosition(x, y);
        return block;
    }

    /// <summary>
    /// Puts block into cell (x, y) of the board and enables it.
    /// </summary>
    public Block startBlock(Block block, int x, int y) {
        block.SetPosition(x, y);
        block.onBoard = true;
        block.setEnabled(true);
        blocks[x, y] = block;
        return block;
    }

    /// <summary>
    /// Every cell of the board, column by column; empty cells give null.
    /// </summary>
    public IEnumerable<Block> Tiles() {
        for (int x = 0; x < Cols; ++x) {
            for (int y = 0; y < Rows; ++y) {
                yield return blocks[x, y];
            }
        }
    }

    /// <summary>
    /// Puts every block back into the cell of its own grid position. A block whose cell is
    /// already taken drops out of the board.
    /// </summary>
    public void ReassignTiles() {
        List<Block> boardBlocks = new List<Block>();
        foreach (Block b in Tiles()) {
            if (b != null) {
                boardBlocks.Add(b);
            }
        }
        Array.Clear(blocks, 0, blocks.Length);
        foreach (Block b in boardBlocks) {
            // Blocks are gathered column by column, so when two share a grid position the one in
            // the lower column, then lower row, keeps the cell; a block with no grid position
            // drops out too.
            if (b.posGrid != null && blocks[b.posGrid.x, b.posGrid.y] == null) {
                blocks[b.posGrid.x, b.posGrid.y] = b;
            }
        }
    }

    public Vector2 GetStartPosition(int x) {
        if (x >= 7 || x < 0) return Vector2.zero;

        // Row 0 is the top row, so adding upOffset (0, 96) starts a falling block 96 units above
        // its column's top cell.
        return position[x, 0] + upOffset;
    }

    public Block GetBasic() {
        return GetBlock(false);
    }
    public Block GetSpecial() {
        return GetBlock(true);
    }

    public List<Block> GetBasic(int requestCount, bool shuffle = true) {
        return GetBlocks(false, requestCount, shuffle);
    }
    public List<Block> GetSpecial(int requestCount, bool shuffle = true) {
        return GetBlocks(true, requestCount, shuffle);
    }

    Block GetBlock(bool isSpecial) {
		// 35 covers the whole board, so every match is a candidate; no shuffle is needed since one
		// is picked at random below.
		List<Block> arr = GetBlocks(isSpecial, 35, false);
        
        if (arr.Count > 0)
        {
			if (arr.Count == 1)
			{
				return arr[0];
			}
			return arr[rand.Next(arr.Count,RandomTable.RT_KEY_PUSHBLOCK)];
        }
        return null;
    }

    List<Block> GetBlocks(bool isSpecial, int requestCount, bool shuffle) {
        List<Block> ret = new List<Block>();
        bool isBase = false;

        Block block;
        var array=blocks;//需要手動強制轉乘陣列來避免C#7的延遲偵測
		int _x = array.GetLength(0);
		int _y = array.GetLength(1);
        for (var i = 0; i < _x; ++i)
        {
            for (var j = 0; j < _y; ++j) 
            {
                block = array[i, j];
                if (block != null)
                {
					isBase = block.isBaseBlock();
					if ( (!isSpecial && isBase == true) || (isSpecial && !isBase) )
					{
						ret.Add(block);
					}
				}
            }
        }

        if (shuffle) {
            // Fisher–Yates shuffle: each position from the end swaps with index n drawn from
            // rand.Next with bound i + 1.
            for (int i = ret.Count - 1; i >= 1 ; --i) {
                var n = rand.Next(i + 1, RandomTable.RT_KEY_PUSHBLOCK);
                var tmp = ret[n];
                ret[n] = ret[i];
                ret[i] = tmp;
            }
        }

        // Trimming after a shuffle gives a random subset; without one, the first requestCount in
        // column order are kept.
        if (ret.Count > requestCount) {
            ret.RemoveRange(requestCount, ret.Count - requestCount);
        }
        return ret;
    }

    public Block GetBlock(BlockCoordinate.Grid grid) {
        // Null or off-board grids give null, which ends Grouping's walk at the board edge.
        if (grid != null && grid.x >= 0 && grid.x < 7 && grid.y >= 0 && grid.y < 5) {
            return this.blocks[grid.x, grid.y];
        }
        return null;
    }

    /// <summary>
    /// True only when all 35 cells hold a block.
    /// </summary>
    public bool IsReady()
    {
        // 是否已經都就定位
        Block block;
        var array = blocks;//需要手動強制轉乘陣列來避免C#7的延遲偵測
        var _x = array.GetLength(0);
        var _y = array.GetLength(1);
        for (var i = 0; i < _x; ++i)
        {
            for (var j = 0; j < _y; ++j)
            {
                block = array[i, j];
                if (block == null)
                    return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Sets one bit per basic block in its colour's mask, then reports whether any mask differs
    /// from the last call and stores the new ones, so a repeat call with no change returns false.
    /// Special blocks set no bit, so changes among them alone go unseen. Every cell must hold a
    /// block. Example: a red block at (3, 2) sets bit 17 of rr.
    /// </summary>
    public bool AnyChange()
    {
        Block block = null;
        int idx = 0;
        long rr = 0;
        long bb = 0;
        long gg = 0;
        long yy = 0;
        for (int y = 0; y < 5; y++)
        {
            for (int x = 0; x < 7; x++)
            {
                idx = y * 7 + x;
                block = blocks[x, y];
                if (block.isBaseBlock())
                {
                    if (block.isRed())
                    {
                        rr |= 1L << idx;
                    }
                    else
                        if (block.isBlue())
                        {
                            bb |= 1L << idx;
                        }
                        else
                            if (block.isGreen())
                            {
                                gg |= 1L << idx;
                            }
                            else
                                if (block.isYellow())
                                {
                                    yy |= 1L << idx;
                                }
                }
            }
        }
        bool ret = codeR != rr || codeB != bb || codeG != gg || codeY != yy;
        codeR = rr;
        codeB = bb;
        codeG = gg;
        codeY = yy;
        return ret;
    }

    /// <summary>
    /// Every cell must hold a block, since each unassigned cell's own _type seeds the walk. Every
    /// block the walk reaches shares one new index and the group's size. Example: three touching
    /// reds get one index and count 3, while a lone block keeps count 1. groupMax ends as the
    /// largest size, at least 1.
    /// </summary>
    public void Grouping()
	{
	    // 清空連結分組
		for (int y=0;y<5;y++)
		{
			for (int x=0;x<7;x++)
			{
				grouping[x,y]=-1;
                groupCnt[x, y] = 1;
            }
		}

        int idx = 0;// 分組idx
		groupMax = 1;

	    // 做連結分組
		for (int y=0;y<5;y++)
		{
			for (int x=0;x<7;x++)
			{
				if (grouping[x,y]<0)
				{
					Block _b=blocks[x,y];
                    List<Block> arr = new List<Block>();
					Grouping (_b, _b._type, ref arr);

					int cnt = arr.Count;
					foreach (Block b in arr)
					{
                        BlockCoordinate.Grid g= b.posGrid;
                        grouping[g.x,g.y] = idx;
                        groupCnt[g.x, g.y] = cnt;
                    }
                    if (cnt > groupMax)
                    {
                        groupMax = cnt;
                    }

					idx++;
				}
            }
        }
    }

	/// <summary>
	/// Depth-first walk over the six hex neighbours, stopping at null, a different _type, or a
	/// block already in list, which keeps it from circling.
	/// </summary>
	public void Grouping(Block block, int type, ref List<Block> list)
	{
		if (block !=null && block._type == type && !list.Contains (block))
		{
			list.Add (block);

			BlockCoordinate.Hex h=block.posHex;
			Grouping(GetBlock(h.Up ()), type, ref list);
			Grouping(GetBlock(h.RightUp ()), type, ref list);
			Grouping(GetBlock(h.RightDown ()), type, ref list);
			Grouping(GetBlock(h.Down ()), type, ref list);
			Grouping(GetBlock(h.LeftDown ()), type, ref list);
			Grouping(GetBlock(h.LeftUp ()), type, ref list);
		}
	}

	/// <summary>
	/// Size of the cell's group from the last Grouping, 1 for a lone block, 0 off the board.
	/// </summary>
	public Int32 GetCount(BlockCoordinate.Grid grid) {
		if (grid != null && grid.x >= 0 && grid.x < 7 && grid.y >= 0 && grid.y < 5) {
			return groupCnt[grid.x, grid.y];
		}
		return 0;
	}
}
