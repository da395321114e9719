/*
 * Shows one piece of equipment fetched from the web. ChangeEquipShowcaseData requests its details
 * for the current language, and UpdatePreview rebuilds the thumbnail strip, the main preview image
 * and the name, subtitle and price texts from them. Thumbnails load through WebImageFetcher; the
 * first one's load also fills the main preview, and clicking any thumbnail copies its sprite
 * there. The buy button opens the details' web link, and back or Escape hides the view with
 * slide-and-fade tweens on unscaled time.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using I2.Loc;

namespace Drone
{
    public class EquipDetailView : UIView
    {
        //------------------------------------------------------------------------------

        #region 数据
        public List<Image> previewUiItemList = new List<Image>();

        #endregion
        //---------------------------------------------------------------------------

        #region 组件

        public RectTransform topTrans;
        public RectTransform bottomTrans;
        public CanvasGroup canvasGroup;

        public Image previewImage;
        public Text equipNameTest;
        public Text equipSubtitleTest;
        public Text equipPriceText;


        /// <summary>
        /// Set by the GetDetails callback. OpenURL and UpdatePreview both read it, so both need a
        /// loaded record.
        /// </summary>
        public WebEquipmentDetails webEquipmentDetails;

        public Transform previewUiItemParent;
        /// <summary>
        /// Thumbnail template. It needs a Button on its root and a second child (index 1) carrying
        /// both a WebImageFetcher and an Image.
        /// </summary>
        public Image previewUiItemPrefab;


   

        [Header("Bottom")]
        public Button backBtn;
        public Button buyBtn;
        #endregion

        //------------------------------------------------------------------------------


        //------------------------------------------------------------------------------
        #region 方法
        // 初始化
        public override void Init()
        {
            base.Init();
        }
        protected override void Start()
        {
            // IsShow starts false so the first Show(true) is not swallowed by the same-state
            // guard.
            IsShow = false;

            backBtn.onClick.AddListener(OnBack);
            var languageCodes = LocalizationManager.GetAllLanguages();
            var options = new List<Dropdown.OptionData>();
            foreach (var languageName in languageCodes)
            {
                options.Add(new Dropdown.OptionData(languageName));
            }

            // Buy opens whatever link the currently loaded details carry.
            buyBtn.onClick.AddListener(OpenURL);
        }
        bool CheckAndroidContainPackage(string packageName)
        {
            AndroidJavaClass up    = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");//获取当前activity
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");//获取包管理器
            AndroidJavaObject installedPackages = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);//获取所有安装的App
            int length = installedPackages.Call<int>("size");
            for (var i = 0; i < length; i++)
            {
                string appName = installedPackages.Call<AndroidJavaObject>("get", i).Get<string>("packageName");
                
                if (appName.CompareTo(packageName)==0)
                {
                    return true;
                }
            }
            return false;
        }

        IEnumerator WaitDialogClose()
        {
            yield return new WaitForSeconds(0.1f);
            while (true)
            {


                if (Time.unscaledDeltaTime < 0.05f)
                {
                    if (Screen.orientation == ScreenOrientation.LandscapeLeft)
                    {
                        break;
                    }
                    else
                    {
                        Screen.orientation = ScreenOrientation.LandscapeLeft;
                    }
                    break;
                }
                yield return null; ;
            }
        }

        public void OpenURL()
        {
            Application.OpenURL(webEquipmentDetails.webLink);
        }
        public void OpenAppWithDeepLink(string packageName, string deepLink)
        {
        }
    
        /// <summary>
        /// 打开安卓网页
        /// </summary>
        /// <param name="url"></param>
        public void OpenAndroidURL(string url= "https://www.baidu.com")
        {
            // Builds an Android ACTION_VIEW intent with the parsed URI as its data and starts it
            // from Unity's current activity.
            AndroidJavaClass IntentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", IntentClass.GetStatic<string>("ACTION_VIEW"));
            AndroidJavaObject uri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("parse", url);
            intent.Call<AndroidJavaObject>("setData", uri);
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            up.GetStatic<AndroidJavaObject>("currentActivity").Call("startActivity", intent);
        }
        public void ChangeEquipShowcaseData(WebEquipmentPreviewData showcaseData)
        {


            // The language index is the current language's position in LocalizationManager's list,
            // or -1 if it is absent; it is passed to GetDetails together with the item id.
            var currentLanguageIndex = LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage);
            EquipmentRequest.GetDetails(currentLanguageIndex,showcaseData.id, (data) =>
            {
                // Only data.data is kept, and the preview is rebuilt as soon as it arrives.
                webEquipmentDetails = data.data;
                UpdatePreview();
            });
        }
        public void UpdatePreview()
        {
            
            // Destroy removes the old thumbnails at the end of the frame, while the list is
            // cleared right away so that it tracks only the new items.
            foreach (var item in previewUiItemList)
            {
                Destroy(item.gameObject);
            }
            previewUiItemList.Clear();
            for (var i = 0; i < webEquipmentDetails.images.Count; i++)
            {

                var item = Instantiate(previewUiItemPrefab, previewUiItemParent);
                item.gameObject.SetActive(true);
                // Only the first thumbnail's load updates the main image. The listener is added
                // before LoadImage so that this load's event is heard.
                if(i==0)
                {
                    item.transform.GetChild(1).GetComponent<WebImageFetcher>().loadSpriteEvent.AddListener((v) =>
                    {
                        previewImage.sprite = v;
                    });
                }
                item.transform.GetChild(1).GetComponent<WebImageFetcher>().LoadImage(webEquipmentDetails.images[i]);

                // A click copies whatever sprite the thumbnail's Image holds at click time, so a
                // click before its load finishes shows what the Image holds at that moment.
                item.GetComponent<Button>().onClick.AddListener(() =>
                {
                    previewImage.sprite = item.transform.GetChild(1).GetComponent<Image>().sprite;
                });
                previewUiItemList.Add(item);
            }

            // The texts are set after the loop; the price is shown as the raw string from the
            // details.
            equipNameTest.text = webEquipmentDetails.name;
            equipPriceText.text= webEquipmentDetails.price;
            equipSubtitleTest.text = webEquipmentDetails.subtitle;
       
        }

        /// <summary>
        /// Only hides the view; the loaded details and thumbnails stay for the next show.
        /// </summary>
        private void OnBack()
        {
            Show(false);
        }



        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            if (IsShow == isShow) return;
            IsShow = isShow;

            // On show the top bar moves down and the bottom bar up by 200, and on hide they move
            // back, both from their positions at call time. SetUpdate(true) lets these tweens run
            // while the game is paused.
            var moveDistance = 200;
            var duration = 0.3f;

            var originalTopPos = topTrans.anchoredPosition;
            var originalBottomPos = bottomTrans.anchoredPosition;
            if (isShow)
            {
                topTrans.DOAnchorPosY(originalTopPos.y - moveDistance, duration).SetUpdate(true); 
                bottomTrans.DOAnchorPosY(originalBottomPos.y + moveDistance, duration).SetUpdate(true);
                canvasGroup.DOFade(1, 0.3f).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show();
                });

                
                var currentLanguageIndex = LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage);
            }
            else
            {
                topTrans.DOAnchorPosY(originalTopPos.y + moveDistance, duration).SetUpdate(true);
                bottomTrans.DOAnchorPosY(originalBottomPos.y - moveDistance, duration).SetUpdate(true);
                canvasGroup.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }

        private void FixedUpdate()
        {
            // GetKey stays true on every physics step while Escape is held, so OnBack can run
            // repeatedly; Show's same-state guard turns the extra calls into no-ops.
            if (Input.GetKey(KeyCode.Escape))
            {
                OnBack();
            }
        }
       

        #endregion
        //------------------------------------------------------------------------------
    }
}
