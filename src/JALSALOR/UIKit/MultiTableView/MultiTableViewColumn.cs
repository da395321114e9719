/*
 * Per-column layout cache from UpdateDataCache: size, fixed flags, the live header and the
 * sections, whose header and row heights sum into sectionsHeight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALSALOR.UIKit.MultiTableView
{
    public class MultiTableViewColumn
    {
        public int index;

        public float width;

        public bool isFixed;

        public float headerHeight;

        public MultiTableViewCell header;

        public bool isHeaderFixed;

        public float sectionsHeight;

        public int numberOfSectionsInColumn;

        public List<MultiTableViewSection> sections;
    }
}
