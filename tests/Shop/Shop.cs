/*
 * Static builders create the shop's detail view, showcase grid and image fetchers under a given
 * parent. A module initializer adds a hook to the engine reset that puts WebImageCache's private
 * statics back to their starting values by reflection. Showcase takes the detail view it opens,
 * and Detail and Showcase both build their prefab items with Fetcher.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Drone;
using UnityEngine;
using UnityEngine.UI;
using static Tests.Menu.Menu;

namespace Tests.Shop
{
    /// <summary>Builds the shop's pieces as the Main scene holds them, and resets the image cache's statics.</summary>
    public static class Shop
    {
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.NonPublic;

        /// <summary>WebImageCache keeps its folder, index, pending work and read gate in statics, as one process has them;
        /// every engine reset (each test has its own persistent-data folder) puts them back as at the start.</summary>
        [ModuleInitializer]
        internal static void ResetImageCacheWithTheEngine() => Stubs.Engine.ResetHooks += () =>
        {
            // The fields are looked up by name, so a renamed field makes GetField return null and
            // the reset throw.
            var t = typeof(WebImageCache);
            foreach (var name in new[] { "_cacheDirectory", "_data", "_initSharedTask" }) t.GetField(name, Statics).SetValue(null, null);
            t.GetField("_initialized", Statics).SetValue(null, false);
            t.GetField("_jsonSaveScheduled", Statics).SetValue(null, false);
            ((IDictionary)t.GetField("_inFlightReads", Statics).GetValue(null)).Clear();
            // If a test left the read gate taken, releasing it until its count is at least 1
            // reopens it; a count of 0 takes one Release.
            var gate = (SemaphoreSlim)t.GetField("_loadGate", Statics).GetValue(null);
            while (gate.CurrentCount < 1) gate.Release();
            WebImageCache.expireDays = 30;
            WebImageCache.maxEntries = 500;
        };

        /// <summary>An Image with its WebImageFetcher and loading spinner.</summary>
        public static WebImageFetcher Fetcher(string name, Transform parent)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            var f = go.AddComponent<WebImageFetcher>();
            // LoadObject is the spinner child on the fetcher's image.
            f.LoadObject = Ui("Loading", go.transform);
            return f;
        }

        public static EquipDetailView Detail(Transform parent)
        {
            var go = Ui("EquipDetailView", parent);
            var v = go.AddComponent<EquipDetailView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.topTrans = (RectTransform)Ui("Top", go.transform).transform;
            v.bottomTrans = (RectTransform)Ui("Bottom", go.transform).transform;
            v.previewImage = Ui("Preview", go.transform).AddComponent<Image>();
            v.equipNameTest = Label("Name", go.transform);
            v.equipSubtitleTest = Label("Subtitle", go.transform);
            v.equipPriceText = Label("Price", go.transform);
            v.previewUiItemParent = Ui("Gallery", go.transform).transform;
            // The preview item prefab holds an Image, a Button, a Frame child and an Icon fetcher;
            // only the Image is stored on the view.
            var item = Stubs.Assets.Prefab(Ui("PreviewItem"));
            v.previewUiItemPrefab = item.AddComponent<Image>();
            item.AddComponent<Button>();
            Ui("Frame", item.transform);
            Fetcher("Icon", item.transform);
            v.backBtn = Btn("Back", v.bottomTrans);
            v.buyBtn = Btn("Buy", v.bottomTrans);
            return v;
        }

        public static EquipShowcaseView Showcase(Transform parent, EquipDetailView detail)
        {
            var go = Ui("EquipShowcaseView", parent);
            var v = go.AddComponent<EquipShowcaseView>();
            v.canvasGroup = go.AddComponent<CanvasGroup>();
            v.bgImage = go.AddComponent<Image>();
            v.bgSprite = Sprites(1)[0];
            v.contentTrans = (RectTransform)Ui("Content", go.transform).transform;
            v.equipUiParent = Ui("Grid", v.contentTrans).transform;
            // Each grid cell prefab carries an EquipGridItemUI with its icon fetcher, name label
            // and open button.
            var cell = Stubs.Assets.Prefab(Ui("EquipGridItem"));
            v.equipUiPrefab = cell.AddComponent<EquipGridItemUI>();
            v.equipUiPrefab.iconImg = Fetcher("Icon", cell.transform);
            v.equipUiPrefab.nameText = Label("Name", cell.transform);
            v.equipUiPrefab.openBtn = Btn("Open", cell.transform);
            v.equipDetailView = detail;
            return v;
        }
    }
}
