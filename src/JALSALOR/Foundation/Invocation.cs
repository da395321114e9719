/*
 * Pairs an undo callback with a redo callback, both fixed at construction and read-only from
 * outside the class.
 */
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class Invocation
    {
        public UnityAction undoAction { get; private set; }
        public UnityAction redoAction { get; private set; }

        public Invocation(UnityAction undo, UnityAction redo)
        {
            undoAction = undo;
            redoAction = redo;
        }
    }
}
