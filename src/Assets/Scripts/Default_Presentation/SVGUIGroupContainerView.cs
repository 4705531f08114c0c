/*
 * Lays out groups of GUI elements as a grid under an optional title inside an immediate-mode
 * scroll view, and passes each element's Active or Hover state to callbacks. Mutators only set
 * guiNeedsLayout; PassOnGUI or the Bounds getter later reads scroll bar sizes from GUI.skin and
 * runs Layout. Layout measures the largest element, picks a column count, sizes the scroll content
 * and gives every group header and element a Frame in content coordinates. It then shrinks and
 * centers the title and viewport inside frame when the content is smaller, and GetVisibleRect and
 * GetVisibleScreenRect clip element frames against that scroll state.
 */
using UnityEngine;
using System.Collections;

public class SVGUIGroupContainerView {
	/// <summary>
	/// Vertical gap in pixels between the bottom of the title and the top of the scroll viewport.
	/// </summary>
	protected static readonly float contentSpacing = 15;
	/// <summary>
	/// Fraction of frame width used for all four title paddings; a 400 px wide frame gives
	/// (int)(0.015 * 400) = 6 px.
	/// </summary>
	protected static readonly float titlePaddingPercent = 0.015f;
	/// <summary>
	/// Picks the title font resource and is the starting size when a non-wrapped title is fitted in
	/// AdjustTitleRect.
	/// </summary>
	protected static readonly int originalTitleFontSize = 22;
	protected ElementStateDelegate elementSelectionCallback = null;
	protected ElementStateDelegate elementHoverCallback = null;
	protected Font originalTitleFont = null;
	protected Rect frame = new Rect(0,0,0,0);
	/// <summary>
	/// Scroll content rect; Layout sets its width and height, and its x and y stay 0, so all group
	/// and element frames are relative to the content origin.
	/// </summary>
	protected Rect bounds = new Rect(0,0,0,0);
	/// <summary>
	/// On-screen viewport of the scroll view, in the same coordinates as frame.
	/// </summary>
	protected Rect scrollViewRect = new Rect(0,0,0,0);
	protected Rect titleRect = new Rect(0,0,0,0);
	/// <summary>
	/// Area from the title's top-left corner down to the viewport's bottom, returned by Bounds.
	/// </summary>
	protected Rect controlBounds = new Rect(0,0,0,0);
	protected Vector2 interElementSpacing = new Vector2(0, 0);
	protected Vector2 scrollPosition = new Vector2(0,0);
	/// <summary>
	/// Copies of the skin sizes that Layout zeroes on an axis without a scroll bar, so hit testing
	/// and clipping only exclude bars that are shown.
	/// </summary>
	protected Vector2 horizontalScrollBarSize;
	protected Vector2 verticalScrollBarSize;
	protected ArrayList containedElements = new ArrayList();
	protected string title = string.Empty;
	protected GUIStyle titleStyle = new GUIStyle();
	/// <summary>
	/// Dirty flag set by every geometry-affecting mutator and cleared only after Layout has run.
	/// </summary>
	protected bool guiNeedsLayout = true;
	protected bool allowHorizontalScrolling = true;
	/// <summary>
	/// Zero means no column limit.
	/// </summary>
	protected int maxColumnCount;
	protected ArrayList containedGroups = new ArrayList();
	
	protected Vector2 targetSize = new Vector2(400,300);
	protected bool useTargetSize = false;
	/// <summary>
	/// Extra vertical gap in pixels between consecutive groups.
	/// </summary>
	protected int groupVertInterSpacing = 50;
	
	#region GUISkin parameters
	/// <summary>
	/// Captured from GUI.skin just before Layout runs, so Layout itself never reads the skin.
	/// </summary>
	protected Vector2 GUISkinHorizontalScrollBarSize;
	protected Vector2 GUISkinVerticalScrollBarSize;
	#endregion
	
	#region Public methods
	/// <summary>
	/// Sets up the title style with the title_bg texture, overflow clipping, left-middle white text
	/// and the loaded title font, and also stores the target size settings.
	/// </summary>
	public SVGUIGroupContainerView(bool _useTargetSize, Vector2 _targetSize) {
		targetSize = _targetSize;
		useTargetSize = _useTargetSize;
		titleStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");
		titleStyle.clipping = TextClipping.Overflow;
		titleStyle.alignment = TextAnchor.MiddleLeft;
		originalTitleFont = (Font)Resources.Load("Fonts/DIN " + originalTitleFontSize);
		titleStyle.font = originalTitleFont;
		titleStyle.normal.textColor = Color.white;
		titleStyle.border.left = 1;
		titleStyle.border.right = 1;
	}
	
	/// <summary>
	/// Same title style setup, leaving targetSize at 400x300 and useTargetSize false.
	/// </summary>
	public SVGUIGroupContainerView() {
		titleStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");
		titleStyle.clipping = TextClipping.Overflow;
		titleStyle.alignment = TextAnchor.MiddleLeft;
		originalTitleFont = (Font)Resources.Load("Fonts/DIN " + originalTitleFontSize);
		titleStyle.font = originalTitleFont;
		titleStyle.normal.textColor = Color.white;
		titleStyle.border.left = 1;
		titleStyle.border.right = 1;
	}
	
	public void AddElement(SVGUIElement element) {
		containedElements.Add(element);
		guiNeedsLayout = true;
	}
	
	public void AddElements(SVGUIElement[] elements) {
		containedElements.AddRange(elements);
		guiNeedsLayout = true;
	}
	
	public void AddGroup(SVGUIElementGroup _group) {
		containedGroups.Add(_group);
		guiNeedsLayout = true;
	}
	
	/// <summary>
	/// A null array adds nothing but still forces a relayout.
	/// </summary>
	public void AddGroups(SVGUIElementGroup[] _groups) {
		if(_groups != null) {
			containedGroups.AddRange(_groups);
		}
		guiNeedsLayout = true;
	}
	
	public void RemoveAll() {
		containedElements.Clear();
		guiNeedsLayout = true;
	}
	
	/// <summary>
	/// Must run inside OnGUI because it reads GUI.skin and Event.current; it lays out if dirty,
	/// draws the title only when AdjustTitleRect gave it height, then draws each group header and
	/// its elements inside the scroll view.
	/// </summary>
	public void PassOnGUI() {
		if(guiNeedsLayout) {
			GUISkinHorizontalScrollBarSize = new Vector2(GUI.skin.horizontalScrollbar.fixedWidth, GUI.skin.horizontalScrollbar.fixedHeight);
			GUISkinVerticalScrollBarSize = new Vector2(GUI.skin.verticalScrollbar.fixedWidth, GUI.skin.verticalScrollbar.fixedHeight);
			Layout();
			guiNeedsLayout = false;
		}
		if(titleRect.height > 0) {
			GUI.Label(titleRect, title, titleStyle);
		}
		
		// Save off the current mouse position to hand back
		Vector2 currentMousePosition = Event.current.mousePosition;

		// The mouse position needs to be in relative to the visible scroll rect
		// We check if the mouse was over the scroll bars and if so move it off the visible area.
		bool disableMouseHitTesting = currentMousePosition.x < scrollViewRect.x 
								   || currentMousePosition.x > scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x
								   || currentMousePosition.y < scrollViewRect.y
								   || currentMousePosition.y > scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
		// BeginScrollView returns the updated scroll offset, which the two visible-rect methods
		// also read.
		scrollPosition = GUI.BeginScrollView(scrollViewRect, 
			scrollPosition, bounds);
		
		// Save off the current mouse position to hand back
		currentMousePosition = Event.current.mousePosition;
		// Holds the last element that reported Hover in this pass, or null if none did.
		SVGUIElement hoverElement = null;
		SVGUIElement[] groupElements;
		for(int j=0; j < containedGroups.Count; j++) {
			groupElements = ((SVGUIElementGroup)containedGroups[j]).GetAllItems();
			((SVGUIElementGroup)containedGroups[j]).OnGUI();
			for(int i=0; i < groupElements.Length; i++) {
				SVGUIElement element = groupElements[i];
				// The mouse position needs to be in relative to the visible scroll rect
				// We check if the mouse was over the scroll bars and if so move it off the visible area.
				if(disableMouseHitTesting) {
					// bounds.x and bounds.y are 0, so this moves the pointer to (-1, -1) in
					// content space, outside every element frame; a pointer outside the viewport
					// or over a scroll bar therefore neither hovers nor selects.
					Event.current.mousePosition = new Vector2(bounds.x-1, bounds.y-1);
				}
				SVGUIElement.State result = element.OnGUI();
				if(result == SVGUIElement.State.Active) {
					if(elementSelectionCallback != null) {
						elementSelectionCallback(element);
					}
				}
				else if(result == SVGUIElement.State.Hover) {
					if(elementHoverCallback != null) {
						elementHoverCallback(element);
					}
					hoverElement = element;
				}
			}
		}
		// Sends null to the hover callback when no element is hovered, so listeners can clear
		// their hover state.
		if(hoverElement == null && elementHoverCallback != null)
			elementHoverCallback(hoverElement);
		
		// Hand back the mouse position
		if(disableMouseHitTesting) {
			// Restores the content-relative position saved after BeginScrollView before
			// EndScrollView switches back to outer coordinates.
			Event.current.mousePosition = currentMousePosition;
		}
			
		GUI.EndScrollView();
	}
	
	/// <summary>
	/// Receives the element whose state was reported; the hover callback can receive null.
	/// </summary>
	public delegate void ElementStateDelegate(SVGUIElement element);
	
	public Rect Frame {
		get {
			return frame;
		}
		
		// The frame is rounded through Calc.RoundRectParameters before the relayout.
		set {
			frame = value;
			Calc.RoundRectParameters(ref frame);
			guiNeedsLayout = true;
		}
	}
	
	public Vector2 Position {
		get {
			return new Vector2(titleRect.x, titleRect.y);
		}
		
		// Moves the computed rects by the offset from frame's old origin without a relayout; child
		// frames are content-relative and need no change. The getter reports titleRect's origin,
		// which differs from frame's origin once Layout has centered the title.
		set {
			float dx = value.x - frame.x;
			float dy = value.y - frame.y;
			scrollViewRect.y += dy;
			scrollViewRect.x += dx;
			titleRect.y += dy;
			titleRect.x += dx;
			frame.y += dy;
			frame.x += dx;
			controlBounds.x += dx;
			controlBounds.y += dy;
		}
	}
	
	/// <summary>
	/// Reading this when dirty runs Layout and touches GUI.skin, so it belongs in GUI code.
	/// </summary>
	public Rect Bounds {
		get {
			if(guiNeedsLayout) {
				GUISkinHorizontalScrollBarSize = new Vector2(GUI.skin.horizontalScrollbar.fixedWidth, GUI.skin.horizontalScrollbar.fixedHeight);
				GUISkinVerticalScrollBarSize = new Vector2(GUI.skin.verticalScrollbar.fixedWidth, GUI.skin.verticalScrollbar.fixedHeight);
				Layout();
				guiNeedsLayout = false;
			}
			return controlBounds;
		}
		
		private set {}
	}
	
	public ElementStateDelegate ElementSelectionCallback {
		get {
			return elementSelectionCallback;
		}
		set {
			elementSelectionCallback = value;
		}
	}
	
	public ElementStateDelegate ElementHoverCallback {
		get {
			return elementHoverCallback;
		}
		set {
			elementHoverCallback = value;
		}
	}
	
	public Vector2 InterElementSpacing {
		get {
			return interElementSpacing;
		}
		set {
			interElementSpacing = value;
			guiNeedsLayout = true;
		}
	}
	
	public int MaxColumnCount {
		get {
			return maxColumnCount;
		}
			
		// Negative values are stored as 0 (no limit), and assigning the current value skips the
		// relayout.
		set {
			if(maxColumnCount != value) {
				maxColumnCount = Mathf.Max(value, 0);
				guiNeedsLayout = true;		
			}	
		}
	}
	
	public int GroupVertInterSpacing {
		get {
			return groupVertInterSpacing;
		}
		set {
			groupVertInterSpacing = value;
			guiNeedsLayout = true;
		}
	}
	#endregion
	
	#region Protected methods
	/// <summary>
	/// Recomputes every rect from frame, the groups and the spacing in a fixed order: element size,
	/// title and viewport, column count, content size, item frames, scroll bar pruning, centering,
	/// and finally controlBounds.
	/// </summary>
	protected void Layout() {	
		// Starts from the full skin sizes because later steps zero an axis that turns out not to
		// need a bar.
		horizontalScrollBarSize = GUISkinHorizontalScrollBarSize;
		verticalScrollBarSize = GUISkinVerticalScrollBarSize;
		
		// Initialize to 0
		bounds.width = 0;
		bounds.height = 0;
		
		// Calculate size of optimal element
		Vector2 elementSizeThatFits = new Vector2(0,0);
		Vector2 optimalElementSize = elementSizeThatFits;
		// With a column limit and no horizontal scrolling, elements are asked to fit an equal
		// share of the width; a 400 px frame with 10 px spacing and 3 columns gives (400 - 20) / 3
		// ≈ 126.7 px.
		if(maxColumnCount > 0 && !allowHorizontalScrolling) {
			optimalElementSize.x = (frame.width - (interElementSpacing.x) * (maxColumnCount-1))/maxColumnCount;
			optimalElementSize = GetOptimalElementSizeThatFits(optimalElementSize);
		}
		else {
			optimalElementSize = GetOptimalElementSizeThatFits(elementSizeThatFits);
		}
		
		// Set up title
		titleRect = frame;
		titleRect.height = 0;
		// All four paddings share the left value, which is derived from frame width.
		titleStyle.padding.left = (int)(titlePaddingPercent * frame.width);
		titleStyle.padding.right = titleStyle.padding.left;
		titleStyle.padding.top = titleStyle.padding.left;
		titleStyle.padding.bottom = titleStyle.padding.left;
		// Set up view
		scrollViewRect = frame;
		// Sets titleRect.height from the title text; an empty title keeps height 0, so the
		// viewport starts at the frame's top.
		AdjustTitleRect();
		if(titleRect.height > 0) {
			scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
		}
		else {
			scrollViewRect.y = titleRect.y;
		}
		// The viewport fills the space from its top to the bottom of frame.
		scrollViewRect.height = frame.y + frame.height - scrollViewRect.y;
		
		int columnCount = 0;
		float tmpCount = 0;
		// Determine column count and recalc optimalElementSize if needed
		if(optimalElementSize.x > 0) {
	    	// An element wider than frame without horizontal scrolling gets one column and is
	    	// measured again at frame width.
	    	if(optimalElementSize.x > frame.width && !allowHorizontalScrolling) {
				columnCount = 1;
				tmpCount = 1f;
				optimalElementSize = GetOptimalElementSizeThatFits(new Vector2(frame.width, 0));
			}
			else {
				// For example, a 400 px frame, 120 px elements and 10 px spacing give 400 / 130 ≈
				// 3.08, so 3 columns without horizontal scrolling, or 4 with it, which makes the
				// content overflow and scroll.
				tmpCount = frame.width/(optimalElementSize.x + interElementSpacing.x);
				columnCount = allowHorizontalScrolling ? Mathf.CeilToInt(tmpCount) : Mathf.FloorToInt(tmpCount);
				if(maxColumnCount > 0 && columnCount > maxColumnCount) {
					columnCount = maxColumnCount;
				}
			}
		}
		
		// columnCount stays 0 when there are no groups or every element reports zero width, which
		// leaves bounds empty.
		if(columnCount > 0) {
			// Determine bounds variables (not including scroll bars)
			bounds.width = columnCount * optimalElementSize.x + (columnCount-1) * interElementSpacing.x;
			bounds.height = 0;
			int totalRows;
			int firstElementHeight = 0;
			Vector2 sizeThatFits;
			foreach(SVGUIElementGroup grp in containedGroups) {
				if(bounds.height > 0) {
					bounds.height += groupVertInterSpacing;
				}
				// need to add in row for the header
				totalRows = (grp.GetItemCount() / columnCount) + (((grp.GetItemCount() % columnCount) > 0) ? 1 : 0);
				sizeThatFits = grp.GetSizeThatFits(new Vector2(0,0));
				
				// Rows plus gaps between rows, one more gap below the header, plus the header
				// height; 3 rows of 50 px with 10 px spacing and a 30 px header give 150 + 20 + 10
				// + 30 = 210.
				int y = (int)((totalRows * optimalElementSize.y) + (totalRows - 1) * interElementSpacing.y + interElementSpacing.y + sizeThatFits.y);
				bounds.height += y;
				if(firstElementHeight == 0) 
					firstElementHeight = (int)sizeThatFits.y;
			}
			
			// When the content will scroll vertically and horizontal scrolling is off, columns are
			// refitted into the viewport width minus the vertical bar and 1 px, and the height is
			// recomputed the same way.
			if(!allowHorizontalScrolling && bounds.height > scrollViewRect.height) {
				if(optimalElementSize.x > scrollViewRect.width - verticalScrollBarSize.x - 1) {
					columnCount = 1;
					tmpCount = 1f;
					optimalElementSize = GetOptimalElementSizeThatFits(new Vector2(scrollViewRect.width - verticalScrollBarSize.x - 1, 0));
				}
				else {
					tmpCount = (scrollViewRect.width - verticalScrollBarSize.x - 1)/(optimalElementSize.x + interElementSpacing.x);
					columnCount = Mathf.FloorToInt(tmpCount);
					if(maxColumnCount > 0 && columnCount > maxColumnCount) {
						columnCount = maxColumnCount;
					}
				}
					
				// Determine bounds variables (not including scroll bars)
				bounds.width = columnCount * optimalElementSize.x + (columnCount-1) * interElementSpacing.x;
				bounds.height = 0;
				
				foreach(SVGUIElementGroup grp in containedGroups) {
					if(bounds.height > 0) {
						bounds.height += groupVertInterSpacing;
					}
				
					// need to add in row for the header
					totalRows = (grp.GetItemCount() / columnCount) + (((grp.GetItemCount() % columnCount) > 0) ? 1 : 0);
					sizeThatFits = grp.GetSizeThatFits(new Vector2(0,0));
				
					int y = (int)((totalRows * optimalElementSize.y) + (totalRows - 1) * interElementSpacing.y + interElementSpacing.y + sizeThatFits.y);
					bounds.height += y;
				}
			}
			
			// Set rects to start rendering 
			Rect itemRect = new Rect(bounds.x, bounds.y, optimalElementSize.x, optimalElementSize.y);
			Debug.Log(itemRect);
			Vector2 groupDrawPos = new Vector2(bounds.x, bounds.y);
			Debug.Log(groupDrawPos);
			
			
			foreach(SVGUIElementGroup grp in containedGroups) {
				SVGUIElement[] elements = grp.GetAllItems();
				Vector2 sz = grp.GetSizeThatFits(new Vector2(0, 0));
				// Each group header spans the full content width at its own height, and its items
				// start one vertical spacing below it.
				grp.Frame = new Rect(groupDrawPos.x, groupDrawPos.y, bounds.width, sz.y);
				itemRect.y += grp.Frame.height + interElementSpacing.y;					//add group header
				groupDrawPos.y += grp.Frame.height + interElementSpacing.y;				//next draw position
			
				itemRect.x = bounds.x;
				bool needsHeightAdjust = false;
				// Items run left to right; when the next slot's right edge would pass the content
				// width, both cursors wrap to a new row.
				foreach(SVGUIElement element in elements) {
					element.Frame = itemRect;
					itemRect.x += optimalElementSize.x + interElementSpacing.x;
					needsHeightAdjust = false;
					if(itemRect.x + itemRect.width > bounds.x + bounds.width) {
						itemRect.x = bounds.x;
						itemRect.y += interElementSpacing.y + itemRect.height;
						groupDrawPos.y += interElementSpacing.y + itemRect.height;
						needsHeightAdjust = true;
					}
				}
				
				// needsHeightAdjust is true only when the last item wrapped, so the cursor is
				// already a row lower and only the difference to the group spacing is added; both
				// paths advance row height plus groupVertInterSpacing past the last row's top. An
				// empty group still advances by one row height.
				if(!needsHeightAdjust) {
					groupDrawPos.y += itemRect.height + groupVertInterSpacing;
					itemRect.y += itemRect.height + groupVertInterSpacing;
				}
				else {
					groupDrawPos.y += (groupVertInterSpacing - interElementSpacing.y);
					itemRect.y += (groupVertInterSpacing - interElementSpacing.y);
				}
			}
		}
		
		// Correct scroll bar stuff
		if(bounds.width <= scrollViewRect.width) {	
			// Horizontal scroll bar not needed
			horizontalScrollBarSize.y = 0;
		}
		else if(bounds.height < scrollViewRect.height - horizontalScrollBarSize.y) {
			// Vertical scroll bar not needed
			verticalScrollBarSize.x = 0;
		}
		
		// With the block above, a bar is zeroed when the content fits along its axis, or when the
		// other bar is needed but the content still fits in the space that bar leaves.
		if(bounds.height <= scrollViewRect.height) {
			// Vertical scroll bar not needed
			verticalScrollBarSize.x = 0;
		}
		else if(bounds.width < scrollViewRect.width - verticalScrollBarSize.x) {
			// Horizontal scroll bar not needed
			horizontalScrollBarSize.y = 0;
		}
		
		// Narrow content shrinks the viewport and title to content width plus the vertical bar
		// plus 1 and centers them; frame x 0, width 400, content 300 and bar 15 give width 316 at
		// x = floor(200 - 158) = 42. The title is measured again at the new width, so the viewport
		// top is recomputed.
		if(bounds.width < scrollViewRect.width - verticalScrollBarSize.x) {
			// Horizontal scroll bar not needed
			horizontalScrollBarSize.y = 0;
			
			float computedWidth = bounds.width + verticalScrollBarSize.x + 1;
			float newX = Mathf.Floor(frame.x + frame.width/2 - computedWidth/2);
			titleRect.x = newX;
			scrollViewRect.x = newX;
			scrollViewRect.width = computedWidth;
			titleRect.width = computedWidth;
			AdjustTitleRect();
			
			if(titleRect.height > 0) {
				scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
			}
			else {
				scrollViewRect.y = titleRect.y;
			}
			scrollViewRect.height = frame.y + frame.height - scrollViewRect.y;
		}
			
		
		// Short content sets the viewport to content height plus the bar plus 1 and centers title
		// and viewport vertically; frame height 600, content 200, no bar and a 40 px title give
		// 201 + 40 + 15 = 256, so newY = floor(300 - 128) = 172.
		if(bounds.height < scrollViewRect.height - horizontalScrollBarSize.y) {
			// Vertical scroll bar not needed
			float computedHeight = bounds.height + horizontalScrollBarSize.y + 1;
			float contentHeight = computedHeight + titleRect.height + contentSpacing;
			float newY = Mathf.Floor(frame.y + frame.height/2 - contentHeight/2);
			titleRect.y = newY;
			if(titleRect.height > 0) {
				scrollViewRect.y = titleRect.y + titleRect.height + contentSpacing;
			}
			else {
				scrollViewRect.y = titleRect.y;
			}
			scrollViewRect.height = computedHeight;
		}
		
		// Now calculate the optional/selectible bounds of the whole control
		controlBounds = titleRect;
		controlBounds.height = (scrollViewRect.y + scrollViewRect.height) - controlBounds.y;
	}
			
	
	public string Title {
		get {
			return title;
		}
		
		set {
			title = value;
			guiNeedsLayout = true;
		}
	}
	
	public bool WordWrapTitle {
		get {
			return titleStyle.wordWrap;
		}
		
		set {
			titleStyle.wordWrap = value;
			guiNeedsLayout = true;
		}
	}
	
	/// <summary>
	/// Converts the element frame to screen space by adding the viewport origin and subtracting the
	/// scroll offset, then clamps each edge to the viewport minus visible bars. With viewport x 50
	/// and width 200, bar 15, element x 300 and width 100, and scroll 250, the result spans 100 to
	/// 200. An element scrolled fully out gives zero width or height at the nearer edge.
	/// </summary>
	public Rect GetVisibleScreenRect(SVGUIElement element) {
		Rect result = element.Frame;
		Rect clippedResult = new Rect(0,0,0,0);		
		
		float clippedMinX = scrollViewRect.x + result.x - scrollPosition.x;
		if(clippedMinX < scrollViewRect.x) {
			clippedMinX = scrollViewRect.x;
		}
		else if(clippedMinX > scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x) {
			clippedMinX = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;
		}
		
		float clippedMaxX = scrollViewRect.x + result.x + result.width - scrollPosition.x;
		if(clippedMaxX > scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x) {
			clippedMaxX = scrollViewRect.x + scrollViewRect.width - verticalScrollBarSize.x;
		}
		else if(clippedMaxX < scrollViewRect.x) {
			clippedMaxX = scrollViewRect.x;
		}
		clippedResult.width = clippedMaxX - clippedMinX;
		clippedResult.x = clippedMinX;
		
		float clippedMinY = scrollViewRect.y + result.y - scrollPosition.y;
		if(clippedMinY < scrollViewRect.y) {
			clippedMinY = scrollViewRect.y;
		}
		else if(clippedMinY > scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y) {
			clippedMinY = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
		}
		
		float clippedMaxY = scrollViewRect.y + result.y + result.height - scrollPosition.y;
		if(clippedMaxY > scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y) {
			clippedMaxY = scrollViewRect.y + scrollViewRect.height - horizontalScrollBarSize.y;
		}
		else if(clippedMaxY < scrollViewRect.y) {
			clippedMaxY = scrollViewRect.y;
		}
		clippedResult.height = clippedMaxY - clippedMinY;
		clippedResult.y = clippedMinY;
		
		return clippedResult;
	}
	
	/// <summary>
	/// Same clipping as GetVisibleScreenRect but relative to the viewport's top-left corner rather
	/// than the screen.
	/// </summary>
	public Rect GetVisibleRect(SVGUIElement element) {
		Rect result = element.Frame;
		Rect clippedResult = new Rect(0,0,0,0);
		
		float clippedMinX = result.x - scrollPosition.x;
		if(clippedMinX < 0) {
			clippedMinX = 0;
		}
		else if(clippedMinX > scrollViewRect.width - verticalScrollBarSize.x) {
			clippedMinX = scrollViewRect.width - verticalScrollBarSize.x;
		}
		
		float clippedMaxX = result.x + result.width - scrollPosition.x;
		if(clippedMaxX > scrollViewRect.width - verticalScrollBarSize.x) {
			clippedMaxX = scrollViewRect.width - verticalScrollBarSize.x;
		}
		else if(clippedMaxX < 0) {
			clippedMaxX = 0;
		}
		clippedResult.width = clippedMaxX - clippedMinX;
		clippedResult.x = clippedMinX;
		
		float clippedMinY = result.y - scrollPosition.y;
		if(clippedMinY < 0) {
			clippedMinY = 0;
		}
		else if(clippedMinY > scrollViewRect.height - horizontalScrollBarSize.y) {
			clippedMinY = scrollViewRect.height - horizontalScrollBarSize.y;
		}
		
		float clippedMaxY = result.y + result.height - scrollPosition.y;
		if(clippedMaxY > scrollViewRect.height - horizontalScrollBarSize.y) {
			clippedMaxY = scrollViewRect.height - horizontalScrollBarSize.y;
		}
		else if(clippedMaxY < 0) {
			clippedMaxY = 0;
		}
		clippedResult.height = clippedMaxY - clippedMinY;
		clippedResult.y = clippedMinY;
		
		return clippedResult;
	}
	
	/// <summary>
	/// When true, columns round up and the grid may be wider than the viewport, scrolling
	/// horizontally.
	/// </summary>
	public bool AllowHorizontalScrolling {
		get {
			return allowHorizontalScrolling;
		}
		set {
			allowHorizontalScrolling = value;
			guiNeedsLayout = true;
		}
	}
	
	/// <summary>
	/// Leaves the height alone for an empty title. A wrapped title is measured against the padded
	/// width with free height; otherwise Calc.CalcSize gets the padded width and frame height
	/// starting at originalTitleFontSize. The padding is then added back to the measured height.
	/// </summary>
	protected void AdjustTitleRect() {
		if(title != string.Empty) {
			Vector2 computedSize = new Vector2(0,0);
			titleStyle.font = originalTitleFont;
			float titleWidth = titleRect.width - titleStyle.padding.left - titleStyle.padding.right;
			if(titleStyle.wordWrap) {
				int usefontsize = 0;
				computedSize = Calc.CalcSize(title, titleStyle, titleWidth, out usefontsize);
			}
			else {
				float titleHeight = frame.height - titleStyle.padding.top - titleStyle.padding.bottom;
				int usedFontSize = 0;
				computedSize = Calc.CalcSize(titleStyle, title, new Vector2(titleWidth, titleHeight), originalTitleFontSize, out usedFontSize);
			}
			titleRect.height = computedSize.y + titleStyle.padding.top + titleStyle.padding.bottom;
		}
	}
	
	/// <summary>
	/// Returns the largest width and largest height reported by any element of any group, which may
	/// come from different elements; elements sized (120, 40) and (90, 60) give (120, 60), and no
	/// elements give (0, 0).
	/// </summary>
	protected Vector2 GetOptimalElementSizeThatFits(Vector2 sizeToFit) {
		Vector2 optimalSize = new Vector2(0,0);
		SVGUIElement[] elements;
		foreach(SVGUIElementGroup grp in containedGroups) {
			elements = grp.GetAllItems();
			foreach (SVGUIElement element in elements) {
				Vector2 elementOptimalSize = element.GetSizeThatFits(sizeToFit);
				if(elementOptimalSize.x > optimalSize.x) {
					optimalSize.x = elementOptimalSize.x;
				}
				if(elementOptimalSize.y > optimalSize.y) {
					optimalSize.y = elementOptimalSize.y;
				}
			}
		}
		return optimalSize;
	}
	
	/// <summary>
	/// Counts only the containedElements list filled by AddElement and AddElements, not group
	/// items.
	/// </summary>
	public int ElementCount {
		get {
			return containedElements.Count;
		}
		
		private set {}
	}
	#endregion
}
