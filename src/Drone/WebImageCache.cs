/*
 * Caches downloaded images as files under the app's persistent data folder, with a JSON index of
 * url, file name and Unix-second timestamps, so that a repeat request can be served from disk.
 * Every public call first awaits a one-time initialization, which loads the index and purges
 * expired entries on the thread pool. After that, the in-memory list is changed on the main
 * thread. Disk hits are decoded through UnityWebRequestTexture behind a semaphore, and concurrent
 * reads of one url share one load task. Saves write the file in the background, then update the
 * entry, trim by oldest access and schedule a debounced index write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Drone
{
    /// <summary>
    /// 网络图片缓存（索引 + 本地文件）。
    /// 线程模型：
    /// - 主线程 API 对外行为保持兼容（async 后，调用方在 await 后取回主线程）
    /// - 重 IO / JSON 迁移到线程池执行，降低尖刺
    /// - 同一 url 的命中读取合并等待，避免惊群
    /// </summary>
    public static class WebImageCache
    {
        #region 配置
        /// <summary>过期天数：超过该天数未被访问的条目会在下次初始化时被清理（默认 30）。</summary>
        public static int expireDays = 30;
        /// <summary>磁盘缓存最大条目数（LRU，超限淘汰最旧；默认 500）。</summary>
        public static int maxEntries = 500;
        /// <summary>缓存读取最大并发数（默认 1）。</summary>
        public static int maxConcurrentLoads = 1;
        #endregion
        
        /// <summary>
        /// Its size comes from maxConcurrentLoads (at least 1) when the class is first initialized,
        /// so changing that field afterwards does not resize the gate.
        /// </summary>
        private static readonly SemaphoreSlim _loadGate = new SemaphoreSlim(Mathf.Max(1, maxConcurrentLoads), Mathf.Max(1, maxConcurrentLoads));
        /// <summary>
        /// Maps a url to the load currently reading it, so a second request for that url awaits the
        /// same task instead of reading the file again.
        /// </summary>
        private static readonly Dictionary<string, Task<Texture2D>> _inFlightReads = new Dictionary<string, Task<Texture2D>>();

        // ---- Profiler Markers（CacheEntry.FindEntry / GetContent / JsonWrite）----
        private static readonly Unity.Profiling.ProfilerMarker MarkerInitBackground =
            new Unity.Profiling.ProfilerMarker("WebImageCache.Init_FromJson+Purge(bg)");
        private static readonly Unity.Profiling.ProfilerMarker MarkerFindEntry =
            new Unity.Profiling.ProfilerMarker("WebImageCache.FindEntry");
        private static readonly Unity.Profiling.ProfilerMarker MarkerGetContent =
            new Unity.Profiling.ProfilerMarker("WebImageCache.UWRDone_GetContent+Refresh");
        private static readonly Unity.Profiling.ProfilerMarker MarkerSaveWriteFile =
            new Unity.Profiling.ProfilerMarker("WebImageCache.Save_WriteFile(bg)");
        private static readonly Unity.Profiling.ProfilerMarker MarkerCloneSnapshot =
            new Unity.Profiling.ProfilerMarker("WebImageCache.CloneSnapshot");
        private static readonly Unity.Profiling.ProfilerMarker MarkerToJsonWrite =
            new Unity.Profiling.ProfilerMarker("WebImageCache.ToJson+WriteJson(bg)");
        private static readonly Unity.Profiling.ProfilerMarker MarkerTrimEntries =
            new Unity.Profiling.ProfilerMarker("WebImageCache.TrimToMaxEntries");

        #region 数据结构
        /// <summary>
        /// Root object of the JSON index, since JsonUtility cannot serialize a bare list at top
        /// level.
        /// </summary>
        [Serializable]
        public class CacheData
        {
            public List<CacheEntry> entries = new List<CacheEntry>();
        }

        [Serializable]
        public class CacheEntry
        {
            public string url;
            /// <summary>
            /// Relative to the cache directory: 32 hex characters from the url's MD5 plus an
            /// extension chosen from the image bytes.
            /// </summary>
            public string fileName;
            public long savedTimestamp;
            /// <summary>
            /// Unix seconds (UTC) of the last save or successful disk read; it drives both expiry
            /// at startup and LRU trimming.
            /// </summary>
            public long lastAccessTimestamp;
        }

        /// <summary>
        /// Carries the loaded index, and whether purging changed it, from the thread pool back to
        /// the main thread.
        /// </summary>
        private readonly struct InitResult
        {
            public readonly CacheData Data;
            public readonly bool Changed;

            public InitResult(CacheData data, bool changed)
            {
                Data = data;
                Changed = changed;
            }
        }
        #endregion

        /// <summary>
        /// Every index change inside this window after the first is written by the same pass.
        /// </summary>
        private const int JsonSaveDebounceMs = 500;
        private const string CacheFolderName = "WebImageCache";
        private const string JsonFileName = "WebImageCache.json";

        #region 静态字段
        private static string _cacheDirectory;
        /// <summary>
        /// Computed lazily so it can be read before initialization; internal code uses
        /// _cacheDirectory, which initialization sets to the same path.
        /// </summary>
        public static string CacheDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_cacheDirectory))
                    _cacheDirectory = Path.Combine(Application.persistentDataPath, CacheFolderName);
                return _cacheDirectory;
            }
        }

        private static string JsonPath => Path.Combine(_cacheDirectory, JsonFileName);

        /// <summary>
        /// Assigned once when initialization finishes and changed in place afterwards.
        /// </summary>
        private static CacheData _data;
        private static bool _initialized;
        /// <summary>
        /// Lets callers that arrive while initialization is still running await the same work.
        /// </summary>
        private static Task _initSharedTask;
        /// <summary>
        /// True while a debounced index write is pending, so further changes do not start a second
        /// save loop.
        /// </summary>
        private static bool _jsonSaveScheduled;
        #endregion

        #region 核心逻辑
        /// <summary>
        /// 加载图片（磁盘命中优先，否则直接返回 null，由调用方自己走网络请求）。
        /// API 兼容：
        /// - 仅有其中一个任务取消时，会话级下载应继续（取消由调用方决定）
        /// </summary>
        public static UniTask<Texture2D> LoadTextureAsync(string url, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(url))
                return UniTask.FromResult<Texture2D>(null);

            return LoadTextureCoreAsync(url, cancellationToken);
        }

        private static async UniTask<Texture2D> LoadTextureCoreAsync(string url, CancellationToken ct)
        {
            await EnsureInitializedAsync();

            // A read for this url is already running, so this caller waits for it and gets a copy,
            // because the original texture goes to the request that started the load.
            if (_inFlightReads.TryGetValue(url, out var inflight))
                return CopyForCaller(await inflight.AsUniTask().AttachExternalCancellation(ct));

            CacheEntry entry;
            using (MarkerFindEntry.Auto())
            {
                entry = FindEntry(url);
            }
            // Null signals a miss, and the caller then fetches from the network.
            if (entry == null || string.IsNullOrEmpty(entry.fileName))
                return null;

            // Converted to a Task so several awaiters can share it, since a UniTask may be awaited
            // only once.
            var loadTask = LoadCoreAsync(url, entry).AsTask();
            _inFlightReads[url] = loadTask;
            try
            {
                // On cancel only this caller's wait ends; the load keeps running for any joined
                // callers.
                return await loadTask.AsUniTask().AttachExternalCancellation(ct);
            }
            catch (OperationCanceledException)
            {
                // The cancelled caller will never receive the texture, so it is destroyed once the
                // load finishes.
                DestroyWhenLoaded(loadTask).Forget();
                throw;
            }
            finally
            {
                // Removed on every exit path, so later requests start a fresh read rather than
                // joining a finished task.
                _inFlightReads.Remove(url);
            }
        }

        /// <summary>
        /// Gives a joining caller its own texture that it can destroy independently, with the same
        /// flags and wrap mode as the original.
        /// </summary>
        private static Texture2D CopyForCaller(Texture2D shared)
        {
            if (shared == null) return null;
            var copy = UnityEngine.Object.Instantiate(shared);
            copy.hideFlags = HideFlags.HideAndDontSave;
            copy.wrapMode = TextureWrapMode.Clamp;
            return copy;
        }

        private static async UniTaskVoid DestroyWhenLoaded(Task<Texture2D> loadTask)
        {
            var tex = await loadTask;
            if (tex != null) UnityEngine.Object.Destroy(tex);
        }

        /// <summary>
        /// A missing, unreadable or undecodable file has its entry and file removed and returns
        /// null, so the next request is a miss and the caller refetches.
        /// </summary>
        private static async UniTask<Texture2D> LoadCoreAsync(string url, CacheEntry entry)
        {
            var path = Path.Combine(_cacheDirectory, entry.fileName);
            if (!File.Exists(path))
            {
                RemoveEntry(entry);
                return null;
            }

            // 并发读取限流：避免低质量场景下多文件同时读导致卡顿/抖动
            await _loadGate.WaitAsync();
            try
            {
                using var uwr = UnityWebRequestTexture.GetTexture("file://" + path);
                var op = uwr.SendWebRequest();
                // Polls once per player-loop frame until the request completes.
                while (!op.isDone)
                    await UniTask.Yield();

                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"[WebImageCache] 缓存图片加载失败: {url}\n{uwr.error}");
                    RemoveEntry(entry);
                    return null;
                }

                Texture2D tex;
                using (MarkerGetContent.Auto())
                {
                    tex = DownloadHandlerTexture.GetContent(uwr);
                    if (tex != null)
                    {
                        tex.hideFlags = HideFlags.HideAndDontSave;
                        tex.wrapMode = TextureWrapMode.Clamp;
                        // A successful read counts as an access, which delays expiry and LRU
                        // eviction for this entry.
                        entry.lastAccessTimestamp = NowSeconds();
                        SaveJsonAsync();
                    }
                }

                if (tex == null)
                {
                    RemoveEntry(entry);
                    return null;
                }

                return tex;
            }
            finally
            {
                // Released in finally so a failed or throwing read cannot keep a slot and stall
                // later reads.
                _loadGate.Release();
            }
        }

        /// <summary>保存图片到缓存（线程池写文件，主线程只做一次 URL 元数据更新）。</summary>
        public static async UniTask<bool> SaveAsync(string url, byte[] imageBytes)
        {
            if (string.IsNullOrEmpty(url) || imageBytes == null || imageBytes.Length == 0)
                return false;

            await EnsureInitializedAsync();

            // The name hashes the url, so re-saving a url overwrites the same file unless the
            // detected format, and with it the extension, changes.
            var fileName = UrlToFileName(url, imageBytes);
            // The file is written before the entry is touched, so a failed write returns false and
            // leaves the index unchanged.
            if (!await RunOnBackground(() =>
            {
                try
                {
                    using var _ = MarkerSaveWriteFile.Auto();
                    EnsureCacheDirectory();
                    File.WriteAllBytes(Path.Combine(_cacheDirectory, fileName), imageBytes);
                    return true;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[WebImageCache] 缓存图片写入失败: {url}\n{ex}");
                    return false;
                }
            }))
            {
                return false;
            }

            // RunOnBackground resumes on the main thread, so _data can be changed here.
            var now = NowSeconds();
            var entry = FindEntry(url);
            if (entry == null)
            {
                entry = new CacheEntry { url = url };
                _data.entries.Add(entry);
            }
            else if (!string.IsNullOrEmpty(entry.fileName) && entry.fileName != fileName)
            {
                // Example: a url saved first as PNG and later as JPEG maps to <hash>.png and then
                // <hash>.jpg, and the old .png is deleted so it is not left orphaned.
                TryDeleteFile(Path.Combine(_cacheDirectory, entry.fileName));
            }

            entry.fileName = fileName;
            entry.savedTimestamp = now;
            entry.lastAccessTimestamp = now;
            // Runs after the entry is stamped with the current time, which places it at the newest
            // end of the sort.
            TrimToMaxEntries();
            SaveJsonAsync();

            return true;
        }

        /// <summary>保存图片到缓存（fire-and-forget，不阻塞调用方）。</summary>
        public static void Save(string url, byte[] imageBytes)
        {
            if (string.IsNullOrEmpty(url) || imageBytes == null || imageBytes.Length == 0)
                return;

            // The caller gets no result; a failed file write is only logged inside SaveAsync.
            SaveAsync(url, imageBytes).Forget();
        }

        /// <summary>清除所有缓存（内存引用 + 磁盘文件）。</summary>
        public static async UniTask ClearAllAsync()
        {
            await EnsureInitializedAsync();

            // The index is emptied and saved first, then the files listed in the copy are deleted
            // on the thread pool.
            var snapshot = _data.entries.ToArray();
            _data.entries.Clear();
            SaveJsonAsync();

            await RunOnBackground(() =>
            {
                for (int i = 0; i < snapshot.Length; i++)
                    TryDeleteFile(Path.Combine(_cacheDirectory, snapshot[i].fileName));
            });
        }

        /// <summary>预热缓存系统，避免第一次加载图片卡顿。</summary>
        public static async UniTask WarmUpAsync()
        {
            // A 2x2 transparent PNG runs the save, file read and decode paths once with a tiny
            // image.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            var pixel = new Color(0, 0, 0, 0);
            tex.SetPixels(new[] { pixel, pixel, pixel, pixel });
            tex.Apply();
            var bytes = tex.EncodeToPNG();
            UnityEngine.Object.Destroy(tex);

            const string warmupUrl = "__webimagecache_warmup__";
            if (await SaveAsync(warmupUrl, bytes))
            {
                var tempTex = await LoadTextureAsync(warmupUrl);
                if (tempTex != null) UnityEngine.Object.Destroy(tempTex);
            }

            // Removed even if the save or load failed, so the warm-up entry and its file do not
            // stay behind.
            var entry = FindEntry(warmupUrl);
            if (entry != null) RemoveEntry(entry);

            WebImageFetcher.WarmUpSpritePipeline();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void AutoWarmUpSpriteBeforeSceneLoad()
        {
            try { WebImageFetcher.WarmUpSpritePipeline(); }
            catch (Exception ex) { Debug.LogWarning($"[WebImageCache] Sprite 预热失败: {ex}"); }
        }

        /// <summary>
        /// The catch covers only exceptions thrown before WarmUpAsync first yields; the rest of the
        /// warm-up is not awaited.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AutoWarmUpOnSceneLoad()
        {
            try { WarmUpAsync().Forget(); }
            catch (Exception ex) { Debug.LogWarning($"[WebImageCache] 自动预热失败: {ex}"); }
        }
        #endregion

        #region 初始化
        private static UniTask EnsureInitializedAsync()
        {
            if (_initialized)
                return UniTask.CompletedTask;

            _initSharedTask ??= EnsureInitializedCoreAsync().AsTask();
            // AsUniTask(true) resumes the awaiting caller on the current synchronization context,
            // which keeps later _data access on the main thread.
            return _initSharedTask.AsUniTask(true);
        }

        /// <summary>
        /// Runs only once because _initSharedTask is created once, so the quitting handler is
        /// subscribed once as well.
        /// </summary>
        private static async UniTask EnsureInitializedCoreAsync()
        {
            // Set before the background work because LoadJsonFromDisk, JsonPath and every file
            // path read this field directly.
            _cacheDirectory = Path.Combine(Application.persistentDataPath, CacheFolderName);
            EnsureCacheDirectory();
            Application.quitting += FlushJsonSync;

            var initResult = await RunOnBackground(() =>
            {
                CacheData data;
                bool changed;
                using (MarkerInitBackground.Auto())
                {
                    data = LoadJsonFromDisk();
                    changed = PurgeExpiredInData(data);
                }
                return new InitResult(data, changed);
            });

            _data = initResult.Data;
            // _data is set before the flag, so a caller that takes the fast path already sees a
            // loaded index.
            _initialized = true;
            // Purging changed only the in-memory data, so the index file is rewritten to match.
            if (initResult.Changed) SaveJsonAsync();
        }
        #endregion

        #region JSON 持久化
        private static void SaveJsonAsync()
        {
            if (_jsonSaveScheduled) return;
            _jsonSaveScheduled = true;
            JsonSaveLoopAsync().Forget();
        }

        private static async UniTaskVoid JsonSaveLoopAsync()
        {
            // Waits 500 ms on the Update loop, in scaled time because ignoreTimeScale is false.
            await UniTask.Delay(JsonSaveDebounceMs, false, PlayerLoopTiming.Update);
            // Cleared before the snapshot, so a change made during the background write schedules
            // a new save.
            _jsonSaveScheduled = false;

            if (_data != null)
            {
                CacheData snapshot;
                using (MarkerCloneSnapshot.Auto())
                {
                    // Cloned on the main thread so the background serializer never reads the live
                    // list while it changes.
                    snapshot = CloneData(_data);
                }
                await RunOnBackground(() =>
                {
                    try
                    {
                        using var _ = MarkerToJsonWrite.Auto();
                        EnsureCacheDirectory();
                        File.WriteAllText(JsonPath, JsonUtility.ToJson(snapshot, true));
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"[WebImageCache] 缓存 JSON 写入失败: {ex}");
                    }
                });
            }
        }

        /// <summary>
        /// Copies each entry field by field; sharing the CacheEntry objects would let main-thread
        /// updates overlap with serialization.
        /// </summary>
        private static CacheData CloneData(CacheData source)
        {
            var cloned = new CacheData();
            for (int i = 0; i < source.entries.Count; i++)
            {
                var e = source.entries[i];
                cloned.entries.Add(new CacheEntry
                {
                    url = e.url,
                    fileName = e.fileName,
                    savedTimestamp = e.savedTimestamp,
                    lastAccessTimestamp = e.lastAccessTimestamp
                });
            }
            return cloned;
        }

        /// <summary>
        /// A pending debounced save may never run at quit, so the live index is written
        /// synchronously. Before initialization it writes nothing, so an empty index cannot
        /// overwrite the file.
        /// </summary>
        private static void FlushJsonSync()
        {
            if (!_initialized || _data == null) return;
            try
            {
                EnsureCacheDirectory();
                File.WriteAllText(JsonPath, JsonUtility.ToJson(_data, true));
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[WebImageCache] 缓存 JSON 落盘失败: {ex}");
            }
        }

        /// <summary>
        /// A missing or empty file yields an empty index. A read or parse error is logged and also
        /// yields an empty index, which the next save writes over the old file.
        /// </summary>
        private static CacheData LoadJsonFromDisk()
        {
            var data = new CacheData();
            try
            {
                var path = Path.Combine(_cacheDirectory, JsonFileName);
                if (File.Exists(path))
                {
                    string json = File.ReadAllText(path);
                    if (!string.IsNullOrEmpty(json))
                        data = JsonUtility.FromJson<CacheData>(json) ?? new CacheData();
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[WebImageCache] 缓存 JSON 解析失败，将重建: {ex}");
                data = new CacheData();
            }
            return data;
        }
        #endregion

        #region 过期清理
        private static bool PurgeExpiredInData(CacheData data)
        {
            bool changed = false;
            // With the default 30 days this is 2,592,000 seconds.
            long expireSeconds = (long)TimeSpan.FromDays(expireDays).TotalSeconds;
            long now = NowSeconds();

            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = data.entries.Count - 1; i >= 0; i--)
            {
                if (now - data.entries[i].lastAccessTimestamp > expireSeconds)
                {
                    if (!string.IsNullOrEmpty(data.entries[i].fileName))
                        TryDeleteFile(Path.Combine(_cacheDirectory, data.entries[i].fileName));
                    data.entries.RemoveAt(i);
                    changed = true;
                }
            }

            if (changed)
                Debug.Log($"[WebImageCache] 已清理过期缓存（超过 {expireDays} 天未使用）");

            return changed;
        }
        #endregion

        #region LRU 淘汰
        private static void TrimToMaxEntries()
        {
            // A maxEntries of zero or less disables trimming.
            if (maxEntries <= 0 || _data.entries.Count <= maxEntries)
                return;

            using var _ = MarkerTrimEntries.Auto();
            // Puts the oldest access first; reordering the live list is harmless because lookups
            // scan by url.
            _data.entries.Sort((a, b) => a.lastAccessTimestamp.CompareTo(b.lastAccessTimestamp));
            // Example: 503 entries with maxEntries 500 gives 3, so the three oldest are removed.
            int removeCount = _data.entries.Count - maxEntries;
            var filesToDelete = new List<string>(removeCount);
            for (int i = 0; i < removeCount; i++)
            {
                if (!string.IsNullOrEmpty(_data.entries[i].fileName))
                    filesToDelete.Add(_data.entries[i].fileName);
            }
            _data.entries.RemoveRange(0, removeCount);
            // The entries leave the index at once; their files are deleted on the thread pool
            // without waiting.
            RunOnBackground(() =>
            {
                for (int i = 0; i < filesToDelete.Count; i++)
                    TryDeleteFile(Path.Combine(_cacheDirectory, filesToDelete[i]));
            }).Forget();
            Debug.Log($"[WebImageCache] 缓存记录超过上限 {maxEntries}，已淘汰最旧的 {removeCount} 条");
        }
        #endregion

        #region 工具方法
        private static void RemoveEntry(CacheEntry entry)
        {
            if (!string.IsNullOrEmpty(entry.fileName))
                TryDeleteFile(Path.Combine(_cacheDirectory, entry.fileName));
            _data.entries.Remove(entry);
            SaveJsonAsync();
        }

        /// <summary>
        /// Linear scan with exact string match, and the first match wins.
        /// </summary>
        private static CacheEntry FindEntry(string url)
        {
            for (int i = 0; i < _data.entries.Count; i++)
            {
                if (_data.entries[i].url == url)
                    return _data.entries[i];
            }
            return null;
        }

        private static long NowSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// MD5 yields 16 bytes, written as 32 lowercase hex characters, and the detected extension
        /// is appended.
        /// </summary>
        private static string UrlToFileName(string url, byte[] imageBytes)
        {
            string ext = GetImageExtension(imageBytes);
            using var md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(url));
            var sb = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));
            return sb + ext;
        }

        private static string GetImageExtension(byte[] bytes)
        {
            // Checks the first two bytes of the PNG signature and of the JPEG start-of-image
            // marker; four bytes or fewer, or any other format, gets .img.
            if (bytes != null && bytes.Length > 3)
            {
                if (bytes[0] == 0x89 && bytes[1] == 0x50) return ".png";
                if (bytes[0] == 0xFF && bytes[1] == 0xD8) return ".jpg";
            }
            return ".img";
        }

        /// <summary>
        /// Errors are swallowed here; a later write into the folder reports its own failure.
        /// </summary>
        private static void EnsureCacheDirectory()
        {
            try
            {
                if (!string.IsNullOrEmpty(_cacheDirectory) && !Directory.Exists(_cacheDirectory))
                    Directory.CreateDirectory(_cacheDirectory);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Failures are logged, not thrown, so cleanup loops go on to the next file.
        /// </summary>
        private static void TryDeleteFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[WebImageCache] 删除缓存文件失败: {filePath}\n{ex}");
            }
        }

        /// <summary>
        /// 将任务投递到线程池执行；支持 await，不阻塞 Unity 主线程。
        /// </summary>
        private static UniTask<T> RunOnBackground<T>(Func<T> func)
        {
            // configureAwait: true resumes the awaiting code on the main thread, which SaveAsync
            // and initialization rely on before touching _data.
            return UniTask.RunOnThreadPool(func, configureAwait: true);
        }

        private static UniTask RunOnBackground(Action action)
        {
            return UniTask.RunOnThreadPool(action, configureAwait: true);
        }
        #endregion
    }
}
