/*
 * Singleton that downloads images by URL with UnityWebRequestTexture in a coroutine, caches them
 * in memory per URL, and returns them through callbacks. LoadSprite and LoadTexture first answer
 * from their cache. Otherwise they start DownloadImage, which reports failures through onError and
 * hands a texture to a lambda that fills the caches and then calls onComplete. LoadSprite fills
 * both dictionaries, while LoadTexture fills only the texture one. ClearCache, also run from
 * OnDestroy, destroys cached textures and empties both dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Drone
{
    public class WebTextureDownloader : JALSALOR.Foundation.MonoSingleton<WebTextureDownloader>
    {
        // 缓存：URL -> Texture2D（避免重复下载同一图片）
        private Dictionary<string, Texture2D> _textureCache = new Dictionary<string, Texture2D>();
        // 缓存：URL -> Sprite（如果需要UI显示）
        private Dictionary<string, Sprite> _spriteCache = new Dictionary<string, Sprite>();

        
        /// <summary>
        /// 下载图片并加载为Sprite（支持UI显示）
        /// </summary>
        /// <param name="url">图片URL</param>
        /// <param name="onComplete">下载完成回调（Sprite）</param>
        /// <param name="onError">下载失败回调（错误信息）</param>
        public void LoadSprite(string url, Action<Sprite> onComplete, Action<string> onError = null)
        {
            // 检查URL有效性
            if (string.IsNullOrEmpty(url))
            {
                onError?.Invoke("URL不能为空！");
                return;
            }

            // 先查缓存，直接返回已下载的Sprite
            if (_spriteCache.TryGetValue(url, out Sprite cachedSprite))
            {
                // On a cache hit the callback runs before LoadSprite returns; on a miss it runs
                // after the download, a frame or more later.
                onComplete?.Invoke(cachedSprite);
                return;
            }

            // 开始协程下载
            StartCoroutine(DownloadImage(url, (texture) =>
            {
                // 下载成功：将Texture2D转为Sprite
                Sprite sprite = Sprite.Create(
                    texture, 
                    new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f) // 锚点（居中）
                );

                // 缓存并回调
                _spriteCache[url] = sprite;
                // Storing the texture too lets a later LoadTexture for this URL be answered from
                // cache. Overlapping requests for one URL each download, and the last to finish
                // leaves its entries here.
                _textureCache[url] = texture;
                onComplete?.Invoke(sprite);
            }, onError));
        }

        /// <summary>
        /// 下载图片并加载为Texture2D（适用于3D贴图等场景）
        /// </summary>
        public void LoadTexture(string url, Action<Texture2D> onComplete, Action<string> onError = null)
        {
            // 检查URL有效性
            if (string.IsNullOrEmpty(url))
            {
                onError?.Invoke("URL不能为空！");
                return;
            }

            // 先查缓存，直接返回已下载的Texture
            if (_textureCache.TryGetValue(url, out Texture2D cachedTexture))
            {
                onComplete?.Invoke(cachedTexture);
                return;
            }

            // 开始协程下载
            StartCoroutine(DownloadImage(url, (texture) =>
            {
                // 下载成功：缓存并回调Texture
                _textureCache[url] = texture;
                // Only the texture cache is filled, so a later LoadSprite for this URL downloads
                // again.
                onComplete?.Invoke(texture);
            }, onError));
        }

        /// <summary>
        /// 协程：下载图片并解析为Texture2D
        /// </summary>
        private static IEnumerator DownloadImage(string url, Action<Texture2D> onSuccess, Action<string> onError)
        {
            // 创建网络请求（异步加载图片）
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
            {
                request.timeout = 10; // 10秒超时

                // 发送请求并等待响应
                yield return request.SendWebRequest();

                // 检查HTTP错误（如404、500）或网络错误
                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    // A connection or protocol error goes only to onError; onSuccess is not
                    // called.
                    onError?.Invoke($"下载失败: {request.error}");
                    yield break;
                }

                // 解析图片数据为Texture2D
                Texture2D texture = DownloadHandlerTexture.GetContent(request);
                // A null texture is reported as a parse failure.
                if (texture == null)
                {
                    onError?.Invoke("图片解析失败");
                    yield break;
                }

                onSuccess?.Invoke(texture);
            }
        }
        

        /// <summary>
        /// 清除缓存（按需释放内存）
        /// </summary>
        public void ClearCache()
        {
            // 销毁缓存的Texture
            foreach (var tex in _textureCache.Values)
            {
                // Skips textures Unity has already destroyed elsewhere.
                if (tex != null) Destroy(tex);
            }
            _textureCache.Clear();
            _spriteCache.Clear();
        }

        private void OnDestroy()
        {
            // Cached textures are destroyed together with the singleton.
            ClearCache();
        }
    }
}
