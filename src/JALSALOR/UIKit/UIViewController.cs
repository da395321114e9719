/*
 * Base controller that pairs a UIView with the navigation controller holding it. LoadView routes
 * to the overridable ViewDidLoad hook, and the appear and disappear hooks are empty placeholders
 * for the view lifecycle.
 */
using UnityEngine;

namespace JALSALOR.UIKit
{
    public class UIViewController
    {
        public UIView view;
        public UINavigationController navigationController;

        public virtual void Init()
        {
        }

        /// <summary>
        /// A subclass that overrides LoadView without calling base no longer gets ViewDidLoad.
        /// </summary>
        public virtual void LoadView()
        {
            ViewDidLoad();
        }

        /// <summary>
        /// 加载完毕
        /// </summary>
        public virtual void ViewDidLoad() { }

        /// <summary>
        /// 即将显示
        /// </summary>
        public void ViewWillAppear()
        {

        }
        /// <summary>
        /// 显示完毕
        /// </summary>
        public void ViewDidAppear()
        {

        }
        /// <summary>
        /// 即将消失
        /// </summary>
        public void ViewWillDisappear()
        {

        }
        /// <summary>
        /// 消失完毕
        /// </summary>
        public void ViewDidDisappear()
        {

        }


    }
}
