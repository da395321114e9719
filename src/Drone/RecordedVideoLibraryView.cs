/*
 * Lists saved screen recordings as clickable items, and plays, deletes or exports them.
 * RefreshLibrary runs on enable when autoRefreshOnEnable is set. It reads every record from
 * ScreenCaptureTool, optionally clears the old items, and instantiates one itemPrefab per record
 * under content, tracking each in currentItems. Clicking an item points the
 * VideoPlayerController's player at the record's path, restarts the controller's object and hides
 * libraryPanel. DeleteVideoItem removes the file and metadata through ScreenCaptureTool before
 * dropping the item. ExportVideoItem copies the file to a path the user picks in a save dialog.
 */
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    /// <summary>
    /// 录像库视图：管理所有已保存视频项的生成、选择与删除
    /// 需挂载到录像库中包含滚动视图内容（Content）的根对象上
    /// </summary>
    public class RecordedVideoLibraryView : MonoBehaviour
    {
        [Header("UI 引用")]
        [SerializeField] public Transform content; // 滚动视图的内容容器
        [SerializeField] public RecordedVideoItem itemPrefab; // 视频项预制体
        public GameObject libraryPanel;
        public VideoPlayerController videoPlayerController;

        [Header("刷新设置")]
        [SerializeField] public bool autoRefreshOnEnable = true; // 是否在启用面板时自动刷新
        [SerializeField] public bool clearBeforeRefresh = true;  // 刷新前是否先清空已有项

        /// <summary>
        /// Holds every item made by CreateItem; ClearAllItems and DeleteVideoItem only remove what
        /// is listed here.
        /// </summary>
        public List<RecordedVideoItem> currentItems = new List<RecordedVideoItem>();

        private void OnEnable()
        {
            if (autoRefreshOnEnable)
                RefreshLibrary();
        }

        /// <summary>
        /// 从元数据文件中加载所有录像记录并生成 UI 项
        /// </summary>
        public void RefreshLibrary()
        {
            var allDatas = ScreenCaptureTool.LoadAllCaptureData();
            // With clearing turned off, existing items stay and each refresh appends a full new
            // set after them.
            if (clearBeforeRefresh)
                ClearAllItems();

            foreach (var data in allDatas)
            {
                CreateItem(data);
            }

            // The count is of records loaded, not of items now under content.
            Debug.Log($"录像库刷新完毕，共 {allDatas.Count} 个录像文件。");
        }

        /// <summary>
        /// 清空当前所有视频项
        /// </summary>
        public void ClearAllItems()
        {
            foreach (var item in currentItems)
            {
                // Skips entries whose object Unity has already destroyed.
                if (item != null)
                    Destroy(item.gameObject);
            }
            currentItems.Clear();
        }

        /// <summary>
        /// 创建单个视频项
        /// </summary>
        private void CreateItem(ScreenCaptureTool.CaptureSaveData data)
        {
            var item = Instantiate(itemPrefab, content);
            item.gameObject.SetActive(true);
            item.Init(this, data);

            // 为视频项添加点击播放功能（整个项可点击）
            var btn = item.GetComponent<Button>();
            // The whole item becomes clickable even if the prefab has no Button of its own.
            if (btn == null)
                btn = item.gameObject.AddComponent<Button>();
            // Drops any listeners the prefab's Button carried, so a click only runs OnItemClicked.
            btn.onClick.RemoveAllListeners();
            // The lambda captures this item, so each button plays its own record.
            btn.onClick.AddListener(() => OnItemClicked(item));

            currentItems.Add(item);
        }

        /// <summary>
        /// 点击视频项的回调：播放对应录像
        /// </summary>
        private void OnItemClicked(RecordedVideoItem item)
        {
            var data = item.GetData();
            Debug.Log($"点击录像：{data.name}，路径：{data.path}");

            // Without a controller the click is only logged and the library panel stays open.
            if (videoPlayerController != null)
            {
                // 1. 设置播放路径为录像路径
                videoPlayerController.videoPlayer.url = data.path;

                // 2. 重新激活播放器以开始播放
                videoPlayerController.gameObject.SetActive(false);
                // Turning the object off and on makes Unity run its OnDisable and then its
                // OnEnable, even when it was already active.
                videoPlayerController.gameObject.SetActive(true);

                // 3. 隐藏录像库面板
                libraryPanel.SetActive(false);
            }
        }

        /// <summary>
        /// 统一删除唯一入口：完全委托给 ScreenCaptureTool
        /// </summary>
        public void DeleteVideoItem(RecordedVideoItem item)
        {
            string videoPath = item.GetData().path;

            // 如果当前播放器正在播放即将删除的文件，先停止
            if (videoPlayerController != null && videoPlayerController.videoPlayer.url == videoPath)
            {
                videoPlayerController.videoPlayer.Stop();
                videoPlayerController.gameObject.SetActive(false);
            }

            // 调用工具类的删除方法（同时删除文件与元数据）
            bool success = ScreenCaptureTool.DeleteVideoFileAndMetadata(videoPath);

            // On failure the item stays in currentItems and on screen.
            if (success)
            {
                // 从 UI 上移除
                if (currentItems.Contains(item))
                {
                    currentItems.Remove(item);
                    Destroy(item.gameObject);
                }

                // Destroy takes effect at the end of the frame, so item can still be read here.
                Debug.Log($"录像已删除：{item.GetData().name}");
                ShowTemporaryMessage("删除成功");
            }
            else
            {
                Debug.LogError($"删除失败：{item.GetData().name}");
                ShowTemporaryMessage("删除失败，请检查文件权限");
            }
        }

        /// <summary>
        /// 导出选中视频项（复制到用户指定位置）
        /// </summary>
        public void ExportVideoItem(RecordedVideoItem item)
        {
            string videoPath = item.GetData().path;

            if (string.IsNullOrEmpty(videoPath) || !File.Exists(videoPath))
            {
                ShowTemporaryMessage("源文件不存在，无法导出");
                Debug.LogError($"导出失败，文件不存在：{videoPath}");
                return;
            }

            // 在当前文件所在目录打开保存文件面板（使用 TriLib 的 StandaloneFileBrowser）
            string fileName = Path.GetFileName(videoPath);
            // The extension without its dot heads the filter list before the fixed formats; for
            // example, "clip.mp4" gives "mp4".
            string ext = Path.GetExtension(videoPath).TrimStart('.');
            string initialPath = Path.GetDirectoryName(videoPath); // 保存文件面板的初始目录
            
            ExtensionFilter[] filters = new[]
            {
                new ExtensionFilter("视频文件", ext, "mp4", "mov", "avi")
            };

            var fileItem = StandaloneFileBrowser.SaveFilePanel("导出视频", initialPath, fileName, filters);

            // A null result or an empty name is treated as the user cancelling.
            if (fileItem != null && !string.IsNullOrEmpty(fileItem.Name))
            {
                string destPath = fileItem.Name;
                // The copy replaces any file already at the chosen path, and I/O failures land in
                // the catch below.
                try
                {
                    // 直接复制文件到用户选择的位置
                    File.Copy(videoPath, destPath, overwrite: true);
                    Debug.Log($"视频导出成功：{destPath}");
                    ShowTemporaryMessage($"导出成功：{Path.GetFileName(destPath)}");
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"导出失败：{e.Message}");
                    ShowTemporaryMessage("导出失败，请检查磁盘空间或权限");
                }
            }
            else
            {
                Debug.Log("用户取消了导出操作");
            }
        }

        // 临时显示提示（目前只输出日志）
        private void ShowTemporaryMessage(string msg)
        {
            // Only writes to the log; nothing is shown on screen.
            Debug.Log($"[录像库提示] {msg}");
        }
    }
}
