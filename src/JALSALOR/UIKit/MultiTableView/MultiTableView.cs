/*
 * A scrollable grid of columns, each split into sections of rows, whose sizes and cells all come
 * from delegate callbacks. Init must run first: it caches the scroll rect and transforms, hooks
 * scrolling and anchors the content top-left. ReloadData sends every live cell to the reuse pool,
 * rebuilds the per-column size cache from the delegates, sizes the content, lays out and then
 * destroys pooled cells that went unused. On every scroll change LayoutTableView hides cells that
 * left the viewport into pools keyed by identifier, and asks the delegates for cells that came
 * into view. Fixed columns and fixed column headers are shifted by the scroll amount so they stay
 * in place, and are moved to the end of the sibling list so they draw on top.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

namespace JALSALOR.UIKit.MultiTableView
{
    [RequireComponent (typeof(SingleDirectionScrollRect))]
    public class MultiTableView : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Init; until then scrollOffset returns zero, while isBounds would dereference
        /// null.
        /// </summary>
        public SingleDirectionScrollRect scrollRect { private set; get; }

        /// <summary>
        /// Every index handed to these delegates is zero-based, in the column, section, row order
        /// that UpdateDataCache walks.
        /// </summary>
        public delegate MultiTableViewCell CellForRowDelegate (MultiTableView tableView, int columnIndex, int sectionIndex, int cellIndex);

        public delegate bool FixedForColumnDelegate (MultiTableView tableView, int columnIndex);

        public delegate bool FixedForColumnHeaderDelegate (MultiTableView tableView, int columnIndex);

        public delegate MultiTableViewCell HeaderForColumnDelegate (MultiTableView tableView, int columnIndex);

        public delegate MultiTableViewCell HeaderForSectionDelegate (MultiTableView tableView, int columnIndex, int sectionIndex);

        public delegate float HeightForHeaderInColumnDelegate (MultiTableView tableView, int columnIndex);

        public delegate float HeightForHeaderInSectionDelegate (MultiTableView tableView, int columnIndex, int sectionIndex);

        public delegate float HeightForRowDelegate (MultiTableView tableView, int columnIndex, int sectionIndex, int cellIndex);

        public delegate int NumberOfColumnsDelegate (MultiTableView tableView);

        public delegate int NumberOfRowsInSectionDelegate (MultiTableView tableView, int columnIndex, int sectionIndex);

        public delegate int NumberOfSectionsInColumnDelegate (MultiTableView tableView, int columnIndex);

        public delegate float WidthForColumnDelegate (MultiTableView tableView, int columnIndex);

        /// <summary>
        /// Layout cache with one entry per column, in column order. It is emptied by QueueAllCell
        /// and refilled by UpdateDataCache, so those two must run in that order.
        /// </summary>
        private List<MultiTableViewColumn> _columns = new List<MultiTableViewColumn> ();

        /// <summary>
        /// Without this delegate UpdateDataCache builds no columns and the table stays empty.
        /// </summary>
        public NumberOfColumnsDelegate numberOfColumnsDelegate;

        /// <summary>
        /// Falls back to columnWidth when null.
        /// </summary>
        public WidthForColumnDelegate widthForColumnDelegate;

        /// <summary>
        /// A fixed column keeps its place in the viewport while scrolling horizontally and is never
        /// culled sideways; when null, every column is non-fixed.
        /// </summary>
        public FixedForColumnDelegate fixedForColumnDelegate;

        /// <summary>
        /// A fixed column header stays at the top of the viewport and hides rows that scroll
        /// beneath it.
        /// </summary>
        public FixedForColumnHeaderDelegate fixedForColumnHeaderDelegate;

        /// <summary>
        /// Called only while the column header is visible and not yet present; a null result leaves
        /// the column without a header.
        /// </summary>
        public HeaderForColumnDelegate headerForColumnDelegate;

        public HeightForHeaderInColumnDelegate heightForHeaderInColumnDelegate;

        /// <summary>
        /// When null, every column has zero sections.
        /// </summary>
        public NumberOfSectionsInColumnDelegate numberOfSectionsInColumnDelegate;

        public HeaderForSectionDelegate headerForSectionDelegate;

        public HeightForHeaderInSectionDelegate heightForHeaderInSectionDelegate;

        /// <summary>
        /// When null, every section has zero rows.
        /// </summary>
        public NumberOfRowsInSectionDelegate numberOfRowsInSectionDelegate;

        /// <summary>
        /// Called only when a visible row has no cell yet. The returned cell's indices, scale,
        /// rotation, anchors, pivot and size are all overwritten here.
        /// </summary>
        public CellForRowDelegate cellForRowDelegate;

        /// <summary>
        /// Falls back to rowHeight when null.
        /// </summary>
        public HeightForRowDelegate heightForRowDelegate;

        /// <summary>
        /// When true, ReloadData resets the offset to the top-left corner.
        /// </summary>
        public bool isAutoScrollToTop;

        private RectTransform _rectTransform;

        private RectTransform _scrollRectTransform;

        private RectTransform _contentTransform;

        /// <summary>
        /// Maps an identifier to its prefab; DequeueReusable instantiates from here when the
        /// matching pool is empty.
        /// </summary>
        private Dictionary<string, GameObject> _cellRegister;

        /// <summary>
        /// Pools of hidden cells per identifier: QueueReusable adds to them, DequeueReusable takes
        /// from them, and Clear destroys them.
        /// </summary>
        private Dictionary<string, List<MultiTableViewCell>> _reusableCells;

        /// <summary>
        /// Default sizes, used whenever the matching size delegate is null.
        /// </summary>
        public float columnWidth;

        public float columnHeaderHeight;

        public float sectionHeaderHeight;

        public float rowHeight;

        /// <summary>
        /// Handlers are combined into one multicast delegate that OnScroll calls after layout.
        /// </summary>
        private UnityAction<Vector2> _onScroll;

        public event UnityAction<Vector2> onScroll
        {
            add
            {
                if (value != null)
                {
                    _onScroll = (UnityAction<Vector2>)UnityAction<Vector2>.Combine (_onScroll, value);
                }
            }

            remove
            {
                if (value != null && _onScroll != null)
                {
                    _onScroll = (UnityAction<Vector2>)UnityAction<Vector2>.Remove (_onScroll, value);
                }
            }
        }

        /// <summary>
        /// Raw anchored position of the content. Its x becomes negative as the view scrolls right
        /// and its y positive as it scrolls down. Unlike SetScrollOffset, the setter does not
        /// clamp.
        /// </summary>
        public Vector2 scrollOffset
        {
            get
            {
                if (scrollRect != null)
                {
                    return _contentTransform.anchoredPosition;
                }

                return Vector2.zero;
            }
            set
            {
                if (scrollRect != null)
                {
                    _contentTransform.anchoredPosition = new Vector2 (value.x, value.y);
                }
            }
        }

        /// <summary>
        /// True means elastic overscroll and false means clamped. Requires Init.
        /// </summary>
        public bool isBounds
        {

            get
            {
                return scrollRect.movementType == ScrollRect.MovementType.Elastic;
            }
            set
            {
                if (value == false)
                {
                    scrollRect.movementType = ScrollRect.MovementType.Clamped;
                }
                else
                {
                    scrollRect.movementType = ScrollRect.MovementType.Elastic;
                }
            }
        }

        /// <summary>
        /// Must be called before any other member. The onValueChanged listener is what re-runs the
        /// layout on every scroll.
        /// </summary>
        public void Init ()
        {
            scrollRect = GetComponent<SingleDirectionScrollRect> ();
            scrollRect.onValueChanged.AddListener (OnScroll);

            _scrollRectTransform = scrollRect.transform as RectTransform;
            _contentTransform = scrollRect.content;

            _rectTransform = GetComponent<RectTransform> ();

            _reusableCells = new Dictionary<string, List<MultiTableViewCell>> ();
            _cellRegister = new Dictionary<string, GameObject> ();

            // Done last, because it needs scrollRect and _contentTransform set above.
            SetupScrollContent ();
        }

        /// Registers a prefab to a cell identifier for cell reuse.
        public void RegisterPrefabForReuse (string identifier, GameObject prefab)
        {
            // A later call with the same identifier replaces the earlier prefab.
            _cellRegister[identifier] = prefab;
        }

        /// Retrieves a cell from the reusable cache, or creates a new one if no reusable cell exists
        public MultiTableViewCell DequeueReusable (string identifier)
        {
            // Pooled cells are reused first, and the prefab is used only when the pool is empty or
            // missing.
            if (_reusableCells.ContainsKey (identifier))
            {
                var cells = _reusableCells[identifier];

                if (cells != null && cells.Count > 0)
                {
                    // Takes the first pooled cell and shows it again, since QueueReusable hid it.
                    var cell = cells[0];

                    cell.Show ();
                    cells.Remove (cell);

                    return cell;
                }
            }

            // The new cell is parented under the content. It gets the identifier as its name and
            // in its identifier field, so QueueReusable later returns it to the same pool. The
            // prefab needs a MultiTableViewCell component.
            if (_cellRegister.ContainsKey (identifier))
            {
                var prefab = _cellRegister[identifier];

                var cellObject = GameObject.Instantiate (prefab, _contentTransform);
                cellObject.name = identifier;
                var cell = cellObject.GetComponent<MultiTableViewCell> ();
                cell.identifier = identifier;

                return cell;
            }

            // Returns null when the identifier is neither pooled nor registered.
            return null;

        }

        /// Adds a cell to the reusable cell cache.  For internal use only.
        private void QueueReusable (MultiTableViewCell cell)
        {
            // Returns early on null so callers can pass empty header and cell slots without
            // checking.
            if (cell == null)
            {
                return;
            }

            // Hides the cell instead of destroying it, so it stays under the content ready for
            // reuse.
            cell.Hide ();

            var identifier = cell.identifier;

            // The pool list may be missing or null and is created on first use.
            List<MultiTableViewCell> cellList = null;
            if (_reusableCells.ContainsKey (identifier))
            {
                cellList = _reusableCells[identifier];
            }

            if (cellList == null)
            {
                cellList = new List<MultiTableViewCell> ();
                _reusableCells[identifier] = cellList;
            }

            cellList.Add (cell);
        }

        /// Reloads the table data.
        /// All cached data and cells are discarded and recomputed.
        public void ReloadData ()
        {
            // Start by removing all existing on-screen cells
            QueueAllCell ();

            // Relies on QueueAllCell having emptied _columns, because UpdateDataCache only
            // appends.
            UpdateDataCache ();

            // Update the content size
            UpdateContentSize ();

            // Realign the cells
            LayoutTableView ();

            // Runs after the content is sized, so the clamp in SetScrollOffset uses the new
            // bounds.
            ScrollToTop ();

            // Runs after layout, so cells just taken from the pool for visible rows survive. Only
            // leftover pooled cells are destroyed.
            Clear ();
        }

        /// <summary>
        /// Returns every header and cell of every column to the pools, then drops the column cache.
        /// </summary>
        public void QueueAllCell ()
        {
            var cols = _columns.Count;
            for (int i = 0; i < cols; i++)
            {
                var column = _columns[i];

                QueueReusable (column.header);
                column.header = null;

                var numSections = column.numberOfSectionsInColumn;
                for (int j = 0; j < numSections; j++)
                {
                    var section = column.sections[j];

                    var sectionHeader = section.header;
                    QueueReusable (sectionHeader);
                    section.header = null;

                    var cells = section.cellDict;
                    // cellDict holds a key for each row index below numberOfRowsInSection, with a
                    // null value when the row has no cell, so indexing by k cannot miss.
                    if (cells != null && cells.Count > 0)
                    {
                        var numCells = section.numberOfRowsInSection;
                        for (int k = 0; k < numCells; k++)
                        {
                            var cell = cells[k];
                            QueueReusable (cell);
                            cells[k] = null;
                        }
                    }
                }
            }

            // Either branch leaves _columns empty.
            if (_columns != null && _columns.Count > 0)
            {
                _columns.Clear ();
            }
            else
            {
                _columns = new List<MultiTableViewColumn> ();
            }

        }

        /// <summary>
        /// Destroys the GameObject of each pooled cell and leaves the pools empty. Cells on screen
        /// are not touched.
        /// </summary>
        public void Clear ()
        {
            if (_reusableCells != null && _reusableCells.Count > 0)
            {
                foreach (var item in _reusableCells)
                {
                    var cells = item.Value;
                    foreach (var cell in cells)
                    {
                        if (cell != null)
                        {
                            GameObject.Destroy (cell.gameObject);
                        }

                    }
                }

                _reusableCells.Clear ();
            }
            else
            {
                _reusableCells = new Dictionary<string, List<MultiTableViewCell>> ();
            }
        }

        /// <summary>
        /// Layout runs before the handlers so they see the updated cells.
        /// </summary>
        private void OnScroll (Vector2 value)
        {
            LayoutTableView ();

            if (_onScroll != null)
            {
                _onScroll (value);
            }
        }

        /// <summary>
        /// Asks the delegates for sizes and builds the column cache. For example, a column header
        /// of 40 and two sections with headers of 20 and rows of 3×30 and 2×30 give sectionsHeight
        /// = 20+90+20+60 = 190, so the column is 230 tall.
        /// </summary>
        private void UpdateDataCache ()
        {
            if (numberOfColumnsDelegate != null)
            {
                var numCols = numberOfColumnsDelegate (this);

                for (int i = 0; i < numCols; i++)
                {
                    var column = new MultiTableViewColumn ();
                    column.index = i;
                    column.sections = new List<MultiTableViewSection> ();
                    column.sectionsHeight = 0;

                    column.width = columnWidth;
                    if (widthForColumnDelegate != null)
                    {
                        column.width = widthForColumnDelegate (this, i);
                    }

                    column.headerHeight = columnHeaderHeight;
                    if (heightForHeaderInColumnDelegate != null)
                    {
                        column.headerHeight = heightForHeaderInColumnDelegate (this, i);
                    }

                    // isFixed and isHeaderFixed stay false when their delegates are null.
                    if (fixedForColumnDelegate != null)
                    {
                        column.isFixed = fixedForColumnDelegate (this, i);
                    }

                    if (fixedForColumnHeaderDelegate != null)
                    {
                        column.isHeaderFixed = fixedForColumnHeaderDelegate (this, i);
                    }

                    if (numberOfSectionsInColumnDelegate != null)
                    {
                        column.numberOfSectionsInColumn = numberOfSectionsInColumnDelegate (this, i);

                        for (int j = 0; j < column.numberOfSectionsInColumn; j++)
                        {
                            var section = new MultiTableViewSection ();
                            section.columnIndex = i;
                            section.index = j;

                            section.headerHeight = sectionHeaderHeight;
                            if (heightForHeaderInSectionDelegate != null)
                            {
                                section.headerHeight = heightForHeaderInSectionDelegate (this, i, j);
                            }

                            // The section header height is added before the rows, in the same
                            // order LayoutTableView places them.
                            column.sectionsHeight += section.headerHeight;

                            section.numberOfRowsInSection = 0;
                            if (numberOfRowsInSectionDelegate != null)
                            {
                                section.numberOfRowsInSection = numberOfRowsInSectionDelegate (this, i, j);
                            }

                            section.cellDict = new Dictionary<int, MultiTableViewCell> ();

                            var rowsHeight = 0.0f;
                            section.rowHeights = new List<float> ();
                            for (int k = 0; k < section.numberOfRowsInSection; k++)
                            {
                                var height = rowHeight;

                                if (heightForRowDelegate != null)
                                {
                                    height = heightForRowDelegate (this, i, j, k);
                                }

                                // Heights are cached per row so layout and GetCellOffset never
                                // call the delegate again.
                                section.rowHeights.Add (height);

                                // The null placeholder creates the key for row k, which later
                                // lookups by row index depend on.
                                section.cellDict[k] = null;

                                rowsHeight += height;
                            }

                            section.rowsHeight = rowsHeight;

                            column.sections.Add (section);

                            column.sectionsHeight += rowsHeight;

                        }
                    }

                    _columns.Add (column);
                }
            }
        }

        /// <summary>
        /// Width is the sum of all column widths, fixed ones included. Height is the tallest column
        /// including its header. For example, columns of width 100 and 150 with heights 230 and 300
        /// give 250×300.
        /// </summary>
        private void UpdateContentSize ()
        {
            var width = 0.0f;
            var height = 0.0f;

            var cols = _columns.Count;
            for (int i = 0; i < cols; i++)
            {
                var column = _columns[i];

                width += column.width;

                var colHeight = column.headerHeight + column.sectionsHeight;
                height = colHeight > height ? colHeight : height;
            }

            _contentTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, width);
            _contentTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, height);
        }

        private void SetupScrollContent ()
        {
            if (scrollRect == null)
            {
                return;
            }

            // Top-left anchors and pivot make anchoredPosition measure from the content's top-left
            // corner, which every offset in this class assumes.
            _contentTransform.anchorMin = Vector2.up;
            _contentTransform.anchorMax = Vector2.up;
            _contentTransform.pivot = new Vector2 (0, 1);
        }

        private void ScrollToTop ()
        {
            if (isAutoScrollToTop)
            {
                // Goes through SetScrollOffset, so the zero offset is clamped like any other.
                SetScrollOffset (Vector2.zero);
            }
        }

        /// <summary>
        /// Culls and places every header and cell against the current viewport. scrollX is negated
        /// because the content moves left as the view scrolls right. offsetX is the column's x in
        /// content space. offsetFixedX is the total width of fixed columns already passed, which
        /// cover the left edge of the viewport.
        /// </summary>
        private void LayoutTableView ()
        {
            if (_contentTransform == null)
            {
                return;
            }

            var scrollX = -_contentTransform.anchoredPosition.x;
            var scrollY = _contentTransform.anchoredPosition.y;
            var scrollRectWidth = _scrollRectTransform.rect.width;
            var scrollRectHeight = _scrollRectTransform.rect.height;

            var offsetX = 0.0f;
            var offsetFixedX = 0.0f;

            var cols = _columns.Count;
            for (int i = 0; i < cols; i++)
            {
                var column = _columns[i];
                var columnX = offsetX;

                if (column.isFixed == false)
                {
                    // A non-fixed column is culled when it ends before the area left uncovered by
                    // fixed columns, or starts past the right edge. For example, with scrollX 200,
                    // a 100-wide fixed column before it and a 400-wide viewport, a column at x 150
                    // with width 100 ends at 250 < 300 and is culled, and so is one starting at
                    // 650 > 600.
                    if (offsetX + column.width < scrollX + offsetFixedX || offsetX > scrollX + scrollRectWidth)
                    {
                        QueueReusable (column.header);
                        column.header = null;

                        var numSections = column.sections.Count;
                        for (int j = 0; j < numSections; j++)
                        {
                            var section = column.sections[j];

                            QueueReusable (section.header);
                            section.header = null;

                            var cells = section.cellDict;
                            if (cells != null && cells.Count > 0)
                            {
                                var numRows = section.numberOfRowsInSection;
                                for (int k = 0; k < numRows; k++)
                                {
                                    var cell = cells[k];
                                    QueueReusable (cell);
                                    cells[k] = null;
                                }
                            }
                        }

                        // offsetX still advances so later columns keep their x.
                        offsetX += column.width;

                        continue;
                    }
                }

                // extraOffsetY is the height covered at the top by a fixed column header; rows
                // scrolled under it count as hidden.
                var extraOffsetY = 0.0f;
                var offsetY = 0.0f;

                var isColumnFixed = column.isFixed;
                var isColumnHeaderFixed = column.isHeaderFixed;

                // fixed column header
                if ((offsetY + column.headerHeight < scrollY + extraOffsetY || offsetY > scrollY + scrollRectHeight) && isColumnHeaderFixed == false)
                {
                    QueueReusable (column.header);
                    column.header = null;
                }
                else
                {
                    if (column.header == null)
                    {
                        if (headerForColumnDelegate != null)
                        {
                            column.header = headerForColumnDelegate (this, i);
                            if (column.header != null)
                            {
                                column.header.columnIndex = i;
                                column.header.sectionIndex = 0;
                                column.header.cellIndex = 0;

                                var tr = column.header.transform as RectTransform;
                                tr.localScale = Vector3.one;
                                tr.localEulerAngles = Vector3.zero;
                                tr.anchorMin = Vector2.up;
                                tr.anchorMax = Vector2.up;
                                tr.pivot = new Vector2 (0, 1);
                                tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, column.width);
                                tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, column.headerHeight);

                            }
                        }
                    }


                    // Rows that scroll under a fixed header are culled by the tests below.
                    if (isColumnHeaderFixed)
                    {
                        extraOffsetY += column.headerHeight;
                    }
                }

                if (isColumnFixed)
                {
                    // Adding scrollX cancels the content's horizontal movement. For example,
                    // offsetX 0 with scrollX 200 puts the column at content x 200, which is the
                    // viewport's left edge.
                    columnX = offsetX + scrollX;
                }
                else
                {
                    columnX = offsetX;
                }

                if (column.header != null)
                {
                    var tr = column.header.transform as RectTransform;

                    var anchoredPos = Vector2.zero;
                    anchoredPos.x = columnX;

                    if (isColumnHeaderFixed)
                    {
                        // Subtracting scrollY pins the fixed header to the viewport's top edge.
                        anchoredPos.y = -offsetY - scrollY;
                    }
                    else
                    {
                        anchoredPos.y = -offsetY;
                    }

                    tr.anchoredPosition = anchoredPos;
                }

                // Sections start directly below the column header, whether or not it is fixed.
                offsetY += column.headerHeight;

                var sections = column.sections.Count;
                for (int j = 0; j < sections; j++)
                {
                    var section = column.sections[j];
                    var sectionHeight = section.headerHeight + section.rowsHeight;

                    // cull rows and sections outside of the scroll bounds
                    if (offsetY + sectionHeight < scrollY + extraOffsetY || offsetY > scrollY + scrollRectHeight)
                    {
                        QueueReusable (section.header);
                        section.header = null;

                        var cellDict = section.cellDict;
                        if (cellDict != null && cellDict.Count > 0)
                        {
                            var numRows = section.numberOfRowsInSection;
                            for (int k = 0; k < numRows; k++)
                            {
                                var cell = cellDict[k];
                                QueueReusable (cell);
                                cellDict[k] = null;
                            }
                        }
                    }
                    else
                    {
                        // fixed section header
                        var sectionHeader = section.header;
                        var headerHeight = section.headerHeight;
                        // The section header is culled once it scrolls under the visible top.
                        // Otherwise it is placed at its own content y, so it moves with its rows.
                        if (offsetY + headerHeight < scrollY + extraOffsetY)
                        {
                            QueueReusable (sectionHeader);
                            section.header = null;
                        }
                        else
                        {
                            if (sectionHeader == null)
                            {
                                if (headerForSectionDelegate != null)
                                {
                                    sectionHeader = headerForSectionDelegate (this, i, j);
                                    if (sectionHeader != null)
                                    {
                                        sectionHeader.columnIndex = i;
                                        sectionHeader.sectionIndex = j;
                                        sectionHeader.cellIndex = 0;

                                        // Stored only when the delegate returned a cell, so a null
                                        // result is asked for again on the next layout.
                                        section.header = sectionHeader;

                                        var tr = sectionHeader.transform as RectTransform;
                                        tr.localScale = Vector3.one;
                                        tr.localEulerAngles = Vector3.zero;
                                        tr.anchorMin = Vector2.up;
                                        tr.anchorMax = Vector2.up;
                                        tr.pivot = new Vector2 (0, 1);
                                        tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, column.width);
                                        tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, headerHeight);
                                    }
                                }
                            }

                            if (sectionHeader != null)
                            {
                                (sectionHeader.transform as RectTransform).anchoredPosition = new Vector2 (columnX, -offsetY);
                            }
                        }

                        // Rows start below the section header and are tested one by one.
                        var rowOffsetY = offsetY + headerHeight;
                        var rows = section.numberOfRowsInSection;
                        for (int k = 0; k < rows; k++)
                        {
                            var height = section.rowHeights[k];

                            // cull rows outside of the scroll bounds
                            if (rowOffsetY + height < scrollY + extraOffsetY || rowOffsetY > scrollY + scrollRectHeight)
                            {
                                if (section.cellDict.ContainsKey (k))
                                {
                                    var cell = section.cellDict[k];
                                    QueueReusable (cell);
                                    section.cellDict[k] = null;
                                }
                            }
                            else
                            {
                                MultiTableViewCell cell = null;

                                if (section.cellDict.ContainsKey (k))
                                {
                                    cell = section.cellDict[k];
                                }

                                // Cells already on screen are only repositioned; the delegate is
                                // asked only for empty slots.
                                if (cell == null)
                                {
                                    if (cellForRowDelegate != null)
                                    {
                                        cell = cellForRowDelegate (this, i, j, k);
                                        if (cell != null)
                                        {
                                            cell.columnIndex = i;
                                            cell.sectionIndex = j;
                                            cell.cellIndex = k;

                                            section.cellDict[k] = cell;

                                            var tr = cell.transform as RectTransform;
                                            tr.localScale = Vector3.one;
                                            tr.localEulerAngles = Vector3.zero;
                                            tr.anchorMin = Vector2.up;
                                            tr.anchorMax = Vector2.up;
                                            tr.pivot = new Vector2 (0, 1);
                                            tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, column.width);
                                            tr.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, height);

                                        }
                                    }
                                }

                                if (cell != null)
                                {
                                    // x is the column's x, so cells of fixed columns move along
                                    // with the scroll as well.
                                    var position = new Vector2 (columnX, -rowOffsetY);

                                    ( cell.transform as RectTransform ).anchoredPosition = position;
                                }
                            }

                            rowOffsetY += height;
                        }
                    }

                    offsetY += sectionHeight;
                }

                // Added after the column is processed, so it affects culling of later columns
                // only.
                if (column.isFixed)
                {
                    offsetFixedX += column.width;
                }

                offsetX += column.width;
            }

            {
                // Moves the cells and section headers of fixed columns to the end of the sibling
                // list so they draw over scrolling columns. The reverse loop means the
                // lowest-indexed fixed column is moved last and draws on top.
                for (int i = _columns.Count - 1; i >= 0; i--)
                {
                    var column = _columns[i];

                    if (column.isFixed)
                    {
                        foreach (var section in column.sections)
                        {
                            foreach (var item in section.cellDict)
                            {
                                if (item.Value != null)
                                    item.Value.transform.SetAsLastSibling ();
                            }

                            if (section.header != null)
                                section.header.transform.SetAsLastSibling ();
                        }
                    }
                }
            }

            {
                // Runs after the pass above, so fixed and pinned column headers draw above every
                // cell, including those of fixed columns.
                for (int i = _columns.Count - 1; i >= 0; i--)
                {
                    var column = _columns[i];

                    if (column.isFixed || column.isHeaderFixed)
                    {
                        if (column.header != null)
                            column.header.transform.SetAsLastSibling ();
                    }
                }
            }
        }

        /// <summary>
        /// Sums the widths of non-fixed columns before the clamped index, because fixed columns do
        /// not scroll. For example, widths 100 (fixed), 150 and 200 give 150 for index 2.
        /// </summary>
        public float GetColumnOffset (int columnIndex)
        {
            var offsetX = 0.0f;

            var cols = _columns.Count;
            columnIndex = Mathf.Clamp (columnIndex, 0, cols - 1);

            for (int i = 0; i < columnIndex; i++)
            {
                var column = _columns[i];
                if (column.isFixed == false)
                {
                    offsetX += column.width;
                }
            }

            return offsetX;
        }

        /// <summary>
        /// Returns the section's top-left in content space, with y growing downward. The column
        /// header counts only when it scrolls with the content. Call it only after ReloadData has
        /// built at least one column. Its x is positive, while SetScrollOffset expects a negative
        /// x, so negate x before scrolling to it.
        /// </summary>
        public Vector2 GetSectionOffset (int columnIndex, int sectionIndex)
        {
            columnIndex = Mathf.Clamp (columnIndex, 0, _columns.Count - 1);

            var offsetX = GetColumnOffset (columnIndex);

            var offsetY = 0.0f;
            var column = _columns[columnIndex];
            if (column.isHeaderFixed == false)
            {
                offsetY += column.headerHeight;
            }

            sectionIndex = Mathf.Clamp (sectionIndex, 0, column.sections.Count - 1);
            for (int i = 0; i < sectionIndex; i++)
            {
                var section = column.sections[i];

                offsetY += section.headerHeight;
                offsetY += section.rowsHeight;
            }

            var position = new Vector2 (offsetX, offsetY);

            return position;
        }

        /// <summary>
        /// columnIndex indexes _columns here without a clamp, so it must be in range. For example,
        /// a section header of 20 and rows of 30 and 40 put row 2 at the section's y + 90.
        /// </summary>
        public Vector2 GetCellOffset (int columnIndex, int sectionIndex, int cellIndex)
        {
            var position = GetSectionOffset (columnIndex, sectionIndex);

            var column = _columns[columnIndex];

            sectionIndex = Mathf.Clamp (sectionIndex, 0, column.sections.Count - 1);

            var section = column.sections[sectionIndex];

            position.y += section.headerHeight;

            cellIndex = Mathf.Clamp (cellIndex, 0, section.numberOfRowsInSection - 1);
            for (int i = 0; i < cellIndex; i++)
            {
                var cellHeight = section.rowHeights[i];

                position.y += cellHeight;
            }

            return position;
        }

        /// <summary>
        /// Returns only a header currently on screen, or null. Indices must not be negative.
        /// </summary>
        public MultiTableViewCell GetColumnHeader (int columnIndex)
        {
            if (columnIndex < _columns.Count)
            {
                var column = _columns[columnIndex];

                return column.header;
            }

            return null;
        }

        public MultiTableViewCell GetSectionHeader (int columnIndex, int sectionIndex)
        {
            if (columnIndex < _columns.Count)
            {
                var column = _columns[columnIndex];

                if (sectionIndex < column.sections.Count)
                {
                    return column.sections[sectionIndex].header;
                }
            }

            return null;
        }

        public MultiTableViewCell GetCell (int columnIndex, int sectionIndex, int cellIndex)
        {
            if (columnIndex < _columns.Count)
            {
                var column = _columns[columnIndex];

                if (sectionIndex < column.sections.Count)
                {
                    var section = column.sections[sectionIndex];

                    if (cellIndex < section.numberOfRowsInSection)
                    {
                        // Null whenever the row has been culled or has not been laid out yet.
                        return section.cellDict[cellIndex];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clamps x to [-maxScrollX, 0] and y to [0, maxScrollY]. For example, content 1000 wide in
        /// a 400-wide viewport allows x from -600 to 0.
        /// </summary>
        public void SetScrollOffset (Vector2 offset)
        {
            var maxScrollX = Mathf.Max (0, _contentTransform.rect.width - this._scrollRectTransform.rect.width);

            offset.x = Mathf.Clamp (offset.x, -maxScrollX, 0);

            var maxScrollY = Mathf.Max (0, _contentTransform.rect.height - this._scrollRectTransform.rect.height);

            offset.y = Mathf.Clamp (offset.y, 0, maxScrollY);

            _contentTransform.anchoredPosition = offset;
        }

        /// <summary>
        /// The viewport's own rect, in local space, not the content's.
        /// </summary>
        public Rect GetScrollRect ()
        {
            return _scrollRectTransform.rect;
        }
    }
}
