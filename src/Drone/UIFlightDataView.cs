/*
 * Shows a set of examination results, with one detail item per entry and a matching toggle that
 * reveals it. ItemData is the stored form: its capture passes through JSON as base64 PNG text and
 * is decoded into a texture on demand, while the texture and replay record are left out of the
 * JSON. onReplayClick must be assigned before SetData, because each item receives the delegate
 * when it is created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace Drone
{
    public class UIFlightDataView : MonoBehaviour
    {
        [System.Serializable]
        public class ItemData
        {
            public string title;
            [JsonIgnore]
            public Texture2D capture;
            public string captureBase64;        
            public List<ScoreItemUIData> itemsData;
            public string timestamp;
            [JsonIgnore]
            public ReplayRecord replayRecord;

            /// <summary>
            /// Rebuilds the texture from captureBase64; SetData calls it when an entry has no
            /// texture yet.
            /// </summary>
            public void SetCapture()
            {
                capture = Texture2DPngUtil.DeserializeFromPngBase64(captureBase64);
            }
        }

        [Header("预制体")]
        public UIFlightDataItem itemPrefab;
        public Toggle togglePrefab;

        public Transform itemContainer;
        public Transform toggleContainer;

        public List<UIFlightDataItem> items = new List<UIFlightDataItem>();
        public List<Toggle> toggles = new List<Toggle>();

        public UnityAction<ReplayRecord> onReplayClick;

        public void SetData(List<ItemData> dataList, bool defaultSelectFirst = true)
        {
            Clear();
            for (int i = 0; i < dataList.Count; i++)
            {
                var data = dataList[i];
                UIFlightDataItem itemUI = Instantiate(itemPrefab, itemContainer);
                // Decodes the capture only when there is no texture yet and the base64 text isn't
                // empty.
                if (!data.capture && data.captureBase64 !="" )
                {
                     data.SetCapture();
                }
                itemUI.SetData(data.capture, data.itemsData);
                itemUI.SetReplayData(data.replayRecord, onReplayClick);
                items.Add(itemUI);
                
                Toggle toggle = Instantiate(togglePrefab, toggleContainer);
                toggle.gameObject.SetActive(true);
                Text label = toggle.GetComponentInChildren<Text>(true);
                if (label != null) label.text = data.title;
                toggles.Add(toggle);
                
                // Copies the loop index so each listener shows or hides its own item and not the
                // item at i's final value.
                int index = i;
                toggle.onValueChanged.AddListener(isOn => { items[index].gameObject.SetActive(isOn); });
            }

            // Selects the first entry and shows its item.
            if (toggles.Count > 0)
            {
                toggles[0].isOn = true;
                items[0].gameObject.SetActive(true);
            }
            
            if (defaultSelectFirst && toggles.Count > 0)
                toggles[0].isOn = true;
        }

        public void Clear()
        {
            foreach (var item in items)
            {
                if (item != null) Destroy(item.gameObject);
            }

            foreach (var t in toggles)
            {
                if (t != null) Destroy(t.gameObject);
            }

            items.Clear();
            toggles.Clear();
        }

        /// <summary>
        /// Returns the position of the first toggle that is on, or -1 when none is on.
        /// </summary>
        public int GetSelectedIndex()
        {
            for (int i = 0; i < toggles.Count; i++)
            {
                if (toggles[i].isOn) return i;
            }

            return -1;
        }
    }
}
