/*
 * A region or path of vertices, with two scores computed when the vertices are set: AreaScore
 * ranks regions and PathWeight compares paths. AutoBattleMachine builds regions from lists and
 * paths from its search stack, and picks the best path with Max.
 */
using System.Collections.Generic;
using System.Linq;

internal class VertexArea {
	protected List<Vertex> adj_list;
	protected float areaScore;
	protected float pathWeight;

	public VertexArea() {
		this.adj_list = new List<Vertex>();
		this.areaScore = 0;
	}

	/// <summary>
	/// Keeps the given list object itself, not a copy; scores are computed only here, so later
	/// edits to that list do not update them.
	/// </summary>
	public VertexArea(List<Vertex> adj_list) {
		this.adj_list = adj_list;
		calculateScore();
	}

	/// <summary>
	/// Stack.ToList yields the top first; reversing puts the path in push order, start first.
	/// </summary>
	public VertexArea(Stack<Vertex> adj_list) {
		this.adj_list = adj_list.ToList();
		this.adj_list.Reverse();
		calculateScore();
	}

	public List<Vertex> ADJ_list {
		get {
			return this.adj_list;
		}
	}

	public float AreaScore {
		get {
			return this.areaScore;
		}
	}

	public float PathWeight {
		get {
			return this.pathWeight;
		}
	}

	public void importVertexs(List<Vertex> adj_list) {
		this.adj_list = adj_list;
		calculateScore();
	}

	public void importVertexs(Stack<Vertex> adj_list) {
		this.adj_list = adj_list.ToList();
		this.adj_list.Reverse();
		calculateScore();
	}

	/// <summary>
	/// Example: normal blocks with 3 and 4 neighbours plus a MATCHED_BOMB2 give areaScore 3 + 4 +
	/// 12 = 19 and pathWeight 1 + 1 + 12 = 14.
	/// </summary>
	protected void calculateScore() {
		this.areaScore = 0;
		this.pathWeight = 0;
		foreach (Vertex node in adj_list) {
			if (node.block.isSpecialBlock()) {
				this.areaScore += node.weight;
				this.pathWeight += node.weight;
			} else {
				this.areaScore += node.AdjList.Count;
				this.pathWeight++;
			}
		}
	}
	#region overload operator
	public static bool operator >(VertexArea a, VertexArea b) {
		return a.PathWeight > b.PathWeight;
	}

	public static bool operator <(VertexArea a, VertexArea b) {
		return a.PathWeight < b.PathWeight;
	}

	/// <summary>
	/// Returns b unless a is strictly heavier, so ties go to b.
	/// </summary>
	public static VertexArea Max(VertexArea a, VertexArea b) {
		return (a > b) ? a : b;
	}
	#endregion
	
	public bool contains(Vertex a) {
		return adj_list.Contains(a);
	}

	public override string ToString() {
		return "[" + adj_list.Count + "] " + (adj_list.Count > 0 ? adj_list[0].coordinate.ToString() : string.Empty) + " - Weight:" + areaScore;
	}
}
