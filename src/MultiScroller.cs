/*
 * Keeps each scroll group's pageSnake entries matched by position to its pages: indices are
 * numbered, or pageSnake is rebuilt from the pages.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiScroller : MonoBehaviour {

    public List<ScrollGroup> groups;

    /// <summary>
    /// Each page's position in its group is written to both pages and pageSnake; pageSnake needs at
    /// least as many entries as pages.
    /// </summary>
    public void SetUpPointer()
    {
        foreach(ScrollGroup group in groups)
        {
            int count = 0;
            foreach(ScrollPage page in group.pages)
            {
                group.pageSnake[count].index = count;
                group.pages[count].index = count;
                count++;
            }
        }
    }

    /// <summary>
    /// Each pageSnake slot gets a fresh ScrollPage holding only these five fields from the page at
    /// the same position.
    /// </summary>
    public void ResetPage()
    {
        foreach(ScrollGroup group in groups)
        {
            int count = 0;
            foreach(ScrollPage page in group.pages)
            {
                ScrollPage newPage = new ScrollPage();
                newPage.initPos = page.initPos;
                newPage.id = page.id;
                newPage.index = page.index;
                newPage.originalPos = page.originalPos;
                newPage.trans = page.trans;
                group.pageSnake[count] = newPage;
                count++;
            }
        }
    }
}
