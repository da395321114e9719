/*
 * Holds one section's layout data (header and row heights, row count) and its live header and
 * cells keyed by int.
 */
using System.Collections.Generic;

namespace JALSALOR.UIKit
{
    public class TableViewSection
    {
        public int index;
        public float headerHeight;
        public int numberOfRowsInSection;
        public List<float> rowHeights;
        public float rowsHeight;

        public TableViewCell header;
        public Dictionary<int, TableViewCell> cellDict;
    }
}
