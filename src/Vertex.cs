/*
 * A node of the board graph built by AutoBattleMachine, holding one block, its weight, its table
 * position and the neighbours it may connect to. The board is a hex-style grid stored in columns,
 * where the neighbours in the columns on either side depend on whether the column index is odd.
 * createAdj fills AdjList from the block table and the shared adjacencyDict, so it must run only
 * after every block has its Vertex.
 */
using UnityEngine;
using System.Collections.Generic;

internal class Vertex {
	public Block block;
	/// <summary>
	/// Set once from getWeight: 1 for normal blocks, a Special_Block_Weight entry for listed
	/// specials, 2 for other specials.
	/// </summary>
	public float weight;
	/// <summary>
	/// The block's column and row in the block table; both createAdj and AutoBattleMachine index
	/// the table with it.
	/// </summary>
	public Vector2 coordinate;
	public List<Vertex> AdjList;

	public Vertex(Block targetBlock, Vector2 coordinate) {
		block = targetBlock;
		weight = getWeight(targetBlock);
		this.coordinate = coordinate;
		this.AdjList = new List<Vertex>();
	}

	/// <summary>
	/// Checks up to six neighbours. Example: at odd column (3, 2) they are (2, 1), (2, 2), (3, 1),
	/// (3, 3), (4, 1), (4, 2); at even column (4, 2) the side ones are (3, 2), (3, 3), (5, 2), (5,
	/// 3). A neighbour is added only if it lies inside the table, passes canContected and has a
	/// Vertex.
	/// </summary>
	public void createAdj(Block[,] blockTable, Dictionary<Block, Vertex> adjacencyDict) {
		Vector2 usedVecter = Vector2.zero;
		Block tempBlobk;

		usedVecter.x = coordinate.x - 1;
		usedVecter.y = coordinate.x % 2 != 0 ? coordinate.y - 1 : coordinate.y;
		if (usedVecter.x >= 0 && usedVecter.y >= 0) {
			tempBlobk = blockTable[(int)usedVecter.x, (int)usedVecter.y];
			if (canContected(block, tempBlobk) && adjacencyDict.ContainsKey(tempBlobk)) {
				Vertex tempVertex = adjacencyDict[tempBlobk];
				this.AdjList.Add(tempVertex);
			}
		}

		usedVecter.x = coordinate.x - 1;
		usedVecter.y = coordinate.x % 2 != 0 ? coordinate.y : coordinate.y + 1;
		if (usedVecter.x >= 0 && usedVecter.y < blockTable.GetLength(1)) {
			tempBlobk = blockTable[(int)usedVecter.x, (int)usedVecter.y];
			if (canContected(block, tempBlobk) && adjacencyDict.ContainsKey(tempBlobk)) {
				Vertex tempVertex = adjacencyDict[tempBlobk];
				this.AdjList.Add(tempVertex);
			}
		}
		
		usedVecter.x = coordinate.x;
		usedVecter.y = coordinate.y - 1;
		if (usedVecter.y >= 0) {
			tempBlobk = blockTable[(int)usedVecter.x, (int)usedVecter.y];
			if (canContected(block, tempBlobk) && adjacencyDict.ContainsKey(tempBlobk)) {
				Vertex tempVertex = adjacencyDict[tempBlobk];
				this.AdjList.Add(tempVertex);
			}
		}

		usedVecter.x = coordinate.x;
		usedVecter.y = coordinate.y + 1;
		if (usedVecter.y < blockTable.GetLength(1)) {
			tempBlobk = blockTable[(int)usedVecter.x, (int)usedVecter.y];
			if (canContected(block, tempBlobk) && adjacencyDict.ContainsKey(tempBlobk)) {
				Vertex tempVertex = adjacencyDict[tempBlobk];
				this.AdjList.Add(tempVertex);
			}
		}
		
		usedVecter.x = coordinate.x + 1;
		usedVecter.y = coordinate.x % 2 != 0 ? coordinate.y - 1 : coordinate.y;
		if (usedVecter.x < blockTable.GetLength(0) && usedVecter.y >= 0) {
			tempBlobk = blockTable[(int)usedVecter.x, (int)usedVecter.y];
			if (canContected(block, tempBlobk) && adjacencyDict.ContainsKey(tempBlobk)) {
				Vertex tempVertex = adjacencyDict[tempBlobk];
				this.AdjList.Add(tempVertex);
			}
		}

		usedVecter.x = coordinate.x + 1;
		usedVecter.y = coordinate.x % 2 != 0 ? coordinate.y : coordinate.y + 1;
		if (usedVecter.x < blockTable.GetLength(0) && usedVecter.y < blockTable.GetLength(1)) {
			tempBlobk = blockTable[(int)usedVecter.x, (int)usedVecter.y];
			if (canContected(block, tempBlobk) && adjacencyDict.ContainsKey(tempBlobk)) {
				Vertex tempVertex = adjacencyDict[tempBlobk];
				this.AdjList.Add(tempVertex);
			}
		}
	}
	
	protected float getWeight(Block newBlock) {
		float weight = 1;
		if (newBlock != null) {
			if (newBlock.isSpecialBlock()) {
				BlockType current = (BlockType)newBlock._type;

				if (AutoBattleMachine.Special_Block_Weight.ContainsKey(current)) {
					weight = AutoBattleMachine.Special_Block_Weight[current];
				} else {
					weight = 2;
				}
			}
		}
		return weight;
		
	}

	/// <summary>
	/// Two blocks connect when they share a type or when exactly one of them is special; two normal
	/// blocks of different types do not, and neither do two special blocks of different types. Null
	/// on either side gives false.
	/// </summary>
	protected bool canContected(Block targetBlock, Block tempBlobk) {
		if(tempBlobk != null && targetBlock != null) {
			if(tempBlobk._type == targetBlock._type) {//相同類型的方塊可以相連
				return true;
			} else if(tempBlobk.isSpecialBlock() && !targetBlock.isSpecialBlock()) {//特殊方塊可以連到一般方塊
				return true;
			} else if(targetBlock.isSpecialBlock() && !tempBlobk.isSpecialBlock()) {//特殊方塊可以連到一般方塊
				return true;
			} else if(targetBlock.isSpecialBlock() && tempBlobk.isSpecialBlock() && tempBlobk._type == targetBlock._type) {//相同類型的特殊方塊可以連到同類型的特殊方塊
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// N0 prints the coordinates as rounded whole numbers.
	/// </summary>
	public override string ToString() {
		return "[" + coordinate.x.ToString("N0") + ", " + coordinate.y.ToString("N0") + "]";
	}
}
