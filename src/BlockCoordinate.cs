/*
 * Maps a fixed board of 7 columns and 5 rows between plain grid cells and three-axis hex cells,
 * using prebuilt static tables, so lookups hand back the tables' own instances rather than new
 * objects. Grid tables are indexed [row, column]. A hex cell's y is its row plus half its column,
 * rounded down, so converting back subtracts x / 2. The Hex neighbour methods step the axes,
 * resolve the result through Get and convert it to a Grid, giving null when the step leaves the
 * board.
 */
using UnityEngine;

public class BlockCoordinate
{
	public class Grid
	{
		public int x;
		public int y;
		
		public Grid (int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString ()
		{
			return string.Format("[{0},{1}]", x, y);
		}
	}

	public class Axial
	{
		public int x;
		public int y;

		public Axial (int x, int y)
		{
			this.x = x;
			this.y = y;
		}
		
		public override string ToString ()
		{
			return string.Format("[{0},{1}]", x, y);
		}
	}

	/// <summary>
	/// The z axis is stored and printed, but the board lookups read only x and y.
	/// </summary>
	public class Hex
	{
		public int x;
		public int y;
		public int z;
		
		public Hex (int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public override string ToString ()
		{
			return string.Format("[{0},{1},{2}]", x, y, z);
		}
	
		public Grid ToGrid ()
		{
			return BlockCoordinate.HexToGrid (this);
		}

		/// <summary>
		/// Up and Down keep the column and move one row, because y - x / 2 changes by exactly one.
		/// </summary>
		public Grid Up ()
		{
			return BlockCoordinate.HexToGrid (BlockCoordinate.Get(x, y-1, z+1));
		}

		public Grid Down ()
		{
			return BlockCoordinate.HexToGrid (BlockCoordinate.Get(x, y+1, z-1));
		}

		/// <summary>
		/// Diagonal neighbours land on different rows depending on column parity. From Hex(3,2,5)
		/// at grid [3,1], LeftUp gives Get(2,1,5): the row is 1 - 1 = 0, so grid [2,0]. From
		/// Hex(2,2,4) at grid [2,1], LeftUp gives Get(1,1,4), which is row 1, so grid [1,1].
		/// </summary>
		public Grid LeftUp ()
		{
			return BlockCoordinate.HexToGrid (BlockCoordinate.Get(x-1, y-1, z));
		}

		public Grid LeftDown ()
		{
			return BlockCoordinate.HexToGrid (BlockCoordinate.Get(x-1, y, z-1));
		}

		public Grid RightUp ()
		{
			return BlockCoordinate.HexToGrid (BlockCoordinate.Get(x+1, y, z+1));
		}

		public Grid RightDown ()
		{
			return BlockCoordinate.HexToGrid (BlockCoordinate.Get(x+1, y+1, z));
		}
	}

	/// <summary>
	/// Indexed [row, column]. The fields are public and every lookup returns these same objects, so
	/// writing to a returned Grid changes it for all later callers.
	/// </summary>
	public static Grid[,] GridMap = new Grid[5, 7]
	{
		{ new Grid(0,0),new Grid(1,0),new Grid(2,0),new Grid(3,0),new Grid(4,0),new Grid(5,0),new Grid(6,0) },
		{ new Grid(0,1),new Grid(1,1),new Grid(2,1),new Grid(3,1),new Grid(4,1),new Grid(5,1),new Grid(6,1) },
		{ new Grid(0,2),new Grid(1,2),new Grid(2,2),new Grid(3,2),new Grid(4,2),new Grid(5,2),new Grid(6,2) },
		{ new Grid(0,3),new Grid(1,3),new Grid(2,3),new Grid(3,3),new Grid(4,3),new Grid(5,3),new Grid(6,3) },
		{ new Grid(0,4),new Grid(1,4),new Grid(2,4),new Grid(3,4),new Grid(4,4),new Grid(5,4),new Grid(6,4) },
	};

	public static Axial[,] AxialMap = new Axial[5, 7]
	{
		{ new Axial(0,2),new Axial(1,2),new Axial(2,1),new Axial(3,1),new Axial(4,1),new Axial(5,0),new Axial(6,0) },
		{ new Axial(0,3),new Axial(1,3),new Axial(2,2),new Axial(3,2),new Axial(4,2),new Axial(5,1),new Axial(6,1) },
		{ new Axial(0,4),new Axial(1,4),new Axial(2,3),new Axial(3,3),new Axial(4,3),new Axial(5,2),new Axial(6,2) },
		{ new Axial(0,5),new Axial(1,5),new Axial(2,4),new Axial(3,4),new Axial(4,4),new Axial(5,3),new Axial(6,3) },
		{ new Axial(0,6),new Axial(1,6),new Axial(2,5),new Axial(3,5),new Axial(4,5),new Axial(5,4),new Axial(6,4) },
	};

	/// <summary>
	/// Same [row, column] layout, where each entry's y equals row + column / 2; for example, [1,3]
	/// holds Hex(3,2,5).
	/// </summary>
	public static Hex[,] HexMap = new Hex[5, 7]
	{
		{ new Hex(0,0,4),new Hex(1,0,5),new Hex(2,1,5),new Hex(3,1,6),new Hex(4,2,6),new Hex(5,2,7),new Hex(6,3,7) },
		{ new Hex(0,1,3),new Hex(1,1,4),new Hex(2,2,4),new Hex(3,2,5),new Hex(4,3,5),new Hex(5,3,6),new Hex(6,4,6) },
		{ new Hex(0,2,2),new Hex(1,2,3),new Hex(2,3,3),new Hex(3,3,4),new Hex(4,4,4),new Hex(5,4,5),new Hex(6,5,5) },
		{ new Hex(0,3,1),new Hex(1,3,2),new Hex(2,4,2),new Hex(3,4,3),new Hex(4,5,3),new Hex(5,5,4),new Hex(6,6,4) },
		{ new Hex(0,4,0),new Hex(1,4,1),new Hex(2,5,1),new Hex(3,5,2),new Hex(4,6,2),new Hex(5,6,3),new Hex(6,7,3) },
	};

	/*
	 * Grid Coordinate example
	 * 
	 *			(0,0) (1,0) (2,0) (3,0) (4,0) (5,0) (6,0)
	 *			(0,1) (1,1) (2,1) (3,1) (4,1) (5,1) (6,1)
	 *			(0,2) (1,2) (2,2) (3,2) (4,2) (5,2) (6,2)
	 *			(0,3) (1,3) (2,3) (3,3) (4,3) (5,3) (6,3)
	 *			(0,4) (1,4) (2,4) (3,4) (4,4) (5,4) (6,4)
	 */

	/* Axial Coordinate example
	 * 
	 *			(0,2) (1,2) (2,1) (3,1) (4,1) (5,0) (6,0)
	 *			(0,3) (1,3) (2,2) (3,2) (4,2) (5,1) (6,1)
	 *			(0,4) (1,4) (2,3) (3,3) (4,3) (5,2) (6,2)
	 *			(0,5) (1,5) (2,4) (3,4) (4,4) (5,3) (6,3)
	 *			(0,6) (1,6) (2,5) (3,5) (4,5) (5,4) (6,4)
	 */

	public static Grid Get(int x, int y)
	{
		// The bounds match the 5-by-7 tables; anything outside them yields null instead of
		// throwing.
		if (0 <= x && x < 7 && 0 <= y && y < 5) {
			return GridMap[y,x];
		}

		return null;
	}

	public static Hex Get(int x, int y, int z)
	{
		// This turns hex y into a row, for example Get(3,2,5) gives 2 - 3 / 2 = 1, which is
		// HexMap[1,3]; z plays no part.
		y -= (x / 2);

		if (0 <= x && x < 7 && 0 <= y && y < 5) {
			return HexMap[y,x];
		}

		return null;
	}

	public static Grid HexToGrid (Hex coor)
	{
		if (coor != null) {
			int x = coor.x;
			// This is the same row conversion as Get, so any Hex whose x and y fall on the board
			// resolves even if its z differs from the table's.
			int y = coor.y - (x / 2);

			if (0 <= x && x < 7 && 0 <= y && y < 5) {
				return GridMap[y,x];
			}
		}

		return null;
	}

	public static Hex GridToHex (Grid coor)
	{
		if (coor != null) {
			int x = coor.x;
			int y = coor.y;

			if (0 <= x && x < 7 && 0 <= y && y < 5) {
				// Grid y is already the row, so no conversion is needed here.
				return HexMap[y,x];
			}
		}

		return null;
	}
}
