/*
 * Shows or hides a dot's sprite and its text label together by toggling both renderers.
 */
using SmartLocalization;
using UnityEngine;

public class AnalyticsDot : MonoBehaviour {

    public TextMesh text;
    public SectionData sectionData;

    public void Show(bool show)
    {
        gameObject.GetComponent<SpriteRenderer>().enabled = show;
        text.GetComponent<MeshRenderer>().enabled = show;
    }
}
