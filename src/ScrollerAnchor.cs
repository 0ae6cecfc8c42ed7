/*
 * Holds a public list of ScrollGroup entries and has no behavior.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollerAnchor : MonoBehaviour
{
    public List<ScrollGroup> groups;
}
