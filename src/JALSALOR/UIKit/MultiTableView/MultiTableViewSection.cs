/*
 * Section cache that adds its column index, the live header, and live cells keyed by row index,
 * which are null while off screen.
 */
using System.Collections.Generic;

namespace JALSALOR.UIKit.MultiTableView
{
    public class MultiTableViewSection : TableViewSection
    {
        public int columnIndex;

        public MultiTableViewCell header;

        public Dictionary<int, MultiTableViewCell> cellDict;
    }
}
