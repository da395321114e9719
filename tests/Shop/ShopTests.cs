/*
 * These tests drive the shop's showcase and detail panels against a local backend, and they check
 * the image caching behind them. Each test builds its UI, then advances frames with Stubs.Player
 * and polls conditions through RunUntil, which fails the assertion if the time limit runs out
 * first. The first test follows one product from the list to the detail panel and the buy link. It
 * then checks that downloaded images are written to a folder with a JSON index and read back from
 * it once the server is gone. The other two tests cover cache expiry, the size limit, failed
 * loads, and the in-memory texture downloader.
 */
using System;
using System.IO;
using System.Linq;
using Drone;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.Menu;
using static Tests.Shop.Shop;

namespace Tests.Shop
{
    public class ShopTests : GameTest
    {
        /// <summary>
        /// A fetcher counts as loaded only when its Image has a sprite and its loading indicator is
        /// hidden, so a fetcher that still shows its loading indicator does not pass.
        /// </summary>
        private static bool Loaded(WebImageFetcher f) => f.GetComponent<Image>().sprite != null && !f.LoadObject.activeSelf;

        [Fact]
        public void ShowcaseListsTheProductsWithCachedImagesAndTheDetailBuysThroughTheLink()
        {
            // The backend serves products and images under its Url and keeps running until it is
            // disposed, which the test later uses to force disk reads.
            var backend = new Backend(DataDir);
            var url = backend.Server.Url;
            LocalizationManager.CurrentLanguage = "English";
            var root = Ui("Canvas");
            // The root stays inactive while the detail panel is built and handed to the showcase,
            // and is activated only once both exist; one Step then runs their first frame.
            root.SetActive(false);
            var detail = Detail(root.transform);
            var showcase = Showcase(root.transform, detail);
            root.SetActive(true);
            Stubs.Player.Step();

            showcase.Show(true);
            // Show(true) fills the list asynchronously, so the test waits until all three items
            // exist and every icon has finished loading before it reads them.
            Assert.True(Stubs.Player.RunUntil(() => showcase.equipUiItemList.Count == 3 && showcase.equipUiItemList.All(i => Loaded(i.iconImg)), 10));
            Assert.Equal(new[] { "Racing FPV Drone", "Camera Drone", "Radio Controller" }, showcase.equipUiItemList.Select(i => i.nameText.text));
            // The served images differ in width, so a width of 4 identifies which image became
            // this icon.
            Assert.Equal(4, showcase.equipUiItemList[0].iconImg.GetComponent<Image>().sprite.texture.width);
            Assert.Equal(1f, showcase.canvasGroup.alpha, 3);

            Stubs.UI.Click(showcase.equipUiItemList[0].openBtn);
            // Clicking an item's open button fills the detail panel, which loads three preview
            // items plus the large preview image.
            Assert.True(Stubs.Player.RunUntil(() => detail.previewUiItemList.Count == 3 && detail.previewImage.sprite != null, 10));
            Assert.Equal("Racing FPV Drone", detail.equipNameTest.text);
            Assert.Equal("Carbon frame, 5-inch props", detail.equipSubtitleTest.text);
            // The price is displayed with a ¥ prefix and no decimal part.
            Assert.Equal("¥1299", detail.equipPriceText.text);
            Assert.Equal(4, detail.previewImage.sprite.texture.width);
            // The preview's image fetcher is the second child of the preview item; the test waits
            // for it so the click below has a loaded sprite to show.
            var third = detail.previewUiItemList[2].transform.GetChild(1).GetComponent<WebImageFetcher>();
            Assert.True(Stubs.Player.RunUntil(() => Loaded(third), 10));
            Stubs.UI.Click(detail.previewUiItemList[2]);
            // Clicking a preview puts its image, 6 pixels wide, into the large preview.
            Assert.Equal(6, detail.previewImage.sprite.texture.width);
            Stubs.UI.Click(detail.buyBtn);
            // The buy button opens the shop page for the first product's id through
            // Application.OpenURL, recorded by the stub.
            Assert.Equal(url + "shop/1", Application.openedUrls.Last());

            // The index written after the debounce names every image; with the server gone, a load comes from disk.
            var index = Path.Combine(DataDir, "WebImageCache", "WebImageCache.json");
            Assert.True(Stubs.Player.RunUntil(() => File.Exists(index) && File.ReadAllText(index).Contains("1-2.png"), 5));
            // Five distinct images have been downloaded by now, and each is saved as its own png
            // file.
            Assert.Equal(5, Directory.GetFiles(Path.Combine(DataDir, "WebImageCache"), "*.png").Length);
            // After this, no request can reach the server, so the two loads below can only succeed
            // from the disk cache.
            backend.Dispose();
            var again = Fetcher("Again", root.transform);
            var twin = Fetcher("Twin", root.transform);
            again.LoadImage(url + "product/images/1-2.png");
            twin.LoadImage(url + "product/images/1-2.png");
            Assert.True(Stubs.Player.RunUntil(() => Loaded(again) && Loaded(twin), 5));
            Assert.Equal(6, again.GetComponent<Image>().sprite.texture.width);
            // Both loaded it in the same frame, yet each owns its image: destroying one leaves the other's.
            UnityEngine.Object.Destroy(twin.gameObject);
            Stubs.Player.Run(0.1f);
            Assert.True(again.GetComponent<Image>().sprite.texture != null);

            // Chinese asks the zh list; the grid is rebuilt, not stacked.
            var zh = new Backend(DataDir);
            LocalizationManager.CurrentLanguage = "Chinese";
            showcase.Show(false);
            // The half second lets the hide finish before the showcase is shown again and reloads
            // its list in the new language.
            Stubs.Player.Run(0.5f);
            showcase.Show(true);
            Assert.True(Stubs.Player.RunUntil(() => showcase.equipUiItemList.Count == 3 && showcase.equipUiItemList[0].nameText.text == "竞速穿越机", 10));
            Stubs.Player.Step();
            // Three children, not six, shows the old items were removed before the Chinese list
            // was built.
            Assert.Equal(3, showcase.equipUiParent.childCount);
            zh.Dispose();
            NoExceptions();
        }

        [Fact]
        public void TheDiskCacheDropsExpiredEntriesKeepsItsSizeLimitAndFailedLoadsShowTheDefault()
        {
            // The folder is seeded before any fetcher exists, so the cache reads this index when
            // it starts: one entry last used 31 days ago and one last used a day ago.
            using var backend = new Backend(DataDir);
            var url = backend.Server.Url + "product/images/";
            var folder = Path.Combine(DataDir, "WebImageCache");
            Directory.CreateDirectory(folder);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            File.WriteAllBytes(Path.Combine(folder, "old.png"), new byte[] { 0x89, 0x50, 0, 0 });
            File.WriteAllBytes(Path.Combine(folder, "kept.png"), new byte[] { 0x89, 0x50, 0, 0 });
            File.WriteAllText(Path.Combine(folder, "WebImageCache.json"), "{\"entries\":[" +
                "{\"url\":\"" + url + "1-0.png\",\"fileName\":\"old.png\",\"savedTimestamp\":0,\"lastAccessTimestamp\":" + (now - 31 * 86400) + "}," +
                "{\"url\":\"" + url + "2-0.png\",\"fileName\":\"kept.png\",\"savedTimestamp\":0,\"lastAccessTimestamp\":" + (now - 86400) + "}]}");
            // maxEntries is static, so this limit of two applies to the whole cache for the rest
            // of the test.
            WebImageCache.maxEntries = 2;
            var root = Ui("Canvas");
            var one = Fetcher("One", root.transform);
            var two = Fetcher("Two", root.transform);
            var three = Fetcher("Three", root.transform);

            // The expired entry and its file go at start; its image comes again from the server.
            one.LoadImage(url + "1-0.png");
            Assert.True(Stubs.Player.RunUntil(() => Loaded(one), 10));
            Assert.False(File.Exists(Path.Combine(folder, "old.png")));
            // Over the limit of two, the least recently used entry (kept.png, a day old) is dropped.
            two.LoadImage(url + "1-1.png");
            Assert.True(Stubs.Player.RunUntil(() => Loaded(two), 10));
            // Loading 1-1.png brings the cache to three entries: the refreshed 1-0.png, kept.png
            // and 1-1.png. Over the limit of two, kept.png has the oldest access time and is
            // evicted with its file.
            Assert.True(Stubs.Player.RunUntil(() => !File.Exists(Path.Combine(folder, "kept.png")), 5));
            string json = null;
            // The index is rewritten after a delay, so the test polls until the new entry appears
            // and keeps the last text it read for the checks below.
            Assert.True(Stubs.Player.RunUntil(() => (json = File.ReadAllText(Path.Combine(folder, "WebImageCache.json"))).Contains("1-1.png"), 5));
            Assert.Contains("1-0.png", json);
            Assert.DoesNotContain("2-0.png", json);

            // A missing image leaves the default sprite.
            three.defaultSprite = Sprites(1)[0];
            three.LoadImage(url + "9-0.png");
            // The server has no 9-0.png, so the fetcher falls back to its defaultSprite and hides
            // the loading indicator.
            Assert.True(Stubs.Player.RunUntil(() => three.GetComponent<Image>().sprite == three.defaultSprite, 10));
            Assert.False(three.LoadObject.activeSelf);
            Assert.Contains(Stubs.Log.Of(LogType.Warning), e => e.message.StartsWith("下载失败"));
            NoExceptions();
        }

        [Fact]
        public void TheTextureDownloaderKeepsImagesInMemory()
        {
            var backend = new Backend(DataDir);
            var url = backend.Server.Url + "product/images/2-1.png";
            // WebTextureDownloader is used through its shared Instance, so its memory cache
            // persists across calls within the test.
            var downloader = WebTextureDownloader.Instance;
            Sprite first = null, second = null;
            Texture2D texture = null;
            string error = null;
            downloader.LoadSprite(url, s => first = s);
            Assert.True(Stubs.Player.RunUntil(() => first != null, 10));
            Assert.Equal(5, first.texture.width);
            // With the server disposed, the next request for the same url can only be answered
            // from memory.
            backend.Dispose();
            downloader.LoadSprite(url, s => second = s);
            // Assert.Same runs immediately after the call with no frame advanced, so a cached
            // sprite is delivered synchronously and as the same object.
            Assert.Same(first, second);
            downloader.LoadTexture(url, t => texture = t);
            // LoadTexture for a cached url hands back the texture of the cached sprite itself.
            Assert.Same(first.texture, texture);

            // 2-0.png was never loaded, so the request goes to the dead server and ends in the
            // error callback.
            downloader.LoadSprite(url.Replace("2-1", "2-0"), s => Assert.Fail("the server is gone"), e => error = e);
            Assert.True(Stubs.Player.RunUntil(() => error != null, 15));
            Assert.StartsWith("下载失败", error);
            downloader.LoadTexture("", null, e => error = e);
            // An empty url is rejected at once through the error callback, with no frame needed.
            Assert.Equal("URL不能为空！", error);

            // Once cleared, the image must come from the server again.
            downloader.ClearCache();
            error = null;
            downloader.LoadSprite(url, s => Assert.Fail("the server is gone"), e => error = e);
            Assert.True(Stubs.Player.RunUntil(() => error != null, 15));
        }
    }
}
