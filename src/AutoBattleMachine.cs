/*
 * Searches a board of blocks for the best single path of connected blocks and hands that path's
 * blocks to a callback. CalculateBlockList wraps each block in a Vertex keyed by its Block and
 * links neighbours. It flood-fills same-type regions with DFS and keeps regions of three or more
 * normal blocks as VertexArea objects ranked by AreaScore. findPath then runs a depth-first path
 * search from every vertex of each region, keeping the best path seen in maxPath by PathWeight.
 * The work runs as a coroutine that yields a frame per region and per start vertex, and the fields
 * carry state between these steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AutoBattleMachine : MonoBehaviour {
	/// <summary>
	/// Gates the verbose logging in CalculateBlockList, findPath and both printPath overloads.
	/// </summary>
	private const bool isDebug = false;

	public CoreGameSystem core;

	/// <summary>
	/// Maps each board block to its Vertex; filled in CalculateBlockList and read by
	/// Vertex.createAdj to look up neighbours.
	/// </summary>
	private Dictionary<Block, Vertex> adjacencyDict = new Dictionary<Block, Vertex>();
	/// <summary>
	/// Normal blocks collected for the region currently being flood-filled; cleared before each
	/// start vertex.
	/// </summary>
	private List<Vertex> visitList = new List<Vertex>();

	/// <summary>
	/// Every vertex already claimed by some region, kept for the whole run, so a block, special
	/// ones included, joins at most one region.
	/// </summary>
	private List<Vertex> areaVisitList = new List<Vertex>();
	private List<VertexArea> vertexAreaList = new List<VertexArea>();
	private List<Vertex> specialBlockVisitList = new List<Vertex>();
	private int totalDFSTime = 0;
	private int pathCount = 0;
	private Color col;
	/// <summary>
	/// The normal block type the current region is made of, and below it the first special block
	/// type met in it; DFS uses both to decide which neighbours may join.
	/// </summary>
	private BlockType checkingType = BlockType.NONE;
	private BlockType checkingSpecialBlock = BlockType.NONE;
	
	/// <summary>
	/// Read by Vertex.getWeight; special types not listed here weigh 2 and normal blocks weigh 1.
	/// </summary>
	public static Dictionary<BlockType, float> Special_Block_Weight = new Dictionary<BlockType, float>() {
		{ BlockType.MATCHED_1LINE , 5.543f },
		{ BlockType.MATCHED_2LINES , 8.914f },
		{ BlockType.MATCHED_3LINES , 12.571f },
		{ BlockType.MATCHED_BOMB1 , 4.686f },
		{ BlockType.MATCHED_BOMB2 , 12f },
		{ BlockType.MATCHED_HEAL1 , 5f },
		{ BlockType.MATCHED_HEAL2 , 5f },
		{ BlockType.MATCHED_HEAL3 , 5f },
		{ BlockType.MATCHED_THUNDER1 , 4f },
		{ BlockType.MATCHED_THUNDER2 , 8f }
	};

	public delegate void OnCalculateBlockListFinishedDelegate(List<Block> blobkList);


	/// <summary>
	/// Precondition: getPosition must return the block's index in blockTable, because vertex
	/// coordinates are used as table indices in Vertex.createAdj and when building the result list.
	/// </summary>
	public IEnumerator CalculateBlockList(Block[,] blockTable, OnCalculateBlockListFinishedDelegate callBack) {
		var wfeof = new WaitForEndOfFrame();
		int count = 0;
		
		Block newBlock;
		BlockAppendage script;
		for (int x = 0; x < blockTable.GetLength(0); x++) {
			for (int y = 0; y < blockTable.GetLength(1); y++) {
				newBlock = blockTable[x, y];
				if (newBlock != null) {
					script = newBlock.GetComponent<BlockAppendage>();
					if (script != null) {
						Vector2 tempPosition = script.getPosition();
						Vertex newVertex = new Vertex(newBlock, tempPosition);
						adjacencyDict[newBlock] = newVertex;
					} else {
						Debug.LogError("沒有 Script");
					}
				}

			}
		}

		// Neighbours are linked only after every vertex exists, because createAdj looks them up in
		// adjacencyDict.
		foreach (KeyValuePair<Block, Vertex> currentVertex in adjacencyDict) {
			currentVertex.Value.createAdj(blockTable, adjacencyDict);
		}

		foreach (KeyValuePair<Block, Vertex> currentVertex in adjacencyDict) {
			visitList.Clear();
			// Only unclaimed normal blocks start a region; enemy and special blocks can only be
			// reached from one.
			if (!areaVisitList.Contains(currentVertex.Value) && !currentVertex.Key.isEnemyBlock() && !currentVertex.Key.isSpecialBlock()) {
				pathCount = 0;
				visitList.Add(currentVertex.Value);
				areaVisitList.Add(currentVertex.Value);
				checkingType = (BlockType)currentVertex.Key._type;
				checkingSpecialBlock = BlockType.NONE;
				totalDFSTime = 1;
				
				DFS(currentVertex.Value);

				// Regions with fewer than three normal blocks are dropped; special blocks reached
				// by DFS are not put in visitList, so they do not count here.
				if (visitList.Count >= 3) {
					//將最終的 Path 交給 VertexArea 其自動算分數
					VertexArea adjArea = new VertexArea(visitList);
					vertexAreaList.Add(adjArea);
					if (isDebug) Debug.Log("---------------------------------------最終結果: " + adjArea.ADJ_list.Count + " 個方塊");
					
					count++;
				}

				// Yields once per region so a large board is spread over several frames.
				yield return wfeof;
			}

			checkingType = BlockType.NONE;
			checkingSpecialBlock = BlockType.NONE;
		}

		// Highest AreaScore first, so the richest regions are searched first; maxPath still keeps
		// the overall best by PathWeight.
		vertexAreaList = vertexAreaList.OrderByDescending(key => key.AreaScore).ToList();

		foreach (VertexArea area in vertexAreaList) {
			yield return StartCoroutine(findPath(area));
		}

		List<Block> solutionList = new List<Block>();
		// maxPath lists its vertices from start to end, so solutionList is the path in tracing
		// order.
		maxPath.ADJ_list.ForEach(delegate(Vertex item) {
			solutionList.Add(blockTable[(int)item.coordinate.x, (int)item.coordinate.y]);
		});

		callBack(solutionList);
	}

	/// <summary>
	/// Recursive flood fill: walks neighbours not yet in areaVisitList, marks them claimed and adds
	/// normal ones to visitList. Example: from a special block, the fill may step only to normal
	/// blocks of the region's type or to special blocks of the same family as the first special
	/// met.
	/// </summary>
	private void DFS(Vertex adj) {
		if (!adj.block.isSpecialBlock() && !adj.block.isEnemyBlock() && checkingType == BlockType.NONE) {
			checkingType = (BlockType)adj.block._type;
		}
		if (adj.block.isSpecialBlock() && checkingSpecialBlock == BlockType.NONE) {
			checkingSpecialBlock = (BlockType)adj.block._type;
		}
		
		// Enemy blocks can be reached, but the fill does not continue past them.
		if (!adj.block.isEnemyBlock()) {
			foreach (Vertex adjBlock in adj.AdjList) {
				if (!areaVisitList.Contains(adjBlock) || (adjBlock.block.isSpecialBlock() && !areaVisitList.Contains(adjBlock))) {
					//出現特殊方塊轉到一般方塊時，只能轉到與區域相同類型的一般方塊
					//出現特殊方塊轉到特殊方塊時，只能移動到可相連的特殊方塊

					if (adj.block.isSpecialBlock() && !adjBlock.block.isSpecialBlock()) {
						if (checkingType == BlockType.NONE || adjBlock.block._type != (int)checkingType) {
							continue;
						}
					}

					if (checkingSpecialBlock != BlockType.NONE && adjBlock.block.isSpecialBlock()) {
						if (!checkSpecialBlockConnect(checkingSpecialBlock, (BlockType)adjBlock.block._type)) {
							continue;
						}
					}
					

					// The first special block reached fixes the family that later special blocks
					// must match.
					if (adjBlock.block.isSpecialBlock() && checkingSpecialBlock == BlockType.NONE) {
						checkingSpecialBlock = (BlockType)adjBlock.block._type;
					}

					if (!areaVisitList.Contains(adjBlock)) {
						areaVisitList.Add(adjBlock);
					}

					if (!adjBlock.block.isSpecialBlock() && !adjBlock.block.isEnemyBlock() && !visitList.Contains(adjBlock)) {
						visitList.Add(adjBlock);
					}
					pathCount++;
					totalDFSTime++;
					DFS(adjBlock);
				}
			}
		}
	}

	private VertexArea maxPath = new VertexArea();
	private Stack<Vertex> flowingList = new Stack<Vertex>();
	private int pathSearchingCount;

	/// <summary>
	/// Tries every vertex of the area as a path start, fewest neighbours first, resetting the stack
	/// and step counter for each start; results accumulate in maxPath.
	/// </summary>
	private IEnumerator findPath(VertexArea area) {
		Debug.LogWarning("finding Path.");
		var wfeof = new WaitForEndOfFrame();

		List<Vertex> adjList = area.ADJ_list.OrderBy(key => key.AdjList.Count)
				.ToList();
		foreach (Vertex node in adjList) {
			if (isDebug) Debug.Log("------------------Test Point: " + node.ToString() + " ------------------");
			pathSearchingCount = 0;
			flowingList.Clear();
			pathSearch(node, area);
			yield return wfeof;
		}
	}

	/// <summary>
	/// Depth-first search over simple paths inside searchingArea, with flowingList holding the
	/// current path. Returns true to stop the search from this start: when the step limit is hit,
	/// when the path covers the whole area, or when the start vertex itself has been popped.
	/// Example: in a 4-vertex area, a path of 4 vertices ends the search at once, since no longer
	/// path exists.
	/// </summary>
	private bool pathSearch(Vertex targetPoint, VertexArea searchingArea) {
		if (!flowingList.Contains(targetPoint)) {
			flowingList.Push(targetPoint);

			pathSearchingCount++;
			// Counts every push from this start across all branches, so the limit bounds total
			// work rather than path length.
			if (pathSearchingCount >= ConstValue.autoBattleMachineLoopLimit) {
				Utility.Trace("Loop 次數上限完結 (" + ConstValue.autoBattleMachineLoopLimit + " 次)");
				return true;
			}
			
			printPath(flowingList, "------Flow Path: ");
			VertexArea newPath = new VertexArea(flowingList);
			// On equal PathWeight the newer path replaces maxPath.
			maxPath = VertexArea.Max(maxPath, newPath);
			if (newPath.ADJ_list.Count == searchingArea.ADJ_list.Count) {
				//找到的移動次數等於這個區域的點數量
				//提早完結，認定已經達到最大值
				Utility.Trace("提早完結");
				return true;
			}
		} else {
			return false;
		}

		foreach (Vertex adj in targetPoint.AdjList) {
			if (searchingArea.contains(adj) && !flowingList.Contains(adj)) {
				if (pathSearch(adj, searchingArea)) {
					return true;
				}
			}
		}

		// Backtrack: this vertex is on top of the stack; an empty stack afterwards means every
		// path from the start has been tried.
		if (targetPoint == flowingList.Pop()) {
			printPath(flowingList, "------Flow Path: ");

			if (flowingList.Count == 0) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A Stack enumerates from the top, so the array is read backwards to print the path from its
	/// start.
	/// </summary>
	private void printPath(Stack<Vertex> pathStack, string header) {
		if (isDebug) {
			string output = header;
			Vertex[] tempArray = pathStack.ToArray();
			for (int i = tempArray.Length - 1; i >= 0; i--) {
				float x = tempArray[i].coordinate.x;
				float y = tempArray[i].coordinate.y;

				output += "[" + x + ", " + y + "]   ";
			}

			Debug.Log("flow: " + output);
		}
	}

	private void printPath(List<Vertex> printList, string header) {
		if (isDebug) {
			string output = header;
			Vertex[] tempArray = printList.ToArray();
			for (int i = 0; i < tempArray.Length; i++) {
				float x = tempArray[i].coordinate.x;
				float y = tempArray[i].coordinate.y;

				output += "[" + x + ", " + y + "]   ";
			}

			Debug.Log(output);
		}
	}

	

	/// <summary>
	/// Two special types connect only when both fall in the same family range of the enum:
	/// MATCHED_1LINE and the three values after it, MATCHED_BOMB1 or MATCHED_THUNDER1 and the two
	/// values after each, or MATCHED_HEAL1 through MATCHED_HEAL3.
	/// </summary>
	private bool checkSpecialBlockConnect(BlockType areaSpecialBlock, BlockType targetBlock) {
		if (
			(areaSpecialBlock >= BlockType.MATCHED_1LINE && areaSpecialBlock <= BlockType.MATCHED_1LINE + 3) &&
			(targetBlock >= BlockType.MATCHED_1LINE && targetBlock <= BlockType.MATCHED_1LINE + 3)) {
			return true;
		}

		if (
			(areaSpecialBlock >= BlockType.MATCHED_BOMB1 && areaSpecialBlock <= BlockType.MATCHED_BOMB1 + 2) &&
			(targetBlock >= BlockType.MATCHED_BOMB1 && targetBlock <= BlockType.MATCHED_BOMB1 + 2)) {
			return true;
		}

		if (
			(areaSpecialBlock >= BlockType.MATCHED_HEAL1 && areaSpecialBlock <= BlockType.MATCHED_HEAL3) &&
			(targetBlock >= BlockType.MATCHED_HEAL1 && targetBlock <= BlockType.MATCHED_HEAL3)) {
			return true;
		}

		if (
			(areaSpecialBlock >= BlockType.MATCHED_THUNDER1 && areaSpecialBlock <= BlockType.MATCHED_THUNDER1 + 2) &&
			(targetBlock >= BlockType.MATCHED_THUNDER1 && targetBlock <= BlockType.MATCHED_THUNDER1 + 2)) {
			return true;
		}

		return false;
	}
}
