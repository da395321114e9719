/*
 * A table cell that also records the column it was laid out in, set by MultiTableView each time it
 * is placed.
 */
using UnityEngine;

namespace JALSALOR.UIKit.MultiTableView
{
    [RequireComponent (typeof(CanvasGroup))]
    public class MultiTableViewCell : TableViewCell
    {
        public int columnIndex;
    }
}
