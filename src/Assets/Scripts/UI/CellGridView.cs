/*
 * An immediate-mode GUI table that keeps cell text column-major in cellTable, so
 * cellTable[column][row] holds each value. AddColumn and AddRow grow that table and wire column
 * and row events back to the grid. A row's SetCellValue raises an event that writes the table and
 * grows the row's height. Layout runs lazily through needsLayout flags at both grid and column
 * level: it splits the frame width among columns, sets their origins, measures headers and rows,
 * and reserves a vertical scrollbar when the rows are taller than the space left. Render draws
 * headers, then cells inside a clipped group, using Unity GUI calls, so it belongs in an OnGUI
 * pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CellGridView
{
	/// <summary>
	/// Base settings shared by every column; the setters here only store values, while
	/// AdvancedColumn overrides them to keep its cached styles and layout flags in step.
	/// </summary>
	public abstract class Column
	{
		protected bool wordWrapCells = false;
		protected bool wordWrapHeader = false;
		/// <summary>
		/// Position of the column in the grid's columns list and in the first dimension of
		/// cellTable; only the AdvancedColumn constructor sets it.
		/// </summary>
		protected int index;
		protected string name = string.Empty;
		protected float percentWidth = 1.0f;
		protected Color headerBackgroundColor = Color.clear;
		protected Color cellBackgroundColor = Color.clear;
		protected Color cellTextColor = Color.grey;
		protected Color headerTextColor = Color.grey;
		protected int headerFontSize = 16;
		protected int cellFontSize = 16;
		protected TextAnchor headerAlignment = TextAnchor.MiddleCenter;
		protected TextAnchor cellAlignment = TextAnchor.MiddleCenter;

		public Column(string _name)
		{
			name = _name;
		}

		public int Index {
			get {
				return index;
			}
			private set {}
		}

		public virtual string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}

		public virtual float PercentWidth {
			get {
				return percentWidth;
			}
			set {
				// Values are clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
				percentWidth = Mathf.Clamp01(value);
			}
		}

		public virtual Color HeaderBackgroundColor {
			get {
				return headerBackgroundColor;
			}
			set {
				headerBackgroundColor = value;
			}
		}

		public virtual Color CellBackgroundColor {
			get {
				return cellBackgroundColor;
			}
			set {
				cellBackgroundColor = value;
			}
		}

		public virtual Color CellTextColor {
			get {
				return cellTextColor;
			}
			set {
				cellTextColor = value;
			}
		}

		public virtual Color HeaderTextColor {
			get {
				return headerTextColor;
			}
			set {
				headerTextColor = value;
			}
		}

		public virtual int CellFontSize {
			get {
				return cellFontSize;
			}
			set {
				cellFontSize = value;
			}
		}

		public virtual int HeaderFontSize {
			get {
				return headerFontSize;
			}
			set {
				headerFontSize = value;
			}
		}

		public virtual TextAnchor HeaderAlignment {
			get {
				return headerAlignment;
			}
			set {
				headerAlignment = value;
			}
		}

		public virtual TextAnchor CellAlignment {
			get {
				return cellAlignment;
			}
			set {
				cellAlignment = value;
			}
		}

		public virtual bool WordWrapHeader {
			get {
				return wordWrapHeader;
			}
			set {
				wordWrapHeader = value;
			}
		}

		public virtual bool WordWrapCells {
			get {
				return wordWrapCells;
			}
			set {
				wordWrapCells = value;
			}
		}
	}

	//Provides optimimum control over how the column will function.
	protected class AdvancedColumn : Column
	{
		/// <summary>
		/// Built lazily by Layout and rebuilt whenever a word-wrap setter nulls the style.
		/// </summary>
		protected GUIStyle headerStyle;
		protected GUIStyle cellStyle;
		/// <summary>
		/// Assigned by the grid's Layout from the frame or bounds width.
		/// </summary>
		protected float columnWidth = 0f;
		protected float headerHeight = 0f;
		/// <summary>
		/// Set once PercentWidth is assigned; from then on the grid's Layout gives this column a
		/// fixed share of the width instead of a share of the leftover.
		/// </summary>
		protected bool customPercentWidth = false;
		protected Vector2 columnOrigin = new Vector2(0f, 0f);
		protected CellGridView owner;
		/// <summary>
		/// True when header height or styles must be recomputed before the next header render or
		/// HeaderHeight read.
		/// </summary>
		protected bool needsLayout = true;

		public delegate void ColumnCellFontSizeChangeDelegate(int columnIndex);
		public event ColumnCellFontSizeChangeDelegate ColumnCellFontSizeChangeHandler;

		public delegate void ColumnCellWordWrapChangeDelegate(int columnIndex);
		public event ColumnCellWordWrapChangeDelegate ColumnCellWordWrapChangeHandler;

		public AdvancedColumn(string columnName, int columnIndex, CellGridView columnOwner):base(columnName)
		{
			this.index = columnIndex;
			owner = columnOwner;
		}

		public CellGridView Owner {
			get {
				return owner;
			}
			private set {}
		}

		/// <summary>
		/// Draws the header at the origin and size set by the grid's Layout, first rebuilding
		/// styles and header height if any setter flagged a change.
		/// </summary>
		public void RenderHeader()
		{
			if (needsLayout)
			{
				Layout();
				needsLayout = false;
			}
			// The global background tint is saved and restored afterwards, so later GUI controls
			// are not drawn in the header colour.
			Color backgroundColorCache = GUI.backgroundColor;
			Rect headerRect = new Rect(columnOrigin.x, columnOrigin.y, columnWidth, headerHeight);
			
			GUI.backgroundColor = headerBackgroundColor;

			// A wrapping header is drawn as a TextArea and a single-line header as a TextField;
			// the returned text is discarded, so the name stays unchanged.
			if (!headerStyle.wordWrap)
			{
				GUI.TextField(headerRect, this.name, headerStyle);
			}
			else
			{
				GUI.TextArea(headerRect, this.name, headerStyle);
			}
			
			GUI.backgroundColor = backgroundColorCache;
		}

		/// <summary>
		/// The X and Y position of the column.
		/// </summary>
		public Vector2 Origin {
			get {
				return columnOrigin;
			}
			set {
				columnOrigin = value;
			}
		}

		public float Width {
			get {
				return columnWidth;
			}
			// Changing the width flags a relayout because a wrapped header's height depends on the
			// width.
			set {
				columnWidth = value;
				needsLayout = true;
			}
		}

		public override string Name {
			get {
				return base.Name;
			}
			set {
				base.Name = value;
				needsLayout = true;
			}
		}

		public override float PercentWidth {
			get {
				return base.PercentWidth;
			}
			set {
				base.PercentWidth = value;
				customPercentWidth = true;
			}
		}

		public override Color CellTextColor {
			get {
				return base.CellTextColor;
			}
			set {
				base.CellTextColor = value;
				if (cellStyle != null)
				{
					// The style exists only after the first Layout; before that, the colour is
					// stored and applied when Layout builds the style.
					SetTextColor(cellStyle, cellTextColor);
				}
			}
		}

		public override Color HeaderTextColor {
			get {
				return base.HeaderTextColor;
			}
			set {
				base.HeaderTextColor = value;
				if (headerStyle != null)
				{
					SetTextColor(headerStyle, headerTextColor);
				}
			}
		}

		public override int CellFontSize {
			get {
				return base.CellFontSize;
			}
			set {
				// The old size is cached so the font reload, the owner notification and the
				// relayout happen only when the value actually changes.
				int fontSizeCache = cellFontSize;
				base.CellFontSize = value;
				if (fontSizeCache != cellFontSize)
				{
					if (cellStyle != null)
					{
						// The font resource name ends with the size number, so each size maps to a
						// separate font asset.
						cellStyle.font = (Font)Resources.Load("Fonts/DIN " + cellFontSize);
					}
					if (ColumnCellFontSizeChangeHandler != null)
					{
						// Tells the owning grid to relayout, since cell heights depend on the
						// font.
						ColumnCellFontSizeChangeHandler(index);
					}
					needsLayout = true;
				}
			}
		}

		public override int HeaderFontSize {
			get {
				return base.HeaderFontSize;
			}
			set {
				base.HeaderFontSize = value;
				if (headerStyle != null)
				{
					headerStyle.font = (Font)Resources.Load("Fonts/DIN " + headerFontSize);
				}
				needsLayout = true;
			}
		}

		public override TextAnchor HeaderAlignment {
			get {
				return base.HeaderAlignment;
			}
			set {
				base.HeaderAlignment = value;
				if (headerStyle != null)
				{
					headerStyle.alignment = headerAlignment;
				}
			}
		}

		public override TextAnchor CellAlignment {
			get {
				return base.CellAlignment;
			}
			set {
				base.CellAlignment = value;
				if (cellStyle != null)
				{
					cellStyle.alignment = cellAlignment;
				}
			}
		}
		
		public override bool WordWrapHeader {
			get {
				return base.WordWrapHeader;
			}
			set {
				// Comparing against the cached value avoids throwing away the style when the same
				// value is set again.
				bool wordWrapHeaderCache = wordWrapHeader;
				base.WordWrapHeader = value;
				if (wordWrapHeader != wordWrapHeaderCache)
				{
					needsLayout = true;
					// The style is dropped rather than edited because Layout picks a textArea or
					// textField skin as its base according to this flag.
					headerStyle = null;
				}
			}
		}

		public override bool WordWrapCells {
			get {
				return base.WordWrapCells;
			}
			set {
				bool wordWrapCellsCache = wordWrapCells;
				base.WordWrapCells = value;
				if (wordWrapCells != wordWrapCellsCache)
				{
					needsLayout = true;
					// The cell style is rebuilt on the next layout, and the grid is told so it can
					// recompute row heights.
					cellStyle = null;
					if (ColumnCellWordWrapChangeHandler != null)
					{
						ColumnCellWordWrapChangeHandler(index);
					}
				}
			}
		}

		public bool CustomPercentWidth {
			get {
				return customPercentWidth;
			}
			private set {}
		}

		/// <summary>
		/// Reading this can trigger a column Layout, which is how the grid's Layout measures
		/// headers after it changes the widths.
		/// </summary>
		public float HeaderHeight {
			get {
				if (needsLayout)
				{
					Layout();
					needsLayout = false;
				}
				return headerHeight;
			}
			set {
				// The grid writes the tallest header height back into every column so all headers
				// draw at the same height; this does not clear needsLayout.
				headerHeight = value;
			}
		}

		/// <summary>
		/// Returns the desired cell size (as a Vector2) if the value provided were to be rendered in the column.  This is 
		/// useful for adjusting the cell height to account for text wrapping.
		/// </summary>
		/// <param name="cellValue">Cell value to be tested.</param>
		public Vector2 CalcCellSize(string cellValue)
		{
			// If no layout has run yet, cellStyle is null and the result stays (0, 0).
			Vector2 sizeOfCellContent = new Vector2(0f, 0f);

			if (cellStyle != null)
			{
				// Wrapped cells keep the column width and grow in height, for example a long
				// string in a 100-wide column might measure 100 by 54; unwrapped cells report
				// their natural single-line size.
				if (cellStyle.wordWrap)
				{
					sizeOfCellContent.x = columnWidth;
					sizeOfCellContent.y = cellStyle.CalcHeight(new GUIContent(cellValue), sizeOfCellContent.x);
				}
				else
				{
					sizeOfCellContent = cellStyle.CalcSize(new GUIContent(cellValue));
				}
			}
			
			return sizeOfCellContent;
		}

		public void RenderCell(Rect inRect, string cellValue)
		{
			// Nothing is drawn until Layout has built the cell style.
			if (cellStyle != null)
			{
				if (!cellStyle.wordWrap)
				{
					GUI.TextField(inRect, cellValue, cellStyle);
				}
				else
				{
					GUI.TextArea(inRect, cellValue, cellStyle);
				}
			}
		}

		/// <summary>
		/// Builds any missing styles, then always re-measures the header.
		/// </summary>
		protected void Layout()
		{
			if (headerStyle == null)
			{
				// A copy of the skin style is made so these changes do not alter the shared GUI
				// skin.
				headerStyle = new GUIStyle(wordWrapHeader ? GUI.skin.textArea : GUI.skin.textField);
				headerStyle.font = (Font)Resources.Load("Fonts/DIN " + headerFontSize);
				headerStyle.normal.textColor = headerTextColor;
				headerStyle.clipping = TextClipping.Clip;
				headerStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/white");
				headerStyle.alignment = headerAlignment;
				
				// Every interaction state reuses the normal background and text colour, so
				// hovering over or focusing a cell does not change its look.
				headerStyle.focused.background = headerStyle.normal.background;
				headerStyle.active.background = headerStyle.normal.background;
				headerStyle.onActive.background = headerStyle.normal.background;
				headerStyle.onFocused.background = headerStyle.normal.background;
				headerStyle.onHover.background = headerStyle.normal.background;
				headerStyle.hover.background = headerStyle.normal.background;
				
				headerStyle.hover.textColor = headerStyle.normal.textColor;
				headerStyle.onHover.textColor = headerStyle.normal.textColor;
				headerStyle.onFocused.textColor = headerStyle.normal.textColor;
				headerStyle.onActive.textColor = headerStyle.normal.textColor;
				headerStyle.active.textColor = headerStyle.normal.textColor;
				headerStyle.focused.textColor = headerStyle.normal.textColor;
				
				headerStyle.wordWrap = wordWrapHeader;
			}

			if (cellStyle == null)
			{
				cellStyle = new GUIStyle(wordWrapCells ? GUI.skin.textArea : GUI.skin.textField);
                cellStyle.font = (Font)Resources.Load("Fonts/DIN " + cellFontSize);
				cellStyle.normal.textColor = cellTextColor;
				cellStyle.clipping = TextClipping.Clip;
				cellStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/white");
				cellStyle.alignment = cellAlignment;
				
				cellStyle.focused.background = cellStyle.normal.background;
				cellStyle.active.background = cellStyle.normal.background;
				cellStyle.onActive.background = cellStyle.normal.background;
				cellStyle.onFocused.background = cellStyle.normal.background;
				cellStyle.onHover.background = cellStyle.normal.background;
				cellStyle.hover.background = cellStyle.normal.background;
				
				cellStyle.hover.textColor = cellStyle.normal.textColor;
				cellStyle.onHover.textColor = cellStyle.normal.textColor;
				cellStyle.onFocused.textColor = cellStyle.normal.textColor;
				cellStyle.onActive.textColor = cellStyle.normal.textColor;
				cellStyle.active.textColor = cellStyle.normal.textColor;
				cellStyle.focused.textColor = cellStyle.normal.textColor;
				
				cellStyle.wordWrap = wordWrapCells;
			}
			
			LayoutHeader();
		}

		protected void LayoutHeader()
		{
			if (headerStyle.wordWrap)
			{
				// A wrapping header's height is measured at the column width; otherwise only the
				// single-line height is used.
				headerHeight = headerStyle.CalcHeight(new GUIContent(name), columnWidth);
			}
			else
			{	
				headerHeight = headerStyle.CalcSize(new GUIContent(name)).y;
			}
		}

		/// <summary>
		/// Applies one text colour to the normal, hover, active and focused states, including their
		/// on variants, matching what Layout sets up.
		/// </summary>
		protected static void SetTextColor(GUIStyle style, Color textColor)
		{
			style.normal.textColor = textColor;		
			style.hover.textColor = style.normal.textColor;
			style.onHover.textColor = style.normal.textColor;
			style.onFocused.textColor = style.normal.textColor;
			style.onActive.textColor = style.normal.textColor;
			style.active.textColor = style.normal.textColor;
			style.focused.textColor = style.normal.textColor;
		}
	}

	public abstract class Row
	{
		protected int index;
		
		protected Row()
		{
		}

		public int Index {
			get {
				return index;
			}
			private set {}
		}

		/// <summary>
		/// Writes one cell of this row, with the column selecting the cell.
		/// </summary>
		public abstract void SetCellValue(Column column, string value);
	}

	protected class AdvancedRow : Row
	{
		protected float height;
		protected CellGridView owner;

		public delegate void CellValueChangeDelegate(int columnIndex, int rowIndex, string newValue);
		public event CellValueChangeDelegate CellValueChangeHandler;

		//Constructor
		public AdvancedRow(CellGridView rowOwner, int rowIndex)
		{
			index = rowIndex;
			owner = rowOwner;
		}

		//Methods
		public override void SetCellValue(Column column, string value)
		{
			// Columns that are not AdvancedColumns, or that belong to another grid, are ignored
			// without error.
			if (CheckColumn(column))
			{
				if (CellValueChangeHandler != null)
				{
					// The grid's OnCellValueChange handler stores the value and may grow this
					// row's height.
					CellValueChangeHandler(column.Index, index, value);
				}
			}
		}

		public float Height {
			get {
				return height;
			}
			set {
				height = value;
			}
		}

		protected virtual bool CheckColumn(Column column)
		{
			// The owner check stops a row from writing into a column index that came from a
			// different grid's table.
			return (column is AdvancedColumn && (column as AdvancedColumn).Owner == owner);
		}
	}

	/// <summary>
	/// Vertical scroll offset, from 0 to extent, subtracted from each cell's y when drawing.
	/// </summary>
	protected float scrollPos = 0f;
	/// <summary>
	/// Sum of all row heights, accumulated by CalculateRowHeights during Layout.
	/// </summary>
	protected float extent = 0f;

	//The total number of cells in the grid view.
	protected int cellCount = 0;
	protected float headerHeight = 0f;
	protected List<AdvancedColumn> columns = new List<AdvancedColumn>();
	protected List<AdvancedRow> rows = new List<AdvancedRow>();
	protected Rect frame = new Rect(0f, 0f, 0f, 0f);
	protected bool needsLayout = true;
	protected Rect verticalScrollBarRect = new Rect(0f, 0f, 0f, 0f);
	/// <summary>
	/// The frame after layout: narrowed by the scrollbar width, or shortened to fit the content
	/// when no scrollbar is needed.
	/// </summary>
	protected Rect bounds = new Rect(0f, 0f, 0f, 0f);
	/// <summary>
	/// The area below the headers where cells are drawn inside a GUI group, so cell positions are
	/// relative to its top-left corner.
	/// </summary>
	protected Rect cellsRect = new Rect(0f, 0f, 0f, 0f);

	//A cell table for holding the cell values.
	protected List<List<string>> cellTable = new List<List<string>>();

	//Event Handlers
	/// <summary>
	/// A callback for when the font size changes for a column.
	/// </summary>
	/// <param name="columnIndex">Column index.</param>
	protected void OnColumnCellFontSizeChange(int columnIndex)
	{
		needsLayout = true;
	}

	protected void OnColumnCellWordWrapChange(int columnIndex)
	{
		needsLayout = true;
	}

	protected void OnCellValueChange(int columnIndex, int rowIndex, string newValue)
	{
		// The index order is column first, matching how cellTable is built.
		cellTable[columnIndex][rowIndex] = newValue;
		Vector2 size = columns[columnIndex].CalcCellSize(newValue);
		// Heights only grow here; a shorter value leaves the row tall until the next Layout
		// recomputes every row.
		if (size.y > rows[rowIndex].Height)
		{
			rows[rowIndex].Height = size.y;
		}
	}

	//Methods
	public Column AddColumn(string columnName, string defaultCellValue)
	{
		// The new column's index is the current count, which matches the slot it gets in
		// cellTable.
		AdvancedColumn newColumn = new AdvancedColumn(columnName, columns.Count, this);
		newColumn.ColumnCellFontSizeChangeHandler += OnColumnCellFontSizeChange;
		newColumn.ColumnCellWordWrapChangeHandler += OnColumnCellWordWrapChange;
		columns.Add(newColumn);

		int rowCount = rows.Count;
		// Existing rows get the default value in the new column, so every inner list keeps the
		// same length as rows.
		List<string> newCellRow = new List<string>();
		for (int i = 0; i < rowCount; i++)
		{
			newCellRow.Add(defaultCellValue);
		}

		cellCount += rowCount;
		cellTable.Add(newCellRow);
		needsLayout = true;

		return newColumn;
	}

	public Row AddRow(string defaultValue)
	{
		Vector2 rowCellSize = new Vector2(0f, 0f);
		float tallestCellY = 0f;
		for (int i = 0; i < cellTable.Count; i++)
		{
			// Each column's list gets one entry, so cellTable.Count is also the number of columns
			// here.
			cellTable[i].Add(defaultValue);
			// Before the first layout, columns have no cell style, so this measures zero; the next
			// Layout sets the real heights.
			rowCellSize = columns[i].CalcCellSize(defaultValue);
			if (rowCellSize.y > tallestCellY)
			{
				tallestCellY = rowCellSize.y;
			}
		}
		cellCount += cellTable.Count;

		AdvancedRow newRow = new AdvancedRow(this, rows.Count);
		newRow.CellValueChangeHandler += OnCellValueChange;
		newRow.Height = tallestCellY;
		rows.Add(newRow);
		
		return newRow;
	}

	/// <summary>
	/// A read-only property indicating the number of cells in the grid.
	/// </summary>
	public int CellCount {
		get {
			return cellCount;
		}
		private set {}
	}

	public Rect Frame {
		get {
			return frame;
		}
		set {
			frame = value;

			needsLayout = true;
		}
	}

	/// <summary>
	/// Reading Bounds runs any pending layout first, so the returned size reflects the current
	/// columns and rows.
	/// </summary>
	public Rect Bounds {
		get {
			if (needsLayout)
			{
				Layout();
				needsLayout = false;
			}
			return bounds;
		}
		private set {}
	}

	public void Render()
	{
		if (needsLayout)
		{
			Layout();
			needsLayout = false;
		}

		if (verticalScrollBarRect.width > 0f)
		{
			// The visible size is the bar's height and the range is 0 to extent, so the thumb
			// shows the fraction of rows on screen.
			scrollPos = GUI.VerticalScrollbar(verticalScrollBarRect, scrollPos, verticalScrollBarRect.height, 0f, extent);
		}
		else
		{
			// With no scrollbar everything fits, so any earlier offset is cleared.
			scrollPos = 0f;
		}

		for (int i = 0; i < columns.Count; i++)
		{
			columns[i].RenderHeader();
		}

		GUI.BeginGroup(cellsRect);

		RenderCells();

		GUI.EndGroup();
	}

	/// <summary>
	/// Lays out in two passes at most: first across the full frame width, then again across the
	/// narrower bounds if a scrollbar is needed.
	/// </summary>
	protected void Layout()
	{
		Vector2 currentColumnOrigin = new Vector2(frame.x, frame.y);
		Rect currentColumnFrame = new Rect(0f, 0f, 0f, 0f);
		// Share of the width left for columns without a custom percentage, starting at the whole
		// width.
		float totalWidth = 1f;
		int numberOfColumnsLackingPercentWidth = 0;
		bounds = frame;
		verticalScrollBarRect = frame;
		verticalScrollBarRect.width = 0f;
		extent = 0f;
		headerHeight = 0f;

		for (int i = 0; i < columns.Count; i++)
		{
			//Adjust the total percent to fit the new column
			if (columns[i].CustomPercentWidth)
			{
				// Custom shares are subtracted, with the result floored at zero when they add up
				// to more than 1.
				totalWidth -= columns[i].PercentWidth;
				if (totalWidth < 0f)
				{
					totalWidth = 0f;
				}
			}
			else
			{
				numberOfColumnsLackingPercentWidth++;
			}
		}
		 
		//width of column = (percent width of column / total percent width) * width of frame
		for (int i = 0; i < columns.Count; i++)
		{
			if (columns[i].CustomPercentWidth)
			{
				columns[i].Width = columns[i].PercentWidth * frame.width;
			}
			else
			{
				// The leftover is split evenly: with a 400-wide frame and percentages of 0.5,
				// unset and unset, the widths are 200, 100 and 100.
				columns[i].Width = (totalWidth / numberOfColumnsLackingPercentWidth) * frame.width;
			}
				

			columns[i].Origin = currentColumnOrigin;
			currentColumnOrigin.x += columns[i].Width;
			// Reading HeaderHeight re-measures the header at the width just assigned, because the
			// Width setter flagged a relayout.
			if (columns[i].HeaderHeight > headerHeight)
			{
				headerHeight = columns[i].HeaderHeight;
			}
		}

		// This needs headerHeight to be final, because it copies that value into every column.
		CalculateRowHeights();

		//If the cells extend past ymin and ymax, account for a scroll bar.
		if (extent > bounds.height - headerHeight)
		{
			verticalScrollBarRect.width = GUI.skin.verticalScrollbar.fixedWidth;
			verticalScrollBarRect.x = frame.x + frame.width - verticalScrollBarRect.width;
			verticalScrollBarRect.y += headerHeight;
			verticalScrollBarRect.height -= headerHeight;
			// The bar sits at the right edge below the headers, and the column area shrinks by the
			// bar's width.
			bounds.width -= verticalScrollBarRect.width;

			//Recalculate
			currentColumnOrigin.x = frame.x;
			headerHeight = 0f;
			// These are reset because narrower columns can wrap text onto more lines, which
			// changes both header and row heights.
			extent = 0f;

			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].CustomPercentWidth)
				{
					columns[i].Width = columns[i].PercentWidth * bounds.width;
				}
				else
				{
					columns[i].Width = (totalWidth / numberOfColumnsLackingPercentWidth) * bounds.width;
				}
				
				columns[i].Origin = currentColumnOrigin;
				currentColumnOrigin.x += columns[i].Width;
				if (columns[i].HeaderHeight > headerHeight)
				{
					headerHeight = columns[i].HeaderHeight;
				}
			}

			CalculateRowHeights();
		}
		else
		{
			// Without a scrollbar, the bounds shrink to exactly the headers plus all rows.
			bounds.height = extent + headerHeight;
		}
	
		cellsRect = bounds;
		// The cell area starts below the tallest header.
		cellsRect.y += headerHeight;
		cellsRect.height -= headerHeight;
	}
	
	protected void RenderCells()
	{
		Color backgroundColorCache = GUI.backgroundColor;

		int columnIndex = 0;
		int rowIndex = 0;
		Rect cellRect = new Rect(0f, 0f, 0f, 0f);
		float xPos = 0f;
		float yPos = 0f;

		AdvancedColumn currentColumn;
		AdvancedRow currentRow;
		// Walks the cells row by row: for example, with 3 columns and 2 rows, i runs 0 to 5, and
		// column index 0, 1, 2 repeats twice.
		for (int i = 0; i < cellCount; i++)
		{
			currentColumn = columns[columnIndex];
			currentRow = rows[rowIndex];
			GUI.backgroundColor = currentColumn.CellBackgroundColor;

			// x starts at 0 because the caller has opened a group at cellsRect.
			cellRect.x = xPos;
			cellRect.y = yPos - scrollPos;
			cellRect.width = currentColumn.Width;
			cellRect.height = currentRow.Height;

			currentColumn.RenderCell(cellRect, cellTable[columnIndex][rowIndex]);

			columnIndex++;
			xPos += currentColumn.Width;
			// After the last column, the walk moves down by that row's height and returns to the
			// left edge.
			if (columnIndex >= columns.Count)
			{
				yPos += currentRow.Height;
				xPos = 0f;
				rowIndex++;
				columnIndex = 0;
			}
		}

		GUI.backgroundColor = backgroundColorCache;
	}

	/// <summary>
	/// Sets each row's height to its tallest cell across all columns, adds those heights to extent,
	/// and copies the grid's header height into every column.
	/// </summary>
	protected void CalculateRowHeights()
	{
		Vector2 rowCellSize = new Vector2(0f, 0f);
		for (int i = 0; i < rows.Count; i++)
		{
			float tallestCellY = 0f;
			for (int j = 0; j < columns.Count; j++)
			{
				rowCellSize = columns[j].CalcCellSize(cellTable[j][i]);
				if (rowCellSize.y > tallestCellY)
				{
					tallestCellY = rowCellSize.y;
				}

				// This runs inside the row loop, so with no rows, the column header heights are
				// not made equal.
				columns[j].HeaderHeight = headerHeight;
			}
			rows[i].Height = tallestCellY;

			// extent is not reset here; Layout clears it before each call.
			extent += tallestCellY;
		}
	}
}
