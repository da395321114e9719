/*
 * Keeps two stacks of Invocation objects and runs their stored actions as the user steps back and
 * forth. Register pushes onto the undo stack and drops all redo history. Undo moves the newest
 * entry to the redo stack and runs its undo action, and Redo moves it back and runs its redo
 * action. Both lists are created lazily by their properties, so assigning null just empties them.
 * didChangeAction fires after Clear, Register, and any Undo or Redo that moved an entry.
 */
using UnityEngine.Events;
using UnityEngine;
using System.Collections.Generic;

namespace JALSALOR.Foundation
{
    /// <summary>
    /// UndoManager
    /// </summary>
    public class UndoManager
    {
        private List<Invocation> _undoInvocations;
        /// <summary>
        /// The getter recreates an empty list after null is assigned, so callers never see null.
        /// </summary>
        private List<Invocation> undoInvocations
        {
            get
            {
                if (_undoInvocations == null)
                {
                    _undoInvocations = new List<Invocation>();
                }
                return _undoInvocations;
            }
            set
            {
                this._undoInvocations = value;
            }
        }

        private List<Invocation> _redoInvocations;
        private List<Invocation> redoInvocations
        {
            get
            {
                if (_redoInvocations == null)
                {
                    _redoInvocations = new List<Invocation>();
                }
                return _redoInvocations;
            }
            set
            {
                this._redoInvocations = value;
            }
        }

        public UnityAction didChangeAction;

        public bool isCanUndo
        {
            get
            {
                return undoInvocations.Count > 0;
            }
        }

        public bool isCanRedo
        {
            get
            {
                return redoInvocations.Count > 0;
            }
        }

        private void AddUndo(Invocation invocation)
        {
            undoInvocations.Add(invocation);
        }

        private void AddRedo(Invocation invocation)
        {
            redoInvocations.Add(invocation);
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            redoInvocations = null;
            undoInvocations = null;
            didChangeAction?.Invoke();
        }

        public void Undo()
        {
            if (isCanUndo)
            {
                int lastIndex = undoInvocations.Count - 1;
                Invocation undoInvocation = undoInvocations[lastIndex];
                undoInvocations.RemoveAt(lastIndex);
                // The entry moves to redo before its action runs, so the stacks are already
                // updated when the action runs; if it throws, didChangeAction is skipped.
                AddRedo(undoInvocation);
                undoInvocation.undoAction?.Invoke();
                didChangeAction?.Invoke();
            }
        }

        public void Redo()
        {
            if (isCanRedo)
            {
                // Taking the last element makes the lists act as stacks: the most recently undone
                // entry is redone first.
                int lastIndex = redoInvocations.Count - 1;
                Invocation redoInvocation = redoInvocations[lastIndex];
                redoInvocations.RemoveAt(lastIndex);
                AddUndo(redoInvocation);
                redoInvocation.redoAction?.Invoke();
                didChangeAction?.Invoke();
            }
        }

        /// <summary>
        /// 注册一个undo-redo操作
        /// </summary>
        /// <param name="invocation"> 需要注册的undo-redo操作对象</param>
        /// <param name="isAutoRedo">是否自动执行redo，默认为false</param>
        public void Register(Invocation invocation, bool isAutoRedo = false)
        {
            redoInvocations = null;     // 每当注册一个新的操作时，redoInvocation就全部失效。
            AddUndo(invocation);
            // With isAutoRedo false the invocation is only recorded; with true its redoAction
            // applies the change right away.
            if (isAutoRedo)
            {
                invocation.redoAction?.Invoke();
            }
            didChangeAction?.Invoke();
        }

    }
}
