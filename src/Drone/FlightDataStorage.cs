/*
 * Keeps examination results as batches in one JSON file under the persistent data path, with the
 * parsed contents cached in a static Wrapper. LoadWrapper fills the cache on first use and every
 * query or change works on that cached object; SaveWrapper writes it back, first turning in-memory
 * capture images into base64 PNG text, and by default then uploads. When GameManager reports a Pro
 * activation with an active code, SyncFromServer merges server batches into the cache by a
 * device-and-time key, and UploadToServer sends a copy without images. Merging and marking batches
 * as uploaded happen inside the server response callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;

namespace Drone
{
    /// <summary>
    /// 飞行数据本地存储工具类
    /// 【核心特性】
    /// 1. 本地优先：所有保存操作先写本地文件，再尝试上传，无网络时不影响用户
    /// 2. 同步：从服务器拉取最新数据并合并到本地
    /// 3. 智能上传：有网络时自动上传，上传失败保留本地数据
    /// 4. 离线可用：添加、删除、查询完全离线可用
    /// 5. 分组归档：所有飞行数据按「考核批次 RecordBatch」为单位归档
    /// </summary>
    public static class FlightDataStorage
    {
        /// <summary>
        /// Root object of the JSON file; LoadWrapper and SyncFromServer leave its batches sorted
        /// newest first.
        /// </summary>
        [Serializable]
        public class Wrapper
        {
            public List<RecordBatch> batches = new List<RecordBatch>();
        }

        [Serializable]
        public class RecordBatch
        {
            /// <summary>
            /// SaveBatch writes it as "yyyy-MM-dd HH:mm:ss", so comparing the strings orders
            /// batches by time; it is also part of the merge key and the lookup in DeleteBatch.
            /// </summary>
            public string batchTime;
            public EVRENOMode mode;
            public string deviceCode;
            public List<UIFlightDataView.ItemData> items;
            /// <summary>
            /// New batches from SaveBatch start false; a successful upload sets it true on every
            /// cached batch.
            /// </summary>
            public bool isUpload;
            public bool isPass;
        }
        /// <summary>
        /// Counts per mode; passRate is a percentage from 0 to 100.
        /// </summary>
        public struct ModeStatistics
        {
            public int totalCount;
            public int passCount;
            public int failCount;
            public float passRate;
        }

        /// <summary>
        /// Null until the first LoadWrapper and again after RefreshCache; every method shares this
        /// one instance.
        /// </summary>
        private static Wrapper cachedWrapper;

        private static string SaveFolder =>
            Path.Combine(Application.persistentDataPath, "FlightData");

        private static string SaveFilePath =>
            Path.Combine(SaveFolder, "flight_data.json");

        #region 上传/同步条件判断

        /// <summary>
        /// 是否可以上传/同步
        /// 条件：GameManager 实例存在 且 isEvrenoPro == true
        /// </summary>
        private static bool IsEvrenoPro =>
            GameManager.Instance != null && GameManager.Instance.isEvrenoPro;

        /// <summary>
        /// 从 GameManager 获取 evreNoActiveCode，不存在则返回 null
        /// </summary>
        private static string GetActiveCode() => GameManager.Instance?.evreNoActiveCode;

        /// <summary>
        /// 获取当前设备码
        /// </summary>
        private static string GetDeviceCode() => DeviceInfoUtility.DeviceUniqueIdentifier;

        #endregion

        /// <summary>
        /// 生成考核批次唯一键：device_batchTime
        /// 用于防止同步时重复合并
        /// </summary>
        private static string GetBatchKey(RecordBatch batch)
        {
            // Example: deviceCode "A1" and batchTime "t" give "A1_t", a missing deviceCode gives
            // "_t", and a missing batchTime gives null so the batch is left out of the merge.
            if (batch == null || string.IsNullOrEmpty(batch.batchTime))
                return null;
            string device = string.IsNullOrEmpty(batch.deviceCode) ? "" : batch.deviceCode;
            return device + "_" + batch.batchTime;
        }

        #region 服务器同步

        /// <summary>
        /// 从服务器拉取飞行数据，并与本地数据合并
        /// 合并规则：按批次唯一键去重，新来的不覆盖本地
        /// 无网络/未登录时自动跳过，不影响本地数据
        /// </summary>
        public static void SyncFromServer()
        {
            // Without activation or a code this only makes sure the local file is loaded into the
            // cache.
            string activeCode = GetActiveCode();
            if (!IsEvrenoPro || string.IsNullOrEmpty(activeCode))
            {
                Debug.LogWarning("未激活 EVRENO Pro 或未获取到激活码，直接使用本地数据");
                LoadWrapper();
                return;
            }

            EvrenoUserInfoRequest.Get(activeCode, (response) =>
            {
                if (response.IsSuccess && response.data != null &&
                    !string.IsNullOrEmpty(response.data.AssessmentData))
                {
                    try
                    {
                        // A null deserialization result is treated as an empty server wrapper.
                        Wrapper serverWrapper = Newtonsoft.Json.JsonConvert.DeserializeObject<Wrapper>(response.data.AssessmentData);
                        if (serverWrapper == null)
                            serverWrapper = new Wrapper();

                        Wrapper localWrapper = LoadWrapper();

                        Dictionary<string, RecordBatch> mergeMap = new Dictionary<string, RecordBatch>();

                        // Local batches go in first and server batches are added only under new
                        // keys, so on a clash the local copy wins; batches without a key from
                        // either side are not kept in the rebuilt cache.
                        foreach (var batch in localWrapper.batches)
                        {
                            string key = GetBatchKey(batch);
                            if (!string.IsNullOrEmpty(key))
                                mergeMap[key] = batch;
                        }
                        foreach (var batch in serverWrapper.batches)
                        {
                            string key = GetBatchKey(batch);
                            if (!string.IsNullOrEmpty(key) && !mergeMap.ContainsKey(key))
                                mergeMap[key] = batch;
                        }

                        // Dictionary order carries no meaning, so the list is re-sorted with b
                        // before a to put the newest batchTime first.
                        cachedWrapper = new Wrapper { batches = new List<RecordBatch>(mergeMap.Values) };
                        cachedWrapper.batches.Sort((a, b) => string.Compare(b.batchTime, a.batchTime));
                        // SaveWrapper with its default argument already starts an upload, and the
                        // UploadToServer call below starts another.
                        SaveWrapper();

                        // 同步后自动上传合并结果
                        UploadToServer();

                        Debug.Log($"从服务器同步飞行数据成功，共 {cachedWrapper.batches.Count} 个考核批次");
                    }
                    catch (Exception ex)
                    {
                        // Any exception in parsing or merging falls back to whatever the cache
                        // already holds.
                        Debug.LogError("解析服务器飞行数据失败，使用本地数据：" + ex.Message);
                        LoadWrapper();
                    }
                }
                else
                {
                    // 无网络或无数据，使用本地
                    Debug.LogWarning("获取服务器飞行数据失败（可能无网络），使用本地数据" + response.message);
                    LoadWrapper();

                    // 有网络但没有服务器数据，尝试上传本地数据
                    if (response.IsSuccess)
                    {
                        // A successful reply without server data pushes the local batches up.
                        UploadToServer();
                    }
                }
            });
        }

        /// <summary>
        /// 上传当前完整数据到服务器
        /// </summary>
        public static void UploadToServer(UnityAction<bool> callback = null)
        {
            string activeCode = GetActiveCode();
            if (!IsEvrenoPro || string.IsNullOrEmpty(activeCode))
            {
                Debug.LogWarning("未激活 EVRENO Pro 或未获取到激活码，无法上传");
                callback?.Invoke(false);
                return;
            }
            // Copies are built so cached batches keep their images: each item is sent with capture
            // null and captureBase64 empty, while itemsData is the same object reference.
            Wrapper wrapper = LoadWrapper();

            Wrapper uploadWrapper = new Wrapper();
            foreach (var batch in wrapper.batches)
            {
                RecordBatch uploadBatch = new RecordBatch
                {
                    batchTime = batch.batchTime,
                    mode = batch.mode,
                    deviceCode = batch.deviceCode,
                    isUpload = batch.isUpload,
                    isPass = batch.isPass,
                    items = new List<UIFlightDataView.ItemData>()
                };

                if (batch.items != null)
                {
                    foreach (var item in batch.items)
                    {
                        var uploadItem = new UIFlightDataView.ItemData
                        {
                            title = item.title,
                            capture = null, 
                            captureBase64 = "",
                            itemsData = item.itemsData,
                            timestamp = item.timestamp
                        };
                        uploadBatch.items.Add(uploadItem);
                    }
                }

                uploadWrapper.batches.Add(uploadBatch);
            }

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(uploadWrapper, Newtonsoft.Json.Formatting.Indented);

            EvrenoUserInfoRequest.SaveAssessmentData(activeCode, json, (response) =>
            {
                if (response.IsSuccess)
                {
                    // 上传成功，标记所有批次为已上传
                    foreach (var batch in wrapper.batches)
                        batch.isUpload = true;
                    // Marks the batches of the wrapper loaded at the start of this call; saving
                    // with upload false avoids starting another upload, which would otherwise
                    // repeat after each success.
                    SaveWrapper(false);

                    Debug.Log("飞行数据上传成功");
                    callback?.Invoke(true);
                }
                else
                {
                    Debug.LogWarning("飞行数据上传失败：" + response.message);
                    callback?.Invoke(false);
                }
            });
        }

        #endregion

        #region 本地文件 I/O

        private static Wrapper LoadWrapper()
        {
            // The cached object is returned as is; the file is not read again until RefreshCache
            // clears it.
            if (cachedWrapper != null)
                return cachedWrapper;

            if (!File.Exists(SaveFilePath))
            {
                // A missing file gives an empty cached wrapper without creating the file.
                cachedWrapper = new Wrapper();
                return cachedWrapper;
            }

            try
            {
                string json = File.ReadAllText(SaveFilePath);
                cachedWrapper = Newtonsoft.Json.JsonConvert.DeserializeObject<Wrapper>(json);
                if (cachedWrapper == null)
                    cachedWrapper = new Wrapper();

                cachedWrapper.batches.Sort((a, b) => string.Compare(b.batchTime, a.batchTime));
                return cachedWrapper;
            }
            catch (Exception ex)
            {
                // A read or parse failure also caches an empty wrapper, and the next save replaces
                // the file with it.
                Debug.LogError("加载飞行数据失败：" + ex.Message);
                cachedWrapper = new Wrapper();
                return cachedWrapper;
            }
        }

        /// <summary>
        /// Needs cachedWrapper to be non-null, which holds because every caller runs LoadWrapper
        /// first; exceptions are logged, not thrown.
        /// </summary>
        private static void SaveWrapper(bool upload = true)
        {
            try
            {
                if (!Directory.Exists(SaveFolder))
                    Directory.CreateDirectory(SaveFolder);
                foreach (var batch in cachedWrapper.batches)
                {
                    if (batch.items != null)
                    {
                        foreach (var item in batch.items)
                        {
                            // Items that already carry base64 text are skipped, so each image is
                            // encoded once and kept in the file as text.
                            if (item.capture != null && string.IsNullOrEmpty(item.captureBase64))
                            {
                                byte[] pngBytes = item.capture.EncodeToPNG();
                                item.captureBase64 = Convert.ToBase64String(pngBytes);
                            }
                        }
                    }
                }

                string json = Newtonsoft.Json.JsonConvert.SerializeObject(cachedWrapper, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(SaveFilePath, json);
                // Only the upload success path passes false.
                if (upload)
                    UploadToServer();
                Debug.Log($"飞行数据已保存，共 {cachedWrapper.batches.Count} 个考核批次");
            }
            catch (Exception ex)
            {
                Debug.LogError("保存飞行数据失败：" + ex.Message);
            }
        }

        #endregion

        #region 核心接口

        /// <summary>
        /// 保存一轮完整考核数据（含所有 itemsData 虚拟仪表盘快照）
        /// 先保存本地 → 再上传服务器（自动判断网络和登录状态）
        /// </summary>
        /// <param name="items">本轮所有 ItemData</param>
        /// <param name="mode">当前飞行模式</param>
        /// <param name="isPass">本轮考核是否通过</param>
        public static void SaveBatch(List<UIFlightDataView.ItemData> items, EVRENOMode mode = EVRENOMode.Examination, bool isPass = false)
        {
            // A null or empty list writes nothing.
            if (items == null || items.Count == 0)
            {
                Debug.LogWarning("保存批次为空，已忽略");
                return;
            }

            // The sync is requested before the new batch is added; the record is then appended to
            // the cached wrapper returned by LoadWrapper.
            SyncFromServer();

            // Time has one-second resolution: two batches saved in the same second on one device
            // share a key, and only one survives a merge.
            string batchTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            Wrapper wrapper = LoadWrapper();
            RecordBatch record = new RecordBatch
            {
                batchTime = batchTime,
                mode = mode,
                deviceCode = GetDeviceCode(),
                items = items,
                isPass = isPass
            };

            
            wrapper.batches.Add(record);
            // SaveWrapper already starts an upload; this second upload only adds a log line on
            // success.
            SaveWrapper();

            UploadToServer((success) =>
            {
                if (success)
                    Debug.Log($"批次 {batchTime} 已上传");
            });
        }

        /// <summary>
        /// 获取所有考核批次（按时间倒序）
        /// </summary>
        public static List<RecordBatch> GetAllBatches()
        {
            // Returns the cached list itself, so a caller that changes it changes the cache.
            return LoadWrapper().batches;
        }

        /// <summary>
        /// 获取指定飞行模式的批次
        /// </summary>
        public static List<RecordBatch> GetAllBatches(EVRENOMode mode)
        {
            Wrapper wrapper = LoadWrapper();
            List<RecordBatch> result = new List<RecordBatch>();
            foreach (var b in wrapper.batches)
            {
                // The result is a new list holding the same batch objects as the cache.
                if (b.mode == mode) result.Add(b);
            }
            return result;
        }

        /// <summary>
        /// 获取指定模式的统计信息：总次数、通过次数、不通过次数、通过率
        /// </summary>
        public static ModeStatistics GetModeStatistics(EVRENOMode mode)
        {
            List<RecordBatch> batches = GetAllBatches(mode);
            ModeStatistics stats = new ModeStatistics
            {
                totalCount = batches.Count
            };
            foreach (var batch in batches)
            {
                if (batch.isPass)
                    stats.passCount++;
                else
                    stats.failCount++;
            }
            // Example: 3 passes in 4 batches gives 75; with no batches the rate is 0 instead of a
            // division by zero.
            stats.passRate = stats.totalCount > 0 ? (float)stats.passCount / stats.totalCount * 100f : 0f;
            return stats;
        }

        /// <summary>
        /// 获取所有 ItemData（平铺结构，按时间倒序）
        /// 方便报告制作时直接遍历所有虚拟仪表盘快照
        /// </summary>
        public static List<UIFlightDataView.ItemData> GetAllItems()
        {
            Wrapper wrapper = LoadWrapper();
            List<UIFlightDataView.ItemData> allItems = new List<UIFlightDataView.ItemData>();
            foreach (var batch in wrapper.batches)
            {
                if (batch.items != null)
                    allItems.AddRange(batch.items);
            }
            // Items from all batches are mixed and ordered by comparing timestamp strings, newest
            // first.
            allItems.Sort((a, b) => string.Compare(b.timestamp, a.timestamp));
            return allItems;
        }

        /// <summary>
        /// 删除指定考核批次
        /// </summary>
        public static bool DeleteBatch(string batchTime)
        {
            Wrapper wrapper = LoadWrapper();
            // Removes every batch with that time, whatever its device code.
            int removed = wrapper.batches.RemoveAll(b => b.batchTime == batchTime);
            if (removed > 0)
            {
                SaveWrapper();
                Debug.Log("已删除考核批次：" + batchTime);
                return true;
            }
            Debug.LogWarning("未找到对应批次：" + batchTime);
            return false;
        }

        /// <summary>
        /// 根据 ItemData timestamp 删除
        /// </summary>
        public static bool DeleteItem(string timestamp)
        {
            Wrapper wrapper = LoadWrapper();
            bool removed = false;
            foreach (var batch in wrapper.batches)
            {
                if (batch.items != null)
                {
                    int count = batch.items.RemoveAll(item => item.timestamp == timestamp);
                    if (count > 0) removed = true;
                }
            }
            if (removed)
            {
                // Drops batches emptied by this deletion, along with any batch whose items were
                // already null or empty.
                wrapper.batches.RemoveAll(b => b.items == null || b.items.Count == 0);
                SaveWrapper();
                Debug.Log("已删除 ItemData：" + timestamp);
                return true;
            }
            Debug.LogWarning("未找到对应 ItemData：" + timestamp);
            return false;
        }

        /// <summary>
        /// 清空所有数据
        /// </summary>
        public static void ClearAll()
        {
            // When the file does not exist, the cache is left as it is.
            if (File.Exists(SaveFilePath))
            {
                File.Delete(SaveFilePath);
                cachedWrapper = new Wrapper();
                Debug.Log("已清空所有飞行数据");
            }
        }

        /// <summary>
        /// 强制刷新缓存
        /// </summary>
        public static void RefreshCache()
        {
            // Discards the cache so the file is read again, dropping changes that were never
            // saved.
            cachedWrapper = null;
            LoadWrapper();
        }

        #endregion
    }
}
