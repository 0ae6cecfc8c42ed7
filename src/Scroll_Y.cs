/*
 * Serializable data holders for scrolling. A ScrollPage records a transform with its starting
 * positions and ids. A ScrollGroup holds a list of pages plus speeds, limit transforms, a sprite,
 * an order and flags that other code reads.
 */
using System.Collections.Generic;
using PELTARO;
using UnityEngine;

[System.Serializable]
public class ScrollPage
{
    public Vector2 initPos;
    public Vector2 originalPos;
    public Transform trans;
    public int id;
    public int index;
}

[System.Serializable]
public class ScrollGroup
{
    public List<ScrollPage> pages;
    public Transform trans;
    public float width;
    public float speedX;
    public float speedY;
    public string name;
    public bool autoScroll;
    public Transform UpLimitTrans;
    public Transform DownLimitTrnas;
    public Sprite sprite;
    public int order;
    public bool needReset;
    public bool newYCalMethod = false;
    public bool newXCalMethod = false;

    public List<ScrollPage> pageSnake;

    public ScrollGroup()
    {
        // Starts with an empty page list, so pages can be added to straight away.
        pages = new List<ScrollPage>();
    }
}
