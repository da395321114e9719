using System.Collections.Generic;
using UnityEngine;

namespace JALSALOR.UIKit.Collection
{
    /// <summary>
    /// collectionview的Section数据缓存对象
    /// </summary>
    internal class CollectionViewSection
    {
        /// <summary>
        /// Section索引.
        /// </summary>
        public int index;

        /// <summary>
        /// Section Header高度.
        /// </summary>
        public float headerHeight;

        /// <summary>
        /// Section下Cell数量.
        /// </summary>
        public int numberOfCellsInSection;

        /// <summary>
        /// Section下Cell大小集合.
        /// </summary>
        public List<Rect> cellRects;

        /// <summary>
        /// Cell总高度.
        /// </summary>
        public float cellsHeight;

        /// <summary>
        /// Section视图.
        /// </summary>
        public CollectionViewCell header;

        /// <summary>
        /// Section下Cell索引-视图.
        /// </summary>
        public Dictionary<int, CollectionViewCell> cellDict;
    }
}
