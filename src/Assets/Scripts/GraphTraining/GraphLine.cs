/*
 * Stores (x, y) samples for one graph line, kept in x order, and maps them to pixel coordinates
 * inside a drawing rectangle so the line can be drawn either as rotated GUI boxes or with GL lines
 * and triangle strips. AddPoint appends a sample, updates the running mean and bounding box, and
 * transforms the sample at once. Changes to axes, drawing rect, clipping mode, vertical scale or
 * minimum point distance only set flags, and the next render call recomputes the visible index
 * range and rebuilds the transformed buffer. That buffer holds committed points, (-1,-1) markers
 * that split the line, and a trailing slot that mirrors the newest sample; both renderers skip any
 * segment that touches a negative y. A legend label is laid out lazily next to the first
 * transformed point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GraphLine : GraphLineBase {
    /// <summary>
    /// Orders samples by x alone, so samples with equal x compare as 0; the BinarySearch calls in
    /// FindDataSampleIndex depend on data being sorted by this rule.
    /// </summary>
    protected struct DataSampleComparer : IComparer<DataSample> {
        int IComparer<DataSample>.Compare(DataSample x, DataSample y) {
            float difference = x.originalValue.x - y.originalValue.x;
            return difference > 0f ? 1 : difference < 0f ? -1 : 0;
        }
    }

    /// <summary>
    /// One raw sample in data units, before xAxisOffset or axis mapping, plus the color of the
    /// segment that starts at it.
    /// </summary>
    protected struct DataSample {
        public Vector2 originalValue;
        public Color color;
        public DataSample(Vector2 _originalValue) {
            this.originalValue = _originalValue;
            color = Color.clear;
        }
    }

    /// <summary>
    /// Raw samples in ascending x order; the visible range and the bounding box are computed from
    /// this list.
    /// </summary>
    protected List<DataSample> data = new List<DataSample>();

    /// <summary>
    /// Pixel coordinates relative to drawingRect's corner, with y growing upward; contains break
    /// markers at (-1,-1) and, once a point exists, a last slot that duplicates the newest
    /// transformed sample.
    /// </summary>
    protected Vector2[] transformedData;

    /// <summary>
    /// Entry i is the color of the segment from transformedData[i] to transformedData[i + 1].
    /// </summary>
    protected Color[] activeSegmentsColors;

    /// <summary>
    /// Counts used entries of transformedData, including the trailing mirror slot, so the segment
    /// count is this value minus one.
    /// </summary>
    protected int activeTransformedPointsCount;

    /// <summary>
    /// Together with axisMax this sets the data window; the defaults map x from 0 to 120 and y from
    /// 0 to 1 onto the drawing rect.
    /// </summary>
    protected Vector2 axisMin = new Vector2(0, 0);

    protected Vector2 axisMax = new Vector2(120, 1);

    /// <summary>
    /// Both indices are -1 while nothing is visible; RebuildTransformedData only walks data when
    /// the left index is at least 0.
    /// </summary>
    protected int leftMostVisiblePointIndex = -1;

    protected int rightMostVisiblePointIndex = -1;

    protected float averageYValue;

    protected float sumOfYValues;

    /// <summary>
    /// Bounding box of all samples in data units, with xAxisOffset taken off x; width and height
    /// grow as samples fall outside it.
    /// </summary>
    protected Rect dataBox = new Rect(0, 0, 0, 0);

    /// <summary>
    /// Drawing area in pixel space with y growing upward, as used with GL.LoadPixelMatrix;
    /// drawingGUIRect is the same area converted for GUI calls.
    /// </summary>
    protected Rect drawingRect = new Rect(0, 0, 0, 0);

    protected Rect drawingGUIRect = new Rect(0, 0, 0, 0);

    /// <summary>
    /// Initial capacity of data and the step by which the transformed arrays grow once they are
    /// full.
    /// </summary>
    protected int defaultCapacity = 512;

    /// <summary>
    /// Dirty flags read by the render methods, so several property changes in a row cost only one
    /// rebuild.
    /// </summary>
    protected bool rebuildTransformedData;

    protected bool calcVisiblePointRange;

    protected bool legendNeedsLayout = true;


    protected GUIStyle thickLineStyle = new GUIStyle();

    protected float vertScale = 1;

    protected float xAxisOffset = 0;

    protected bool dataPointsSorted = true;

    /// <summary>
    /// Sizes the list and arrays up front so early AddPoint calls do not reallocate.
    /// </summary>
    public GraphLine() {
        data.Capacity = defaultCapacity;
        ReallocDataArrays();
    }

    /// <summary>
    /// Previous transformed point and whether it lay outside the drawing rect; the custom clipping
    /// in AddTransformedDataPoint intersects the segment from it to the new point.
    /// </summary>
    protected bool lastLinePointClipped = true;
    protected Vector2 lastLinePoint = new Vector2(0, 0);

    public void AddPoint(Vector2 vec, Color clr) {
        DataSample dataSample = new DataSample(vec);
        dataSample.color = clr;
        // Out-of-order insertion only happens when dataPointsSorted is false and the new x is
        // below the last sample's x; otherwise the sample is appended even if its x is smaller.
        if (!dataPointsSorted && data.Count > 0 && dataSample.originalValue.x < data[data.Count - 1].originalValue.x) {
            // FindDataSampleIndex gives the index of a match or of the first larger x; the index
            // is then moved one step left, clamped at 0, and the whole buffer is marked for
            // rebuild because its order has changed.
            int insertIndex = FindDataSampleIndex(dataSample.originalValue.x);
            if (insertIndex < 1) {
                insertIndex = 0;
            } else {
                insertIndex--;
            }
            data.Insert(insertIndex, dataSample);
            rebuildTransformedData = true;
            calcVisiblePointRange = true;
        } else {
            data.Add(dataSample);
        }
        // The first sample sets the left index to 0; every later sample moves the right index to
        // the end, so with a single sample the right index stays -1 and a rebuild draws nothing.
        if (leftMostVisiblePointIndex < 0) {
            leftMostVisiblePointIndex = data.Count - 1;
        } else {
            rightMostVisiblePointIndex = data.Count - 1;
        }
        // Running mean: y values 2 and 4 give a sum of 6 and an average of 3.
        sumOfYValues += vec.y;
        averageYValue = sumOfYValues / data.Count;
        // The sample is transformed and added right away, so the line grows without a full rebuild
        // while the axes stay unchanged.
        AddTransformedDataPoint(TransformDataPoint(vec), clr);
        if (data.Count == 1) {
            // The first sample fixes the box corner but keeps the previous width and height, which
            // are 0 after construction or Reset.
            dataBox = new Rect(vec.x - xAxisOffset, vec.y, dataBox.width, dataBox.height);
        } else if (data.Count > 1) {
            // Grows the box to include the sample: a box at (1, 5, 0, 0) plus a sample at (4, 2)
            // becomes x 1, y 2, width 3, height 3.
            Rect rect = dataBox;
            vec.x -= xAxisOffset;
            if (dataBox.x + dataBox.width < vec.x) {
                rect.width += vec.x - (dataBox.x + dataBox.width);
            }
            if (dataBox.x > vec.x) {
                rect.width += dataBox.x - vec.x;
                rect.x = vec.x;
            }
            if (dataBox.y + dataBox.height < vec.y) {
                rect.height += vec.y - (dataBox.y + dataBox.height);
            }
            if (dataBox.y > vec.y) {
                rect.height += dataBox.y - vec.y;
                rect.y = vec.y;
            }
            dataBox = rect;
        }
    }

    /// <summary>
    /// Draws each segment as a GUI.Box rotated about its start; the style's background holds a line
    /// with rounded ends built by GenerateGUILineTexture.
    /// </summary>
    public void RenderUsingGUI() {
        // Lazy updates run in this order so the rebuild walks the freshly computed index range.
        if (calcVisiblePointRange) {
            CalculateVisiblePointRange();
        }
        if (rebuildTransformedData) {
            RebuildTransformedData();
        }
        if (activeTransformedPointsCount > 1) {
			Color backgroundColor = GUI.backgroundColor;
			Rect position = new Rect(0, 0, 0, lineWidth);
            // The style's left and right borders equal half the line width, so the rounded ends
            // keep their size while the middle of the box stretches to the segment length.
            thickLineStyle.border.left = lineWidth / 2;
            thickLineStyle.border.right = lineWidth / 2;
            Matrix4x4 matrix = GUI.matrix;
            for (int i = 0; i < activeTransformedPointsCount - 1; i++) {
                Color color = activeSegmentsColors[i];
                GUI.backgroundColor = color;
                // When the next point is a gap (negative y), the extra increment skips the marker
                // so the next segment starts just after it.
                if (transformedData[i + 1].y < 0f) {
                    i++;
                } else {
                    // A segment whose start has negative y, such as the first one after a gap or a
                    // point below the axis, is not drawn.
                    if (transformedData[i].y < 0f) {
                        continue;
                    }
                    float segmentLength = Vector2.Distance(transformedData[i], transformedData[i + 1]);
                    position.width = thickLineStyle.border.left + thickLineStyle.border.right + segmentLength;
                    position.x = transformedData[i].x - thickLineStyle.border.left;
                    // GUI y grows downward, so pixel y is flipped against Screen.height and the
                    // box is centered on the line vertically.
                    position.y = Screen.height - transformedData[i].y - position.height / 2f;
                    Vector2 segmentStart = new Vector2(transformedData[i].x, Screen.height - transformedData[i].y);
                    Vector2 segmentEnd = new Vector2(transformedData[i + 1].x, Screen.height - transformedData[i + 1].y);
                    float angle = 0f;
                    // The rotation is only computed when the end lies to the right of the start;
                    // otherwise the angle stays 0.
                    if (transformedData[i + 1].x - transformedData[i].x > 0f) {
                        angle = Mathf.Atan((segmentEnd.y - segmentStart.y) / (transformedData[i + 1].x - transformedData[i].x));
                        angle *= Mathf.Rad2Deg;
                    }
                    GUIUtility.RotateAroundPivot(angle, segmentStart);
                    GUI.Box(position, string.Empty, thickLineStyle);
                    // Restores the saved matrix after each box so the rotations do not build on
                    // each other.
                    GUI.matrix = matrix;
                }
            }
			GUI.backgroundColor = backgroundColor;
        }
    }

    /// <summary>
    /// Draws the transformed points in pixel space; width above 1 uses triangle strips built by
    /// CalcClippedThickSegment, otherwise plain GL.LINES pairs.
    /// </summary>
    public void RenderUsingGL() {
        if (calcVisiblePointRange) {
            CalculateVisiblePointRange();
        }
        if (rebuildTransformedData) {
            RebuildTransformedData();
        }
        GL.PushMatrix();
        GL.LoadPixelMatrix();
        Vector2 lineOffset = new Vector2(drawingRect.x, drawingRect.y);
        // In GL clipping mode the viewport is set to drawingRect, so the local coordinates are
        // used as they are and GL clips the geometry; in the other mode drawingRect's corner is
        // added to each point.
        if (glLineClippingType == GLLineClippingType.GL) {
            GL.Viewport(drawingRect);
            lineOffset.x = 0;
            lineOffset.y = 0;
        }
        if (activeTransformedPointsCount > 1) {
            if (lineWidth > 1) {
                GL.Begin(GL.TRIANGLE_STRIP);
                float thickness = lineWidth;
                // forceCap starts a new strip after a gap, so the triangle strip never bridges
                // across a break marker; the first drawn segment also closes the empty strip
                // opened above.
                bool forceCap = true;
                for (int i = 0; i < activeTransformedPointsCount - 1; i++) {
                    Vector3 from = transformedData[i];
                    Vector3 to = transformedData[i + 1];
                    if (to.y < 0f) {
                        i++;
                        forceCap = true;
                    } else if (from.y < 0f) {
                        forceCap = true;
                    } else if (forceCap) {
                        GL.End();
                        GL.Begin(GL.TRIANGLE_STRIP);
                        from.x += lineOffset.x;
                        from.y += lineOffset.y;
                        to.x += lineOffset.x;
                        to.y += lineOffset.y;
                        Vector3 pointFrom2;
                        Vector3 pointTo2;
                        // Calc.CalcThickSegment fills the second edge of the band; all four
                        // corners are then clamped to drawingRect.
                        CalcClippedThickSegment(ref from, out pointFrom2, ref to, out pointTo2, thickness);
                        Color color = activeSegmentsColors[i];
                        // A disabled line is drawn with its segment color multiplied by
                        // disabledLineTintColor.
                        GL.Color(enabled ? color : disabledLineTintColor * color);
                        GL.Vertex(pointFrom2);
                        GL.Vertex(from);
                        GL.Vertex(pointTo2);
                        GL.Vertex(to);
                        forceCap = false;
                    } else {
                        from.x += lineOffset.x;
                        from.y += lineOffset.y;
                        to.x += lineOffset.x;
                        to.y += lineOffset.y;
                        Vector3 pointFrom3;
                        Vector3 pointTo3;
                        CalcClippedThickSegment(ref from, out pointFrom3, ref to, out pointTo3, thickness);
                        Color color2 = activeSegmentsColors[i];
                        GL.Color((!enabled) ? (disabledLineTintColor * color2) : color2);
                        GL.Vertex(pointFrom3);
                        GL.Vertex(from);
                        GL.Vertex(pointTo3);
                        GL.Vertex(to);
                    }
                }
            } else {
                GL.Begin(GL.LINES);
                for (int j = 0; j < activeTransformedPointsCount - 1; j++) {
                    Vector3 lineFrom = transformedData[j];
                    Vector3 lineTo = transformedData[j + 1];
                    Color segmentColor = activeSegmentsColors[j];
                    GL.Color((!enabled) ? (disabledLineTintColor * segmentColor) : segmentColor);
                    // Same gap rule as in the thick branch: a marker ends the current piece and a
                    // negative start point skips the segment.
                    if (lineTo.y < 0f) {
                        j++;
                    } else {
                        if (lineFrom.y < 0f) {
                            continue;
                        }
                        lineFrom.x += lineOffset.x;
                        lineFrom.y += lineOffset.y;
                        lineTo.x += lineOffset.x;
                        lineTo.y += lineOffset.y;
                        GL.Vertex3(lineFrom.x, lineFrom.y, 0);
                        GL.Vertex3(lineTo.x, lineTo.y, 0);
                    }
                }
            }
            GL.End();
        }
        GL.PopMatrix();
    }

    /// <summary>
    /// Marks a rebuild only when the value really changes, since the distance filter decides which
    /// points are committed to the transformed buffer.
    /// </summary>
    public override float MinPointDistance {
        get {
            return base.MinPointDistance;
        }
        set {
            float oldDistance = minPointDistance;
            base.MinPointDistance = value;
            if (!Mathf.Approximately(minPointDistance, oldDistance)) {
                rebuildTransformedData = true;
            }
        }
    }

    public Rect DataBox {
        get {
            return dataBox;
        }
    }

    /// <summary>
    /// A negative value is stored as 0; the arrays are resized to value + 1 at once, while the
    /// list's capacity only changes on construction or Reset.
    /// </summary>
    public int DefaultCapacity {
        get {
            return defaultCapacity;
        }
        set {
            if (defaultCapacity != value) {
                if (value < 0) {
                    value = 0;
                }
                defaultCapacity = value;
                ReallocDataArrays();
            }
        }
    }

    public Rect DrawingRect {
        get {
            return drawingRect;
        }
        // The transformed coordinates depend on the rect's width and height, so any new rect
        // forces a rebuild and a new legend layout.
        set {
            drawingRect = value;
            drawingGUIRect = Calc.RectToGUI(drawingRect);
            rebuildTransformedData = true;
            legendNeedsLayout = true;
        }
    }

    public Vector2 DrawingOrigin {
        get {
            return new Vector2(drawingRect.x, drawingRect.y);
        }
        // Moves only the corner: the legend keeps its offset from the old GUI rect, and no rebuild
        // is needed because transformed points are local to the rect and depend only on its size.
        set {
            legendRect.x = value.x + (legendRect.x - drawingGUIRect.x);
            legendRect.y = value.y + (legendRect.y - drawingGUIRect.y);
            drawingRect.x = value.x;
            drawingRect.y = value.y;
            drawingGUIRect = Calc.RectToGUI(drawingRect);
        }
    }

    /// <summary>
    /// Clears samples and the derived state, but axes, xAxisOffset, vertScale and the drawing rect
    /// are kept; the arrays are cut back to the default capacity plus one.
    /// </summary>
    public void Reset() {
        data.Clear();
        sumOfYValues = 0f;
        averageYValue = 0f;
        data.Capacity = defaultCapacity;
        ReallocDataArrays();
        activeTransformedPointsCount = 0;
        dataBox = new Rect(0, 0, 0, 0);
        lastLinePointClipped = true;
        lastLinePoint = new Vector2(0, 0);
        leftMostVisiblePointIndex = -1;
        rightMostVisiblePointIndex = -1;
        legendNeedsLayout = true;
    }

    /// <summary>
    /// Array.Resize keeps existing entries, so shrinking drops only the entries past the new
    /// length.
    /// </summary>
    protected void ReallocDataArrays() {
        if (transformedData == null || transformedData.Length != defaultCapacity + 1) {
            Array.Resize(ref transformedData, defaultCapacity + 1);
        }
        if (activeSegmentsColors == null || activeSegmentsColors.Length != defaultCapacity + 1) {
            Array.Resize(ref activeSegmentsColors, defaultCapacity + 1);
        }
    }

    /// <summary>
    /// Re-transforms only the samples between the visible indices, starting with a clipped previous
    /// point at (0,0) so the custom clipping treats the first point as entering the rect.
    /// </summary>
    public void RebuildTransformedData() {
        if (transformedData != null) {
            activeTransformedPointsCount = 0;
            if (leftMostVisiblePointIndex >= 0) {
                lastLinePointClipped = true;
                lastLinePoint = new Vector2(0f, 0f);
                for (int i = leftMostVisiblePointIndex; i <= rightMostVisiblePointIndex; i++) {
                    DataSample dataSample = data[i];
                    Vector2 vec = dataSample.originalValue;
                    TransformDataPoint(ref vec);
                    AddTransformedDataPoint(vec, dataSample.color);
                }
            }
        }
        rebuildTransformedData = false;
    }

    protected Vector2 TransformDataPoint(Vector2 vec) {
        Vector2 result = vec;
        TransformDataPoint(ref result);
        return result;
    }

    /// <summary>
    /// Maps a sample into drawing-rect pixels: with axes 0..120 and 0..1, a 240x100 rect and
    /// vertScale 0.8, the sample (60, 0.5) becomes (0.5, 0.5), then y = 0.5*0.8 + 0.1 = 0.5, giving
    /// (120, 50); y = 1 would give 90.
    /// </summary>
    protected void TransformDataPoint(ref Vector2 vec) {
        // Each axis that is not pre-ranged needs axisMin and axisMax to differ on it, otherwise
        // the float division gives infinity or NaN.
        if (!preRangedY) {
            vec.y = (vec.y - axisMin.y) / (axisMax.y - axisMin.y);
        }
        if (!preRangedX) {
            vec.x = (vec.x - xAxisOffset - axisMin.x) / (axisMax.x - axisMin.x);
        }
        // vertScale squeezes only points inside the unit square toward the vertical center; points
        // outside keep their plain mapping and can land off the rect.
        if (vec.y >= 0f && vec.y <= 1f && vec.x >= 0f && vec.x <= 1f) {
            vec.y = vec.y * vertScale + (1f - vertScale) / 2f;
        }
        vec.x *= drawingRect.width;
        vec.y *= drawingRect.height;
    }

    public Vector2 AxisMin {
        get {
            return axisMin;
        }
        set {
            rebuildTransformedData = true;
            calcVisiblePointRange = true;
            axisMin = value;
        }
    }

    public Vector2 AxisMax {
        get {
            return axisMax;
        }
        set {
            rebuildTransformedData = true;
            calcVisiblePointRange = true;
            axisMax = value;
        }
    }

    /// <summary>
    /// Returns the index of a sample with exactly this x, else the index of the first larger x,
    /// else -1 when every x is smaller; this needs data sorted by x.
    /// </summary>
    private int FindDataSampleIndex(float x) {
        int result = -1;
        int searchIndex = data.BinarySearch(new DataSample(new Vector2(x, 0f)), default(DataSampleComparer));
        if (searchIndex >= 0) {
            result = searchIndex;
        } else {
            searchIndex = ~searchIndex;
            if (searchIndex < data.Count) {
                result = searchIndex;
            }
        }
        return result;
    }

    /// <summary>
    /// With data x at 0, 10, 20, 30, 40 and an axis window from 15 to 25, the searches give 2 and
    /// 3; widening by one on each side yields indices 1 to 4, so segments crossing the window edges
    /// are still built.
    /// </summary>
    public void CalculateVisiblePointRange() {
        leftMostVisiblePointIndex = FindDataSampleIndex(axisMin.x + xAxisOffset);
        rightMostVisiblePointIndex = FindDataSampleIndex(axisMax.x + xAxisOffset);
        // A window that ends past the last sample uses the last index; a window that starts past
        // the last sample leaves the left index at -1, and no points are rebuilt.
        if (rightMostVisiblePointIndex < 0) {
            rightMostVisiblePointIndex = data.Count - 1;
        } else if (rightMostVisiblePointIndex < data.Count - 1) {
            rightMostVisiblePointIndex++;
        }
        if (leftMostVisiblePointIndex > 0) {
            leftMostVisiblePointIndex--;
        }
        calcVisiblePointRange = false;
    }

    /// <summary>
    /// Same normalization as TransformDataPoint but clamped to the unit square, with vertScale
    /// always applied and no scaling to pixels.
    /// </summary>
    protected void GetRanged(ref Vector2 vec) {
        if (!preRangedY) {
            vec.y = (vec.y - axisMin.y) / (axisMax.y - axisMin.y);
        }
        if (!preRangedX) {
            vec.x = (vec.x - xAxisOffset - axisMin.x) / (axisMax.x - axisMin.x);
        }
        vec.x = Mathf.Clamp01(vec.x);
        vec.y = Mathf.Clamp01(vec.y);
        vec.y = vec.y * vertScale + (1f - vertScale) / 2f;
    }

    protected Vector2 GetRanged(Vector2 vec) {
        Vector2 result = vec;
        GetRanged(ref result);
        return result;
    }

    /// <summary>
    /// Writes into the current last slot and then grows the count; the variant with a color also
    /// copies the value into the new last slot, which keeps the trailing mirror of the newest
    /// point.
    /// </summary>
    private void InternalAddTransformedDataPoint(Vector2 vec) {
        if (transformedData.Length < activeTransformedPointsCount + 1) {
            Array.Resize(ref transformedData, activeTransformedPointsCount + defaultCapacity);
        }
        transformedData[activeTransformedPointsCount - 1] = vec;
        activeTransformedPointsCount++;
    }

    private void InternalAddTransformedDataPoint(Vector2 vec, Color clr) {
        // Growth example: with the default capacity of 512 the arrays hold 513 entries, and when
        // the count reaches 513 they grow to 513 + 512 = 1025.
        if (transformedData.Length < activeTransformedPointsCount + 1) {
            Array.Resize(ref transformedData, activeTransformedPointsCount + defaultCapacity);
        }
        if (activeSegmentsColors.Length < activeTransformedPointsCount + 1) {
            Array.Resize(ref activeSegmentsColors, activeTransformedPointsCount + defaultCapacity);
        }
        transformedData[activeTransformedPointsCount - 1] = vec;
        activeSegmentsColors[activeTransformedPointsCount - 1] = clr;
        activeTransformedPointsCount++;
        transformedData[activeTransformedPointsCount - 1] = vec;
    }

    /// <summary>
    /// Adds one transformed point, applying either custom clipping against the local rect or the
    /// minimum-distance filter, and may insert a (-1,-1) break marker before it.
    /// </summary>
    protected void AddTransformedDataPoint(Vector2 vec, Color clr) {
        bool addPoint = true;
        bool clipped = vec.x < 0f || vec.x > drawingRect.width || vec.y < 0f || vec.y > drawingRect.height;
        Rect clipRect = this.drawingRect;
        clipRect.x = 0;
        clipRect.y = 0;
        Vector2 point = vec;
        bool breakLine = false;
        // Custom clipping works only when this or the previous point lies outside the rect: two
        // hits mean the segment crosses the rect, and the hits are sorted by x into an entry and
        // an exit with a break before them; one hit adds the crossing point, with a break only
        // when entering. In this branch the distance filter is not applied.
        if (activeTransformedPointsCount > 0 && glLineClippingType == GLLineClippingType.Custom && (clipped || lastLinePointClipped)) {
            Vector2 intersection1;
            Vector2 intersection2;
            int intersections = Calc.CheckSegmentIntersectsWithRect(lastLinePoint, vec, clipRect, out intersection1, out intersection2);
            if (intersections > 1) {
                if (intersection1.x > intersection2.x) {
                    point = intersection2;
                    vec = intersection1;
                } else {
                    point = intersection1;
                    vec = intersection2;
                }
                breakLine = true;
            } else if (intersections > 0) {
                point = intersection1;
                breakLine = (!clipped && lastLinePointClipped);
            } else {
                // A segment that misses the rect adds nothing, but lastLinePoint still moves on to
                // this point.
                addPoint = false;
            }
        } else if (activeTransformedPointsCount == 0) {
            transformedData[activeTransformedPointsCount] = vec;
            activeTransformedPointsCount++;
            legendNeedsLayout = true;
        } else {
            // The trailing slot is overwritten with the newest point before filtering, so the line
            // always reaches the latest sample even when it is too close to the last committed one
            // to be kept.
            transformedData[activeTransformedPointsCount - 1] = vec;
            if (activeTransformedPointsCount > 1) {
                float distance = Vector2.Distance(vec, transformedData[activeTransformedPointsCount - 2]);
                if (distance < minPointDistance) {
                    addPoint = false;
                } else if (activeTransformedPointsCount == 2) {
                    Vector2 lineIntersection1;
                    Vector2 lineIntersection2;
                    int lineIntersections = Calc.CheckLineIntersectsWithRect(transformedData[activeTransformedPointsCount - 2], vec, clipRect, out lineIntersection1, out lineIntersection2);
                    if (lineIntersections > 0) {
                        if (lineIntersections > 1 && lineIntersection1.x > lineIntersection2.x) {
                            point = lineIntersection2;
                        } else {
                            point = lineIntersection1;
                        }
                        breakLine = true;
                    }
                }
            }
        }
        if (breakLine) {
            InternalAddTransformedDataPoint(new Vector2(-1f, -1f));
        }
        if (addPoint) {
            InternalAddTransformedDataPoint(point, clr);
        }
        if (breakLine) {
            InternalAddTransformedDataPoint(vec, clr);
        }
        // Keeps this point, or the exit point after a double hit, for clipping the next segment.
        lastLinePointClipped = clipped;
        lastLinePoint = vec;
    }

    public GUIStyle ThickLineStyle {
        get {
            return thickLineStyle;
        }
        private set {
        }
    }

    /// <summary>
    /// Builds a texture lineWidth high and 16 + lineWidth wide: a white band between the half-width
    /// columns and rounded ends drawn row by row from circle chords of radius lineWidth / 2.
    /// </summary>
    protected void GenerateGUILineTexture() {
        int textureWidth = 16 + lineWidth;
        if (thickLineStyle.normal.background == null) {
            thickLineStyle.normal.background = new Texture2D(textureWidth, lineWidth, TextureFormat.ARGB32, false);
        } else if (thickLineStyle.normal.background.height != lineWidth) {
            thickLineStyle.normal.background.Resize(textureWidth, lineWidth, TextureFormat.ARGB32, false);
        }
        Color[] pixels = new Color[thickLineStyle.normal.background.width * thickLineStyle.normal.background.height];
        int halfWidth = lineWidth / 2;
        for (int i = 0; i < pixels.Length; i++) {
            int column = i % textureWidth;
            if (column >= halfWidth && column <= textureWidth - halfWidth) {
                pixels[i] = Color.white;
            } else {
                pixels[i] = Color.clear;
            }
        }
        float radius = halfWidth;
        // With lineWidth 8, half width 4 and texture width 24, row 2 has offset -2, chord sqrt(12)
        // ≈ 3.46 and cap start 1, so columns 4, 3, 2 and 20, 21, 22 turn white; row 0 has chord 0
        // and gets no cap pixels.
        for (int j = 0; j < lineWidth; j++) {
            float offset = j - radius;
            float chord = Mathf.Sqrt(radius * radius - offset * offset);
            int capStart = Mathf.CeilToInt(radius - chord);
            for (int k = 0; k < halfWidth - capStart; k++) {
                pixels[j * textureWidth + halfWidth - k] = Color.white;
                pixels[j * textureWidth + textureWidth - halfWidth + k] = Color.white;
            }
        }
        thickLineStyle.normal.background.SetPixels(pixels);
        thickLineStyle.normal.background.Apply();
    }

    /// <summary>
    /// The GUI texture depends on the width, so it is rebuilt only when the width changes in GUI
    /// mode.
    /// </summary>
    public override int LineWidth {
        get {
            return base.LineWidth;
        }
        set {
            int oldWidth = lineWidth;
            base.LineWidth = value;
            if (oldWidth != lineWidth && renderMode == RenderMode.GUI) {
                GenerateGUILineTexture();
            }
        }
    }

    /// <summary>
    /// Switching into GUI mode builds the texture, since it is not kept up to date in other modes.
    /// </summary>
    public override RenderMode LineRenderMode {
        get {
            return base.LineRenderMode;
        }
        set {
            RenderMode oldRenderMode = this.renderMode;
            base.LineRenderMode = value;
            if (oldRenderMode != this.renderMode && this.renderMode == RenderMode.GUI) {
                GenerateGUILineTexture();
            }
        }
    }

    /// <summary>
    /// Changing the clipping type changes how points are clipped and whether break markers are
    /// inserted, so the buffer is rebuilt.
    /// </summary>
    public override GLLineClippingType GLLineClippingMode {
        get {
            return base.GLLineClippingMode;
        }
        set {
            GLLineClippingType oldClippingType = glLineClippingType;
            base.GLLineClippingMode = value;
            if (oldClippingType != glLineClippingType) {
                rebuildTransformedData = true;
            }
        }
    }

    public float VertScale {
        get {
            return vertScale;
        }
        set {
            if (!Mathf.Approximately(vertScale, value)) {
                vertScale = value;
                rebuildTransformedData = true;
            }
        }
    }

    public float AverageYValue {
        get {
            return averageYValue;
        }
        private set {
        }
    }

    /// <summary>
    /// Clamps each of the four band corners to drawingRect separately, one coordinate at a time, so
    /// parts of the band outside the rect are pressed onto its edges.
    /// </summary>
    protected void CalcClippedThickSegment(ref Vector3 pointFrom, out Vector3 pointFrom2, ref Vector3 pointTo, out Vector3 pointTo2, float thickness) {
        Calc.CalcThickSegment(ref pointFrom, out pointFrom2, ref pointTo, out pointTo2, thickness);
        if (pointFrom.x < drawingRect.x) {
            pointFrom.x = drawingRect.x;
        }
        if (pointFrom.y < drawingRect.y) {
            pointFrom.y = drawingRect.y;
        }
        if (pointFrom.x > drawingRect.x + drawingRect.width) {
            pointFrom.x = drawingRect.x + drawingRect.width;
        }
        if (pointFrom.y > drawingRect.y + drawingRect.height) {
            pointFrom.y = drawingRect.y + drawingRect.height;
        }
        if (pointFrom2.x < drawingRect.x) {
            pointFrom2.x = drawingRect.x;
        }
        if (pointFrom2.y < drawingRect.y) {
            pointFrom2.y = drawingRect.y;
        }
        if (pointFrom2.x > drawingRect.x + drawingRect.width) {
            pointFrom2.x = drawingRect.x + drawingRect.width;
        }
        if (pointFrom2.y > drawingRect.y + drawingRect.height) {
            pointFrom2.y = drawingRect.y + drawingRect.height;
        }
        if (pointTo.x < drawingRect.x) {
            pointTo.x = drawingRect.x;
        }
        if (pointTo.y < drawingRect.y) {
            pointTo.y = drawingRect.y;
        }
        if (pointTo.x > drawingRect.x + drawingRect.width) {
            pointTo.x = drawingRect.x + drawingRect.width;
        }
        if (pointTo.y > drawingRect.y + drawingRect.height) {
            pointTo.y = drawingRect.y + drawingRect.height;
        }
        if (pointTo2.x < drawingRect.x) {
            pointTo2.x = drawingRect.x;
        }
        if (pointTo2.y < drawingRect.y) {
            pointTo2.y = drawingRect.y;
        }
        if (pointTo2.x > drawingRect.x + drawingRect.width) {
            pointTo2.x = drawingRect.x + drawingRect.width;
        }
        if (pointTo2.y > drawingRect.y + drawingRect.height) {
            pointTo2.y = drawingRect.y + drawingRect.height;
        }
    }

    public int GetDataSampleCount() {
        return data.Count;
    }

    /// <summary>
    /// An index at or past the end returns the zero vector.
    /// </summary>
    public Vector2 GetDataSampleOriginalValue(int index) {
        return (index >= data.Count) ? new Vector2(0, 0) : data[index].originalValue;
    }

    /// <summary>
    /// Layout is redone only when the text changes; the same holds for the font size below.
    /// </summary>
    public override string Legend {
        get {
            return base.Legend;
        }
        set {
            string oldLegend = legend;
            base.Legend = value;
            if (oldLegend != legend) {
                legendNeedsLayout = true;
            }
        }
    }

    public override int LegendFontSize {
        get {
            return base.LegendFontSize;
        }
        set {
            int oldFontSize = LegendFontSize;
            base.LegendFontSize = value;
            if (oldFontSize != LegendFontSize) {
                legendNeedsLayout = true;
            }
        }
    }

    /// <summary>
    /// An empty legend keeps height 0, which stops DrawLegend from drawing it; without any
    /// transformed points the label sits at the left edge, centered vertically.
    /// </summary>
    protected void LayoutLegend() {
        legendRect.height = 0f;
        if (legend != string.Empty) {
            Vector2 legendSize = legendStyle.CalcSize(new GUIContent(legend));
            legendRect.width = legendSize.x;
            legendRect.height = legendSize.y;
            legendRect.x = 0f;
            legendRect.y = drawingGUIRect.height / 2f - legendRect.height / 2f;
            if (activeTransformedPointsCount > 0 && transformedData != null) {
                Vector2 anchor = transformedData[0];
                // Converts the first point to coordinates local to the GUI group: flip pixel y
                // against Screen.height and subtract the group's top.
                anchor.y = Screen.height - (drawingRect.y + anchor.y) - drawingGUIRect.y;
                bool placeRight = true;
                // Prefers the area above-left of the anchor, then below-left, then the right side:
                // an anchor at (100, 50) with a 60x20 label puts it at (40, 30).
                if (anchor.x - legendRect.width >= 0f) {
                    placeRight = false;
                    if (anchor.y - legendRect.height >= 0f) {
                        legendRect.x = anchor.x - legendRect.width;
                        legendRect.y = anchor.y - legendRect.height;
                    } else if (anchor.y + legendRect.height <= drawingGUIRect.height) {
                        legendRect.x = anchor.x - legendRect.width;
                        legendRect.y = anchor.y + legendRect.height;
                    } else {
                        placeRight = true;
                    }
                }
                if (placeRight) {
                    legendRect.x = anchor.x;
                    if (anchor.y - legendRect.height >= 0f) {
                        legendRect.y = anchor.y - legendRect.height;
                    } else {
                        legendRect.y = anchor.y + legendRect.height;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lays out only when a change has marked it, then draws inside a group at drawingGUIRect, so
    /// legendRect is relative to the drawing area.
    /// </summary>
    public virtual void DrawLegend() {
        if (legendNeedsLayout) {
            LayoutLegend();
            legendNeedsLayout = false;
        }
        GUI.BeginGroup(drawingGUIRect);
        if (legendRect.height > 0f) {
            GUI.Label(legendRect, legend, legendStyle);
        }
        GUI.EndGroup();
    }
}
