/*
 * A grid element that draws only a caption label over a title background and holds an array of
 * other elements that it neither draws nor lays out. Its size is the caption's measured size plus
 * padding and afterGroupSpacing, scaled to a requested width while keeping that aspect ratio.
 * PassOnGUI draws the caption inside bounds, leaving the spacing strip empty below and insetting
 * by titleOffset on both sides.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class SVGUIElementGroup : SVGUIElement
{
    protected SVGUIElement[] items;
    protected String caption;
    protected GUIStyle labelStyle       = new GUIStyle();
    protected Vector2 captionPadding    = new Vector2(5,5);
    protected int afterGroupSpacing     = 20;
    protected int titleOffset           = 30;
    
    public SVGUIElementGroup( String _caption, SVGUIElement[] _items )
    {
        items = _items;
        caption = _caption;

        // Loading fonts
        Font f = (Font)Resources.Load("Fonts/DIN 20");
        labelStyle.clipping = TextClipping.Overflow;
        labelStyle.alignment = TextAnchor.MiddleCenter;
        labelStyle.font = f;
        labelStyle.wordWrap = false;
        labelStyle.normal.textColor = new Color(1f,1f,1f);
        
        // Background
        labelStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");
        
    }

    /// <summary>
    /// Negative values are ignored and the previous value is kept.
    /// </summary>
    public int AfterGroupSpacing { get { return afterGroupSpacing; } set { if (value >= 0) afterGroupSpacing = value; } }
    public int TitleOffset { get { return titleOffset; } set { if (value >= 0) titleOffset = value; } }
    
    public SVGUIElement[] GetAllItems()
    {
        return items;
    }

    public int GetItemCount()
    {
        return items.Length;
    }
    
    public override Vector2 GetSizeThatFits(Vector2 size)
    {
        Vector2 optimalSize = new Vector2(0,0);
        // An empty caption gives size (0,0), which a container treats as no width.
        if (caption != string.Empty) {
            optimalSize = labelStyle.CalcSize(new GUIContent(caption));
            optimalSize.x += captionPadding.x*2;
            optimalSize.y += captionPadding.y*2+afterGroupSpacing;
            // The aspect ratio includes afterGroupSpacing, so the spacing scales with the width
            // too, e.g. a natural 110x50 fitted to width 220 gives height 100.
            float aspectRatio = (optimalSize.x / optimalSize.y);
            if (size.x > 0) {
                optimalSize.x = size.x;
                optimalSize.y = optimalSize.x / aspectRatio;
            }
        }
        
        return optimalSize;
    }

    protected override void Layout()
    {
        
    }

    protected override void PassOnGUI()
    {
        Rect r = bounds;
        r.height -= afterGroupSpacing;
        // The inset is applied only while the label keeps positive width, e.g. width 100 and
        // offset 30 give a 40-wide label starting 30 in.
        if (r.width-titleOffset*2 > 0) {
            r.width -= titleOffset*2;
            r.x += titleOffset;
        }
        GUI.Label(r, caption, labelStyle);
    }
    
    protected override void PassOnPostRender()
    {
    }
}
