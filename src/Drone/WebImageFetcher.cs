/*
 * Shows an image from a URL on this object's Image component. It tries WebImageCache first and the
 * network second, and falls back to defaultSprite on an empty URL or a failure. LoadImage cancels
 * any running load, makes a new CancellationTokenSource, shows LoadObject and starts
 * LoadInternalAsync. A load that completes ends in ApplySprite or SetDefaultImage, and both hide
 * LoadObject. _loadCts is shared between loads; only the newest load's token matches it. Textures
 * this script creates are flagged HideAndDontSave, and ApplySprite and OnDestroy destroy a
 * replaced texture only when it carries such flags.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Drone
{
    public class WebImageFetcher : MonoBehaviour
    {
        [Header("Settings")]
        public string imageUrl;
        public Sprite defaultSprite;
        /// <summary>
        /// Turned on when each load starts and turned off in ApplySprite or SetDefaultImage, once
        /// the load ends.
        /// </summary>
        public GameObject LoadObject;
        public UnityEvent<Sprite> loadSpriteEvent;
        public bool preserveAspect = true;
        [Header("Debug")][SerializeField]private bool _showLogs = true;

        // -------------------------- 性能采样标记 --------------------------

        /// <summary>网络下载总耗时（含循环内 Yield 的逐帧等待）。</summary>
        static readonly Unity.Profiling.ProfilerMarker MarkerDownloadTotal =
            new Unity.Profiling.ProfilerMarker("WebImageFetcher.NetworkDownload(incl.wait)");
        /// <summary>贴图→Sprite 创建 + Image.sprite 赋值开销。</summary>
        static readonly Unity.Profiling.ProfilerMarker MarkerApplySprite =
            new Unity.Profiling.ProfilerMarker("WebImageFetcher.ApplySprite");
        /// <summary>本地兜底：LoadImage解码（同步，应避免进入此分支）。</summary>
        static readonly Unity.Profiling.ProfilerMarker MarkerFallbackDecode =
            new Unity.Profiling.ProfilerMarker("WebImageFetcher.Fallback_LoadImageDecode(main)");
        
        /// <summary>
        /// Taken from this object in Awake; every display method assumes it is present.
        /// </summary>
        private Image _targetImage;
        private CancellationTokenSource _loadCts; // 取消令牌源
        
        private void Awake()
        {
            _targetImage = GetComponent<Image>();
            // Starts loading the inspector URL as soon as the component wakes.
            LoadImage(imageUrl);
        }

        /// <summary>
        /// The guard skips only an empty URL that equals the current one while no load is running.
        /// Any non-empty URL reloads even when unchanged. A skipped call leaves LoadObject and the
        /// sprite as they were.
        /// </summary>
        public void LoadImage( string url )
        {
            // 地址未变、为空且当前没有加载任务时不处理
            if (imageUrl == url && _loadCts is null && url == "") return;

            // The previous load's token is cancelled before a new source replaces it, so a load
            // still awaiting sees the cancellation and ends.
            CancelLoad(); // 取消当前加载
            _loadCts = new CancellationTokenSource(); // 创建新的取消令牌源
            
            // 开启进度条
            LoadObject.SetActive(true);
            
            imageUrl = url;
            // Forget is enough because LoadInternalAsync catches its own exceptions.
            LoadInternalAsync(url, _loadCts.Token).Forget();  // 将url和CTS传入内部异步加载方法并启动
        }

        private async UniTaskVoid LoadInternalAsync(string url, CancellationToken ct)
        {
            Texture2D texture = null;
            try
            {
                // An empty URL shows the default image, and the finally block still releases the
                // token source.
                if (string.IsNullOrEmpty(url))
                {
                    SetDefaultImage();
                    return;
                }

                // 1. 优先从缓存获取 Texture
                texture = await WebImageCache.LoadTextureAsync(url, ct);
                
                // 对象已销毁则退出
                if (this == null) return;

                if (texture != null)
                {
                    // 缓存命中，直接应用
                    ApplySprite(texture);
                    return;
                }

                // 2. 缓存未命中，开始网络下载（字节数据）
                byte[] bytes = await DownloadBytesAsync(url, ct);
                // Each await can outlast the component. Unity's == reports a destroyed component
                // as null, so the method stops without touching the Image.
                if (this == null) return;

                if (bytes == null)
                {
                    if (this != null) SetDefaultImage();
                    return;
                }

                // The save gets no token, so a cancel during it is noticed only by the
                // ThrowIfCancellationRequested check two lines below.
                bool saveSuccess = await WebImageCache.SaveAsync(url, bytes);
                if (this == null) return;
                ct.ThrowIfCancellationRequested();

                // 3. 保存成功后重新从缓存读取 Texture
                if (saveSuccess)
                {
                    // After a successful save the texture comes from a fresh cache read instead of
                    // from decoding the bytes here.
                    texture = await WebImageCache.LoadTextureAsync(url, ct);
                }

                // 4. 重新读取失败或保存失败：降级到同步解码
                if (texture == null)
                {
                    using (MarkerFallbackDecode.Auto())
                    {
                        // The 2x2 size is a placeholder; LoadImage resizes the texture to the
                        // decoded image.
                        texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (!texture.LoadImage(bytes))
                        {
                            Debug.LogWarning("图片数据解析失败");
                            // A texture that fails to decode is destroyed before the default image
                            // is shown.
                            Destroy(texture);
                            if (this != null) SetDefaultImage();
                            return;
                        }
                        texture.hideFlags = HideFlags.HideAndDontSave;
                        texture.wrapMode = TextureWrapMode.Clamp;
                    }
                    // 保存失败时再同步写入缓存
                    if (!saveSuccess)
                    {
                        // When the async save failed, the bytes are written to the cache
                        // synchronously once more.
                        WebImageCache.Save(url, bytes);
                    }
                }

                if (this != null)
                {
                    // The texture passes to ApplySprite, which flags it so that a later
                    // ApplySprite or OnDestroy destroys it.
                    ApplySprite(texture);
                    // ApplySprite 会创建 Sprite 并发送回调
                    // texture已交给ApplySprite处理，这里置空
                    texture = null;
                    bytes = null; // 释放字节数据
                }
                else
                {
                    // With the component gone nothing will display or release the texture, so it
                    // is destroyed here.
                    Destroy(texture);
                }
            }
            catch (System.OperationCanceledException) { /* 忽略取消异常 */ }
            catch (System.Exception ex)
            {
                // Any other failure is logged and shows the default image, but only while the
                // component still exists.
                if (this != null)
                {
                    Debug.LogWarning($"[WebImageFetcher] 加载失败: {ex}");
                    SetDefaultImage();
                }
            }
            finally
            {
                // 仅在一次加载完成（成功/失败/取消）时清理 CTS
                if (this != null && _loadCts != null && _loadCts.Token == ct)
                {
                    // Clears the source only if it still belongs to this load. After a newer
                    // LoadImage call, _loadCts holds another source with a different token, which
                    // that newer load still needs.
                    CancelLoad();
                }
            }
        }

        private async UniTask<byte[]> DownloadBytesAsync(string url, CancellationToken ct)
        {
            using (MarkerDownloadTotal.Auto())
            {
                using var request = UnityWebRequest.Get(url);
                var op = request.SendWebRequest();
                
                // UniTask 异步等待，并支持取消
                while (!op.isDone) 
                {
                    // The request is polled once per frame. On cancellation it is aborted and the
                    // load ends through the same OperationCanceledException catch.
                    if (ct.IsCancellationRequested)
                    {
                        request.Abort();
                        throw new System.OperationCanceledException(ct);
                    }
                    await UniTask.Yield(ct);
                }

                // Any non-success result yields null, which the caller turns into the default
                // image.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning("下载失败: " + request.error);
                    return null;
                }

                return request.downloadHandler.data; // 获取字节数据
            }
        }

        /// <summary>
        /// 预热 Sprite 创建管线：创建并立即销毁一个极小的 Sprite。
        /// 在空闲时机调用一次即可。
        /// </summary>
        public static void WarmUpSpritePipeline()
        {
            // Creates a 2x2 transparent texture and a sprite over it, then destroys both right
            // away, so nothing stays in memory.
            var tiny = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            var clear = new Color(0, 0, 0, 0);
            tiny.SetPixels(new[] { clear, clear, clear, clear });
            tiny.Apply();
            tiny.hideFlags = HideFlags.HideAndDontSave;
            var warmSprite = Sprite.Create(tiny, new Rect(0, 0, 2, 2), Vector2.one * 0.5f);
            Destroy(warmSprite);
            Destroy(tiny);
        }

        private void CancelLoad()
        {
            // Without a source there is nothing to cancel, so repeated calls do nothing.
            if (_loadCts == null) return;

            _loadCts.Cancel();
            _loadCts.Dispose();
            _loadCts = null;
        }

        private void ApplySprite(Texture2D texture)
        {
            using (MarkerApplySprite.Auto())
            {
            // 标记纹理，替换或销毁时由本脚本释放
            texture.hideFlags = HideFlags.HideAndDontSave; 
            
            // 直接创建Sprite显示，并由这个脚本管理图片销毁
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
            
            // 先释放旧资源
            if (_targetImage.sprite != null && _targetImage.sprite.texture != null)
            {
                // Only textures flagged exactly DontSave or HideAndDontSave are destroyed, which
                // covers textures passed through ApplySprite and leaves textures with other flags
                // alone.
                if (_targetImage.sprite.texture.hideFlags == HideFlags.DontSave || _targetImage.sprite.texture.hideFlags == HideFlags.HideAndDontSave) Destroy(_targetImage.sprite.texture);
            }
            
            _targetImage.sprite = sprite;
            _targetImage.preserveAspect = preserveAspect;

            // 加载完成，关闭进度条
            LoadObject.SetActive(false);
            
            // 发送加载完成事件
            loadSpriteEvent?.Invoke(sprite);
            }
        }

        private void SetDefaultImage()
        {
            // 加载结束，关闭进度条
            LoadObject.SetActive(false);
            // Without a defaultSprite the previously shown sprite stays.
            if (defaultSprite != null)
                _targetImage.sprite = defaultSprite;
        }

        private void OnDestroy()
        {
            CancelLoad(); // 对象销毁时取消未完成的下载
            // Releases the displayed texture under the same flag rule as ApplySprite.
            if (_targetImage.sprite != null && _targetImage.sprite.texture != null)
            {
                if (_targetImage.sprite.texture.hideFlags == HideFlags.DontSave || _targetImage.sprite.texture.hideFlags == HideFlags.HideAndDontSave) Destroy(_targetImage.sprite.texture);
            }
            
            loadSpriteEvent.RemoveAllListeners();
        }
    }
}
