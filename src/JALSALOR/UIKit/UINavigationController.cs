/*
 * Keeps a stack of view controllers. Push ignores a controller that is already on the stack and
 * logs a warning. Pop removes the top controller and discards it, or logs a warning when the stack
 * is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JALSALOR.UIKit
{
    public class UINavigationController
    {
        private Stack<UIViewController> _controllerStack = new Stack<UIViewController>(10);

        public void Push(UIViewController viewController)
        {
            // Contains scans the whole stack, which keeps each controller on it at most once.
            if (_controllerStack.Contains(viewController))
            {
                Debug.LogWarning("该控制器已经在栈里!");
                return;
            }

            _controllerStack.Push(viewController);
        }

        public void Pop()
        {
            if (!_controllerStack.TryPop(out var vc))
            {
                Debug.LogWarning("控制器的栈已经空了!");
            }
        }
    }
}
