/*
 * Keeps a last-in-first-out set of named back handlers and, on Android, runs the most recently
 * added one whenever the Escape key (the device back button) goes down. The static AddAction and
 * RemoveAction edit the list and dictionary on the singleton instance. The list keeps insertion
 * order, and the dictionary maps each name to its handler. Invoking a handler does not remove it,
 * so callers pop their own entry with RemoveAction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace JALSALOR.Foundation
{
    public class AndroidInputManager : MonoSingleton<AndroidInputManager>
    {
        /// <summary>
        /// Name-to-handler lookup; names stay unique because AddAction refuses a name already
        /// present.
        /// </summary>
        private readonly Dictionary<string, UnityAction> _backActionDict = new Dictionary<string, UnityAction>();
        /// <summary>
        /// Insertion order of names, where the last element is what the back key triggers; e.g.
        /// after adding "Shop" then "Popup", back runs Popup's handler until "Popup" is removed.
        /// </summary>
        private readonly List<string> _backActionList = new List<string>();
        private RuntimePlatform _platform;

        private void Start()
        {
            // The platform is read once here, so Update skips input polling entirely off Android.
            Instance._platform = Application.platform;
        }

        private void OnDestroy()
        {
            _backActionDict.Clear();
            _backActionList.Clear();
        }

        public static void AddAction(string actionName, UnityAction action)
        {
            if (Instance == null)
                return;

            if (Instance._backActionDict.Keys.Contains(actionName))
            {
                Debug.Log("Did have action name: " + actionName);
                return;
            }

            Instance._backActionList.Add(actionName);
            Instance._backActionDict[actionName] = action;
        }

        public static void RemoveAction(string actionName)
        {
            if (!isExists)
                return;

            if (Instance._backActionDict.Keys.Contains(actionName) == false)
            {
                Debug.Log("Did not have action name: " + actionName);
                return;
            }

            Instance._backActionList.Remove(actionName);
            Instance._backActionDict.Remove(actionName);
        }

        private void InvokeLastAction()
        {
            if (_backActionList.Count == 0)
                return;

            // Last() peeks without removing, so repeated presses keep firing the same handler.
            var lastAction = _backActionList.Last();
            _backActionDict[lastAction].Invoke();
        }

        private void Update()
        {
            if (_platform == RuntimePlatform.Android)
                if (Input.GetKeyDown(KeyCode.Escape))
                    InvokeLastAction();
        }
    }
}
