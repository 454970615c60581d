/*
 * Draws connecting lines along a chain of board blocks, using a 7 by 5 grid of line objects
 * indexed by board position. Show resets the lines lit last time and links each block's cell to
 * the next block's coordinates, while Reset clears every cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupConnects : MonoBehaviour
{
    public ConnectLines[,] map = new ConnectLines[7, 5];
    public List<ConnectLines> listOn = new List<ConnectLines>();

    public void Reset()
    {
        ConnectLines[,] array = map;
        int length = array.GetLength(0);
        int length2 = array.GetLength(1);
        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < length2; j++)
            {
                ConnectLines connectLines = array[i, j];
                if (connectLines != null)
                {
                    connectLines.Reset();
                }
            }
        }
        listOn.Clear();
    }

    internal void Show(List<Block> list)
    {
        foreach (ConnectLines item in listOn)
        {
            item.Reset();
        }
        listOn.Clear();
        // With fewer than two blocks, nothing is lit.
        if (list.Count >= 2)
        {
            for (int i = 0; i < list.Count - 1; i++)
            {
                Block block = list[i];
                Block block2 = list[i + 1];
                int x = (int)block._posInBoard.x;
                int y = (int)block._posInBoard.y;
                // Each link lives on the earlier block's cell and points at the next block, so a
                // chain of n blocks lights n-1 lines (3 blocks give 2). Every coordinate must fall
                // inside the 7x5 map on a filled cell.
                ConnectLines component = map[x, y].GetComponent<ConnectLines>();
                x = (int)block2._posInBoard.x;
                y = (int)block2._posInBoard.y;
                component.LinkTo(x, y);
                listOn.Add(component);
            }
        }
    }
}
