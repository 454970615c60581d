/*
 * Draws connector lines from one cell of a grid to a neighbouring cell by switching on one of six
 * child objects. Reset hides them all, and each LinkTo call adds one more line.
 */
using UnityEngine;

public class ConnectLines : MonoBehaviour
{
    [Header("Compontent")]
    public GameObject Top;

    public GameObject TopL;

    public GameObject TopR;

    public GameObject Bot;

    public GameObject BotL;

    public GameObject BotR;

    [Header("Config")]
    [Range(0f, 6f)]
    public int x;

    [Range(0f, 5f)]
    public int y;

    public void Reset()
    {
        // LinkTo only ever switches lines on, so Reset is what clears a previous link before new
        // ones are drawn.
        Top.SetActive(false);
        TopL.SetActive(false);
        TopR.SetActive(false);
        Bot.SetActive(false);
        BotL.SetActive(false);
        BotR.SetActive(false);
    }

    /// <summary>
    /// The parameters hide the fields of the same name, so this.x and this.y are this cell and x
    /// and y are the target.
    /// </summary>
    public void LinkTo(int x, int y)
    {
        // In the same column a smaller y draws the top line and a larger y the bottom line, and
        // linking a cell to itself draws nothing.
        if (x == this.x)
        {
            if (y == this.y)
            {
                return;
            }
            if (y < this.y)
            {
                Top.SetActive(true);
            }
            else
            {
                Bot.SetActive(true);
            }
        }
        else if (x < this.x)
        {
            if (y < this.y)
            {
                TopL.SetActive(true);
            }
            else if (y > this.y)
            {
                BotL.SetActive(true);
            }
            else if ((this.x & 1) == 0)
            {
                // If the target is in the same row to the left, column parity picks the diagonal:
                // this.x 2 and x 1 turns on TopL, and this.x 3 and x 2 turns on BotL.
                TopL.SetActive(true);
            }
            else
            {
                BotL.SetActive(true);
            }
        }
        else if (y < this.y)
        {
            TopR.SetActive(true);
        }
        else if (y > this.y)
        {
            BotR.SetActive(true);
        }
        else if ((this.x & 1) == 0)
        {
            TopR.SetActive(true);
        }
        else
        {
            BotR.SetActive(true);
        }
    }
}
