/*
 * Lays out sections of variable-size cells inside the content of a ScrollRect, and keeps live
 * views only where they overlap the viewport, pooling the rest by identifier. Init wires up the
 * ScrollRect and creates the pools, so it must run before any other call. ReloadData destroys
 * every existing view and asks the delegates for counts and sizes. It then caches one rect per
 * cell in flow order, sizes the content and lays out what is visible. Each scroll change runs
 * LayoutCollectionView again, which pools off-screen headers and cells and asks the delegates for
 * views that have come into view. DequeueReusable hands back a pooled cell or a new instance of a
 * prefab registered with RegisterPrefabForReuse.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALSALOR.UIKit.Collection
{
  /// <summary>
  /// <c>.NET4.x</c> CollectionView类似UICollectionView.
  /// </summary>
  [RequireComponent( typeof(ScrollRect) )]
  public class CollectionView : UIBehaviour
  {
    #region 公开属性区
    /// <summary>
    /// 滚动方向.
    /// </summary>
    public DirectionType directionType
    {
      get
      {
        return _directionType;
      }
      set
      {
        // Setting the direction re-applies the ScrollRect axes and content anchors at once, so it
        // reads _contentTransform, which Init assigns. The cached cell rects are not rebuilt until
        // ReloadData runs.
        _directionType = value;
        SetupScrollContent();
      }
    }
    /// <summary>
    /// <see cref="ScrollRect"/>.
    /// </summary>
    public ScrollRect scrollRect
    {
      get
      {
        // The ScrollRect is required on the same GameObject, so it is fetched on first use and
        // then cached.
        if ( _scrollRect == null )
        {
          _scrollRect = GetComponent<ScrollRect>();
        }
        return _scrollRect;
      }
    }
    /// <summary>
    /// 是否可以滑动
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is can scroll; otherwise, <c>false</c>.
    /// </value>
    public bool isCanScroll
    {
      get
      {
        // Only the flag for the current direction's axis is read or written; SetupScrollContent
        // sets the other axis.
        if ( _directionType == DirectionType.Vertical )
        {
          return scrollRect.vertical;
        }
        return scrollRect.horizontal;
      }
      set
      {
        if ( _directionType == DirectionType.Vertical )
        {
          scrollRect.vertical = value;
        }
        else
        {
          scrollRect.horizontal = value;
        }
      }
    }
    /// <summary>
    /// 复用机制中复用池数组
    /// </summary>
    private Dictionary<string, List<CollectionViewCell>> _reusableCells;
    /// <summary>
    /// 复用机制中cell注册cache
    /// </summary>
    private Dictionary<string, CollectionViewCell> _cellRegister;
    /// <summary>
    /// 页面滚动事件.
    /// </summary>
    public event UnityEngine.Events.UnityAction<Vector2> didScrollAction
    {
      add
      {
        // Null handlers are ignored, so adding null leaves the delegate unchanged.
        if ( value != null )
        {
          _didScrollAction += value;
        }
      }
      remove
      {
        if ( value != null && _didScrollAction != null )
        {
          _didScrollAction -= value;
        }
      }
    }
    /// <summary>
    /// 滚动偏移.
    /// </summary>
    public Vector2 ScrollOffset
    {
      get
      {
        if ( this.scrollRect != null )
        {
          // The getter returns the raw anchoredPosition. In vertical mode y grows as the content
          // scrolls down, and in horizontal mode x goes negative as the content moves left.
          return _contentTransform.anchoredPosition;
        }
        return Vector2.zero;
      }
      set
      {
        if ( this.scrollRect != null )
        {
          // The setter zeroes the other axis and does no clamping, unlike SetScrollOffset.
          if ( _directionType == DirectionType.Vertical )
          {
            _contentTransform.anchoredPosition = new Vector2( 0, value.y );
          }
          else
          {
            _contentTransform.anchoredPosition = new Vector2( value.x, 0 );
          }
        }
      }
    }
    #endregion

    #region 生命周期方法
    /// <summary>
    /// 初始化CollectionView.
    /// </summary>
    public void Init()
    {
      // Every ScrollRect value change re-runs layout through OnScroll. Calling Init a second time
      // adds the listener again.
      scrollRect.onValueChanged.AddListener( OnScroll );

      _scrollRectTransform = scrollRect.transform as RectTransform;
      _contentTransform = scrollRect.content;
      _rectTransform = GetComponent<RectTransform>();

      // DequeueReusable and RegisterPrefabForReuse index these dictionaries, so both need Init to
      // have run first.
      _reusableCells = new Dictionary<string, List<CollectionViewCell>>();
      _cellRegister = new Dictionary<string, CollectionViewCell>();

      SetupScrollContent();
    }

    /// <summary>
    /// 通过CellIdentifier和Cell预制注册一个CollectionViewCell.
    /// </summary>
    /// <param name="identifier"></param>
    /// <param name="prefab"></param>
    public void RegisterPrefabForReuse( string identifier, CollectionViewCell prefab )
    {
      // Registering an identifier again replaces its prefab; cells already pooled under that
      // identifier are kept.
      _cellRegister[identifier] = prefab;
    }

    /// <summary>
    /// 从复用池中出栈一个cell.
    /// </summary>
    /// <param name="identifier"></param>
    /// <returns></returns>
    public CollectionViewCell DequeueReusable(string identifier)
    {
      // A pooled cell is used first: the first one is shown again and removed from the pool. It
      // keeps its old parent, position and content until the caller and the layout overwrite them.
      if ( _reusableCells.ContainsKey( identifier ) )
      {
        var list = _reusableCells[identifier];
        if ( list != null && list.Count > 0 )
        {
          CollectionViewCell cell = list[0];
          cell.Show();
          list.Remove( cell );
          return cell;
        }
      }

      // With nothing pooled, the registered prefab is instantiated under the content. The
      // GameObject name and identifier are set so QueueReusable files the cell in the right pool.
      // An unregistered identifier with an empty pool yields null.
      if ( _cellRegister.ContainsKey( identifier ) )
      {
        var go = GameObject.Instantiate<CollectionViewCell>( _cellRegister[identifier], _contentTransform );
        go.gameObject.name = identifier;
        go.identifier = identifier;
        return go;
      }

      return null;
    }

    /// <summary>
    /// 入栈一个cell.
    /// </summary>
    /// <param name="cell"></param>
    private void QueueReusable(CollectionViewCell cell)
    {
      // Pooled cells are hidden through their CanvasGroup instead of being deactivated, so they
      // stay in the hierarchy. A pool list is created the first time its identifier is queued.
      cell.Hide();
      string identifier = cell.identifier;
      List<CollectionViewCell> list = null;
      if ( _reusableCells.ContainsKey( identifier ) )
      {
        list = _reusableCells[identifier];
      }

      if ( list == null )
      {
        list = new List<CollectionViewCell>();
      }
      list.Add( cell );
      _reusableCells[identifier] = list;
    }
    #endregion

    #region 数据加载方法
    /// <summary>
    /// 重载列表数据，重新构建和布局内部Collection数据和视图.
    /// </summary>
    public void ReloadData()
    {
      // Views are destroyed first, then the rects are rebuilt, the content is sized from them, and
      // finally the visible views are created at the current offset.
      Clear();
      UpdateSectionsCache();
      UpdateContentSize();
      LayoutCollectionView();

      // When this is off, the scroll position from before the reload is kept.
      if ( isAutoScrollToTop )
      {
        ScrollToTop();
      }
    }

    /// <summary>
    /// 清除并重置列表.
    /// </summary>
    public void Clear()
    {
      // Clear destroys every header, every live cell and every pooled cell instead of pooling
      // them. The registered prefabs stay, so DequeueReusable still works afterwards.
      int count = _sections.Count;
      for ( int i = 0; i < count; i++ )
      {
        CollectionViewSection section = _sections[i];
        var header = section.header;
        if ( header != null )
        {
          GameObject.Destroy( header.gameObject );
          section.header = null;
        }

        var cellDict = section.cellDict;
        if ( cellDict != null && cellDict.Count > 0 )
        {
          // Every index from 0 to numberOfCellsInSection - 1 was added as a key by
          // UpdateSectionsCache, so cellDict[j] finds each one.
          int itemCount = section.numberOfCellsInSection;
          for ( int j = 0; j < itemCount; j++ )
          {
            var cell = cellDict[j];
            if ( cell != null )
            {
              GameObject.Destroy( cell.gameObject );
              cellDict[j] = null;
            }
          }
        }
      }

      // A non-empty list is emptied in place; otherwise a fresh list replaces it.
      if ( _sections != null && _sections.Count > 0 )
      {
        _sections.Clear();
      }
      else
      {
        _sections = new List<CollectionViewSection>();
      }

      if ( _reusableCells != null && _reusableCells.Count > 0 )
      {
        foreach ( KeyValuePair<string, List<CollectionViewCell>> item in _reusableCells )
        {
          foreach ( CollectionViewCell cell in item.Value )
          {
            if ( cell != null )
            {
              GameObject.Destroy( cell.gameObject );
            }
          }
        }
        _reusableCells.Clear();
      }
      else
      {
        _reusableCells = new Dictionary<string, List<CollectionViewCell>>();
      }
    }

    /// <summary>
    /// 获取所有章节.
    /// </summary>
    private List<CollectionViewSection> _sections = new List<CollectionViewSection>();
    /// <summary>
    /// 通过<C>NumberOfSectionsDelegate</C>委托初始化每章缓存数据.
    /// </summary>
    private void UpdateSectionsCache()
    {
      // wr is the right-hand limit for wrapping: the view's own width less the right padding. Rows
      // start at padding.left.
      float wr = this._rectTransform.rect.width;
      wr -= this.padding.right;

      // Without a section delegate there is one section. Without numberOfCellsInSectionDelegate
      // every section has zero cells.
      int sectionNum = numberOfSectionsDelegate?.Invoke( this ) ?? 1;
      for ( int index = 0; index < sectionNum; index++ )
      {
        CollectionViewSection sc = new CollectionViewSection();
        sc.index = index;
        sc.headerHeight = this.sectionHeaderHeight;
        if ( heightForHeaderInSectionDelegate != null )
        {
          sc.headerHeight = heightForHeaderInSectionDelegate( this, index );
        }

        int itemCount = 0;
        if ( numberOfCellsInSectionDelegate != null )
        {
          itemCount = numberOfCellsInSectionDelegate( this, index );
        }
        sc.numberOfCellsInSection = itemCount;
        sc.cellDict = new Dictionary<int, CollectionViewCell>();
        sc.cellRects = new List<Rect>();

        // Cells flow left to right, and a cell that would cross wr wraps to a new row. That row
        // starts at msy, the lowest bottom edge of the previous row. Rect y values are relative to
        // the top of the section's cell area, below the header, and grow downward.
        var sy = 0f; //初始化布局y
        var sx = this.padding.left; //初始化布局x
        var msy = 0f; //初始化布局每行最大y
        int row = 0; //排数
        int col = 0; //列数
        for ( int i = 0; i < itemCount; i++ )
        {
          var itemframe = Rect.zero; //cell区域

          itemframe.height = this.cellHeight;
          if ( heightForCellDelegate != null )
          {
            itemframe.height = heightForCellDelegate( this, index, i );
          }

          itemframe.width = this.cellWidth;
          if ( widthForCellDelegate != null )
          {
            itemframe.width = widthForCellDelegate( this, index, i );
          }

          itemframe.x = sx; //初始化区域x
          itemframe.y = sy; //初始化区域y

          //间隔x计算
          if ( col != 0 )
          {
            // Horizontal spacing goes only between cells in the same row, never before the first
            // cell.
            itemframe.x = sx + cellHorizontalSpace;
          }

          // The col != 0 test always places a row's first cell, even one wider than wr. For
          // example, with wr 300, left padding 10, width 100 and spacing 10, cells go at x 10, 120
          // and 230; a fourth would end at 440, so it wraps to x 10.
          if ( itemframe.x + itemframe.width > wr && col != 0 )
          {
            sy = msy; //换行，重置y
            row++;
            // col becomes 1 because the wrapped cell is already the first in its new row.
            col = 1;
            msy = 0f;
            itemframe.x = this.padding.left;
          }
          else
          {
            col++;
          }

          //间隔y计算
          if ( row != 0 )
          {
            // Rows after the first get vertical spacing above them. With height 50 and spacing 5,
            // rows start at y 0, 55 and 110.
            itemframe.y = sy + cellVerticalSpace;
          }

          //换行后修改最大值
          if ( itemframe.y + itemframe.height > msy )
          {
            // msy tracks the lowest bottom edge in the current row, so mixed heights wrap below
            // the tallest cell.
            msy = itemframe.y + itemframe.height;
          }

          // The next cell starts at this cell's right edge; any spacing is added when that cell is
          // placed.
          sx = itemframe.x + itemframe.width;

          sc.cellRects.Add( itemframe );
          // Each index gets a null entry, so Clear, LayoutCollectionView and GetCell can read
          // cellDict[j] directly.
          sc.cellDict[i] = null;
        }

        // The section's cell height is the bottom of its last row, with no trailing spacing; an
        // empty section gives 0.
        sc.cellsHeight = msy;
        _sections.Add( sc );
      }
    }

    /// <summary>
    /// 刷新整个容器高度布局.
    /// </summary>
    private void UpdateContentSize()
    {
      // The total is top padding, plus each section's header and cells, plus bottom padding. For
      // example, padding 10 and 10 with two sections of 30 + 105 gives 290. The same sum becomes
      // the width in horizontal mode.
      float contentHeight = padding.top;
      int cout = _sections.Count;
      for ( int i = 0; i < cout; i++ )
      {
        CollectionViewSection section = _sections[i];
        contentHeight += section.headerHeight;
        contentHeight += section.cellsHeight;
      }
      contentHeight += padding.bottom;

      if ( _directionType == DirectionType.Vertical )
      {
        _contentTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, contentHeight );
      }
      else
      {
        _contentTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, contentHeight );
      }
    }

    private void SetupScrollContent()
    {
      // In vertical mode the content stretches along the top edge with a top pivot, so y 0 shows
      // the start. In horizontal mode it spans the left edge with a left pivot, so x 0 shows the
      // start.
      if ( _directionType == DirectionType.Vertical )
      {
        scrollRect.horizontal = false;
        scrollRect.vertical = true;

        _contentTransform.anchorMin = Vector2.up;
        _contentTransform.anchorMax = Vector2.one;
        _contentTransform.pivot = new Vector2( 0.5f, 1 );
      }
      else
      {
        scrollRect.horizontal = true;
        scrollRect.vertical = false;

        _contentTransform.anchorMin = Vector2.zero;
        _contentTransform.anchorMax = Vector2.up;
        _contentTransform.pivot = new Vector2( 0, 0.5f );
      }
    }
    #endregion

    #region 视图布局方法

    /// <summary>
    /// 滚动回到顶部.
    /// </summary>
    public void ScrollToTop()
    {
      // This goes through SetScrollOffset, so the layout refreshes at once.
      SetScrollOffset( 0 );
    }

    /// <summary>
    /// 页面滑动.
    /// </summary>
    /// <param name="value"></param>
    private void OnScroll(Vector2 value)
    {
      // Layout runs before the listeners, so they see the cells for the new position.
      LayoutCollectionView();
      _didScrollAction?.Invoke( value );
    }

    /// <summary>
    /// 视图布局、展示候替换
    /// </summary>
    private void LayoutCollectionView()
    {
      // contentOffset is how far the content has scrolled from its start, in the same units as the
      // cached rects, and boundSize is the viewport length. A span counts as visible when it
      // overlaps [contentOffset, contentOffset + boundSize], and touching edges count.
      float contentOffset = 0f; // 视图偏移
      float boundSize = 0f; // 视图区域大小
      // Headers are sized to this width: the content width less the left and right padding.
      float viewWidth = _contentTransform.rect.width - padding.left - padding.right; // 视图内content宽度

      if ( _directionType == DirectionType.Vertical )
      {
        contentOffset = _contentTransform.anchoredPosition.y;
        boundSize = _scrollRectTransform.rect.height;
      }
      else
      {
        contentOffset = -_contentTransform.anchoredPosition.x;
        boundSize = _scrollRectTransform.rect.width;
      }

      // topOffset is the start of each section along the scroll axis. It begins after the top
      // padding and advances by header plus cells at the end of each pass.
      float topOffset = padding.top;
      int cout = _sections.Count;
      for ( int i = 0; i < cout; i++ )
      {
        var sectionHeight = 0f; // 章节高度

        //获取当前章节的章节和item数据
        CollectionViewSection section = _sections[i];
        sectionHeight = section.headerHeight + section.cellsHeight;

        // For example, with offset 100 and viewport 400, a section at 450 overlaps the range
        // because 450 <= 500, but a section at 510 does not.
        var isSectionVisible = (topOffset + sectionHeight >= contentOffset && topOffset <= contentOffset + boundSize);
        // When a whole section is off-screen, its header and cells go back to the pools. Their
        // slots are cleared so the delegates are asked again when the section returns.
        if ( !isSectionVisible ) //重用当前章节内容
        {
          var sectionHeader = section.header;
          if ( sectionHeader != null )
          {
            QueueReusable( sectionHeader );
            section.header = null;
          }

          var cellDict = section.cellDict;
          if ( cellDict != null && cellDict.Count > 0 )
          {
            int itemCount = section.numberOfCellsInSection;
            for ( int j = 0; j < itemCount; j++ )
            {
              var cell = cellDict[j];
              if ( cell != null )
              {
                QueueReusable( cell );
                cellDict[j] = null;
              }
            }
          }
        }
        else
        {
          var sectionHeader = section.header;
          var sectionHeaderHeight = section.headerHeight;

          // Only the header's bottom edge is tested against the top of the viewport. Because its
          // section overlaps, a header below the viewport is still created.
          var isSectionHeaderVisible = (topOffset + sectionHeaderHeight >= contentOffset);
          if ( !isSectionHeaderVisible )
          {
            if ( sectionHeader != null ) //重用当前章节内容
            {
              QueueReusable( sectionHeader );
              section.header = null;
            }
          }
          else if ( sectionHeader == null && headerForSectionDelegate != null )
          {
            sectionHeader = headerForSectionDelegate( this, i );
            if ( sectionHeader != null )
            {
              // Headers carry their section index and cell index 0.
              sectionHeader.sectionIndex = i;
              sectionHeader.cellIndex = 0;
              section.header = sectionHeader;

              // Scale and rotation are reset because pooled or new views may carry other values.
              // The header is placed top-left at (padding.left, -topOffset); this happens only in
              // vertical mode.
              var srt = sectionHeader.transform as RectTransform;
              if ( srt != null )
              {
                srt.localScale = Vector3.one;
                srt.localEulerAngles = Vector3.zero;

                if ( _directionType == DirectionType.Vertical )
                {
                  srt.anchorMin = Vector2.up;
                  srt.anchorMax = Vector2.up;
                  srt.pivot = new Vector2( 0, 1 );
                  srt.sizeDelta = new Vector2( viewWidth, sectionHeaderHeight );
                  srt.anchoredPosition = new Vector2( padding.left, -topOffset );
                }
              }
            }
          }


          //item;
          int itemCount = section.numberOfCellsInSection;
          for ( int j = 0; j < itemCount; j++ )
          {
            var cellFrame = section.cellRects[j];
            // This turns the cached, section-relative y into a content coordinate: section start,
            // plus header height, plus rect y.
            var cellOffset = topOffset + sectionHeaderHeight + cellFrame.y;
            var isCellVisible = (cellOffset + cellFrame.height >= contentOffset && cellOffset <= contentOffset + boundSize);

            if ( !isCellVisible )
            {
              // An off-screen cell goes back to the pool and its slot is cleared.
              if ( section.cellDict.ContainsKey( j ) )
              {
                //重用当前章节该行cell
                CollectionViewCell cell = section.cellDict[j];
                section.cellDict[j] = null;
                if ( cell != null )
                {
                  QueueReusable( cell );
                }
              }
            }
            else
            {
              CollectionViewCell cell = null;
              //获取并设计cell的内容展示方法
              if ( section.cellDict.ContainsKey( j ) )
              {
                cell = section.cellDict[j];
              }

              // A visible slot with no view asks the delegate. When the delegate returns null, the
              // slot stays empty and is asked again on the next layout.
              if ( cell == null && cellForItemDelegate != null )
              {
                cell = cellForItemDelegate( this, i, j );
                if ( cell != null )
                {
                  cell.sectionIndex = i;
                  cell.cellIndex = j;
                  section.cellDict[j] = cell;

                  // The cell gets its cached rect with a top-left anchor and pivot. Rect x already
                  // includes padding.left, and y is negated because content y grows downward. This
                  // happens only in vertical mode.
                  var crt = cell.transform as RectTransform;
                  if ( crt != null )
                  {
                    crt.localScale = Vector3.one;
                    crt.localEulerAngles = Vector3.zero;

                    if ( _directionType == DirectionType.Vertical )
                    {
                      crt.anchorMin = Vector2.up;
                      crt.anchorMax = Vector2.up;
                      crt.pivot = new Vector2( 0, 1 );
                      crt.sizeDelta = new Vector2( cellFrame.width, cellFrame.height );
                      crt.anchoredPosition = new Vector2( cellFrame.x, -cellOffset );
                    }
                  }
                }
              }
            }
          }
        }

        topOffset += sectionHeight;
      }
    }
    #endregion

    #region 公开查询和控制方法
    /// <summary>
    /// 获取指定Section的偏移Offset.
    /// </summary>
    /// <returns></returns>
    public float GetSectionOffset(int sectionIndex)
    {
      // The result is the section's start: top padding plus the lengths of all earlier sections.
      // Indexes past the end clamp to the last section; for example, index 5 of 3 sections sums
      // sections 0 and 1.
      float sectionOffset = padding.top;
      int count = Mathf.Clamp( sectionIndex, 0, _sections.Count - 1 );
      for ( int i = 0; i < count; i++ )
      {
        CollectionViewSection item = _sections[i];
        sectionOffset += item.headerHeight;
        sectionOffset += item.cellsHeight;
      }

      return sectionOffset;
    }

    /// <summary>
    /// 获取指定Section和Cell的偏移Offset.
    /// </summary>
    /// <returns></returns>
    public float GetCellOffset(int sectionIndex, int cellIndex)
    {
      // The result is section start, plus header, plus the cell's row y, capped at the maximum
      // scroll so it can be passed to SetScrollOffset. The cell index is clamped, and an empty
      // section gives the end of its header.
      float cellOffset = GetSectionOffset( sectionIndex );
      int sIndex = Mathf.Clamp( sectionIndex, 0, _sections.Count - 1 );
      sIndex = sIndex < 0 ? 0 : sIndex;
      CollectionViewSection section = _sections[sIndex];
      cellOffset += section.headerHeight;
      int cIndex = Mathf.Clamp( cellIndex, 0, section.numberOfCellsInSection - 1 );
      Rect cellRect = section.numberOfCellsInSection > 0 ? section.cellRects[cIndex] : Rect.zero;
      cellOffset += cellRect.y;

      //获取最大偏移
      float boundSize = 0f; //区域大小
      // boundSize is the maximum scroll, content length minus viewport length. For example,
      // content 2000 and viewport 800 give 1200, so a cell at 1500 returns 1200.
      if ( _directionType == DirectionType.Vertical )
      {
        boundSize = _contentTransform.sizeDelta.y - _scrollRectTransform.rect.height;
      }
      else
      {
        boundSize = _contentTransform.sizeDelta.x - _scrollRectTransform.rect.width;
      }
      cellOffset = cellOffset > boundSize ? boundSize : cellOffset;

      return cellOffset;
    }

    /// <summary>
    /// 获取指定Section的Header.
    /// </summary>
    /// <returns></returns>
    public CollectionViewCell GetSectionHeader(int sectionIndex)
    {
      // A header exists only while its section is visible, so this returns null for an off-screen
      // section.
      if ( sectionIndex < this._sections.Count )
      {
        return this._sections[sectionIndex].header;
      }
      return null;
    }

    /// <summary>
    /// 获取指定Section和Cell的Cell
    /// </summary>
    /// <param name="sectionIndex"></param>
    /// <param name="cellIndex"></param>
    /// <returns></returns>
    public CollectionViewCell GetCell(int sectionIndex, int cellIndex)
    {
      // Only cells currently laid out are returned; off-screen slots hold null.
      if ( sectionIndex < this._sections.Count )
      {
        CollectionViewSection section = this._sections[sectionIndex];
        if ( cellIndex < section.numberOfCellsInSection )
        {
          return section.cellDict[cellIndex];
        }
      }
      return null;
    }
    #endregion

    #region 一些基本配置
    /// <summary>
    /// 滑动到指定的位置.
    /// </summary>
    /// <param name="offset"></param>
    /// <param name="clamped"></param>
    public void SetScrollOffset(float offset, bool clamped = true)
    {
      // Vertical offsets are capped at content height minus viewport height, and never below 0.
      // Horizontal offsets run at or below 0. There the limit is viewport width minus content
      // width, so content 1000 and viewport 400 give -600. Passing clamped false skips these
      // checks.
      if ( _directionType == DirectionType.Vertical )
      {
        if ( clamped )
        {
          var maxOffset = _contentTransform.rect.height - _scrollRectTransform.rect.height;
          if ( maxOffset < 0 )
          {
            maxOffset = 0;
          }
          if ( offset > maxOffset )
          {
            offset = maxOffset;
          }
        }
        _contentTransform.anchoredPosition = new Vector2( 0, offset );
      }
      else
      {
        if ( clamped )
        {
          var maxOffset = _scrollRectTransform.rect.width - _contentTransform.rect.width;
          if ( maxOffset > 0 )
          {
            maxOffset = 0;
          }
          if ( offset < maxOffset )
          {
            offset = maxOffset;
          }
        }
        _contentTransform.anchoredPosition = new Vector2( offset, 0 );
      }

      // Layout runs right away instead of waiting for the ScrollRect event.
      this.OnScroll( this._contentTransform.anchoredPosition );
    }

    /// <summary>
    /// 获取内容高度.
    /// </summary>
    /// <returns></returns>
    public float GetContentHeight()
    {
      // In vertical mode, after UpdateContentSize this equals the computed total length.
      return this._contentTransform.rect.height;
    }
    #endregion

    #region 页面级方法
    /// <summary>
    /// 滚动到前一页.
    /// </summary>
    public void ScrollToBeforePage()
    {
      // Going back one page moves by one viewport length toward the start. Horizontally x gains
      // the width, capped at 0, so -900 with width 400 becomes -500. Vertically y loses the
      // height, floored at 0.
      if ( this._directionType == DirectionType.Horizontal )
      {
        var width = _scrollRectTransform.rect.width;
        var byX = this.ScrollOffset.x + width;
        byX = Mathf.Min( byX, 0 );

        this.SetScrollOffset( byX, false );
      }
      else
      {
        var height = _scrollRectTransform.rect.height;
        var byY = this.ScrollOffset.y - height;
        byY = Mathf.Max( byY, 0 );

        this.SetScrollOffset( byY, false );
      }
    }

    /// <summary>
    /// 滚动到下一页.
    /// </summary>
    public void ScrollToNextPage()
    {
      // The move is one viewport length further, unclamped, and skipped once the new start would
      // be within 1 unit of the content end. For example, content 2000 and viewport 800 move y
      // from 800 to 1600, but not from 1600.
      if ( this._directionType == DirectionType.Horizontal )
      {
        var width = _scrollRectTransform.rect.width;
        var nextX = this.ScrollOffset.x - width;
        if ( -nextX < this._contentTransform.rect.width - 1 )
        {
          this.SetScrollOffset( nextX, false );
        }
      }
      else
      {
        var height = _scrollRectTransform.rect.height;
        var nextY = this.ScrollOffset.y + height;
        if ( nextY < this._contentTransform.rect.height - 1 )
        {
          this.SetScrollOffset( nextY, false );
        }
      }
    }
    #endregion

    #region 成员变量区
    /// <summary>
    /// 滚动方向.
    /// <see cref="DirectionType"/>
    /// </summary>
    private DirectionType _directionType;
    /// <summary>
    /// 页面滚动事件.
    /// </summary>
    private UnityAction<Vector2> _didScrollAction;
    /// <summary>
    /// 视图主体.
    /// </summary>
    private RectTransform _rectTransform;
    /// <summary>
    /// 视图滚动框
    /// </summary>
    private RectTransform _scrollRectTransform;
    /// <summary>
    /// 视图cell组装区.
    /// </summary>
    private RectTransform _contentTransform;
    /// <summary>
    /// 视图代理对象-提供视图index、视图数量、视图高度、展示视图样式.
    /// </summary>
    public NumberOfSectionsDelegate numberOfSectionsDelegate;
    /// <summary>
    /// When a height or width delegate is null, the matching default field below is used. Without
    /// cellForItemDelegate no cells are placed.
    /// </summary>
    public NumberOfCellsInSectionDelegate numberOfCellsInSectionDelegate;
    public CellForItemDelegate cellForItemDelegate;
    public HeaderForSectionDelegate headerForSectionDelegate;
    public HeightForHeaderInSectionDelegate heightForHeaderInSectionDelegate;
    public HeightForCellDelegate heightForCellDelegate;
    public WidthForCellDelegate widthForCellDelegate;
    private ScrollRect _scrollRect;

    /// <summary>
    /// 是否需要自动归顶.
    /// </summary>
    public bool isAutoScrollToTop;
    /// <summary>
    /// 列表边距
    /// </summary>
    public EdgeInsets padding;
    /// <summary>
    /// 默认章节Header高度
    /// </summary>
    public float sectionHeaderHeight;
    /// <summary>
    /// 默认Cell高度
    /// </summary>
    public float cellHeight;
    /// <summary>
    /// 默认Cell宽度
    /// </summary>
    public float cellWidth;
    /// <summary>
    /// 每行Cell间距
    /// </summary>
    public float cellVerticalSpace;
    /// <summary>
    /// 每列Cell间距
    /// </summary>
    public float cellHorizontalSpace;

    // 代理类型声明
    /// <summary>
    /// 方向类型.
    /// </summary>
    public enum DirectionType
    {
      /// <summary>
      /// 垂直滚动.
      /// </summary>
      Vertical,
      /// <summary>
      /// 水平滚动
      /// </summary>
      Horizontal
    }
    public delegate int NumberOfSectionsDelegate(CollectionView collectionView);
    public delegate int NumberOfCellsInSectionDelegate(CollectionView collectionView, int sectionIndex);
    /// <summary>
    /// Cell and header delegates return the view to place, or null to leave that slot empty for
    /// now.
    /// </summary>
    public delegate CollectionViewCell CellForItemDelegate(CollectionView collectionView, int sectionIndex, int cellIndex);
    public delegate CollectionViewCell HeaderForSectionDelegate(CollectionView collectionView, int sectionIndex);
    public delegate float HeightForHeaderInSectionDelegate(CollectionView collectionView, int sectionIndex);
    public delegate float HeightForCellDelegate(CollectionView collectionView, int sectionIndex, int cellIndex);
    public delegate float WidthForCellDelegate(CollectionView collectionView, int sectionIndex, int cellIndex);
    #endregion
  }
}
