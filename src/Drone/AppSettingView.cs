/*
 * Settings panel that, on Init, fills and wires the language, hLine, volume and graphics-preset
 * controls from their current stored values, then sends each control change straight to its store:
 * the localization config, the cache, the audio manager, or PlayerPrefs plus the quality level and
 * URP render scale. Initial values are set without notify, so filling the controls writes nothing
 * back. Show slides the top and bottom bars 200 units apart or together and fades the canvas
 * group, re-syncing the language and preset dropdowns on each opening. The back button and Escape
 * both hide it.
 */
using DG.Tweening;
using I2.Loc;
using InControl;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class AppSettingView : UIView
    {
        public RectTransform topTrans;
        public RectTransform bottomTrans;
        public CanvasGroup canvasGroup;
        public Slider backgroundMusicSlider;

        public Text backgroundMusicText;
        public Slider flyMusicSlider;
        public Text flyMusicText;


        [Header("Dropdowns")]
        public Dropdown languageDropdown;
        public Dropdown hLineDropdown;
        public Dropdown pcSettingsDropdown;   // 新增：质量+缩放下拉
        [Header("Bottom")]
        public Button backBtn;

        // PlayerPrefs 存储键名（可自定义）
        private const string SETTING_CODE = "PCSettingsIndex3";
        // URP 资源引用（用于设置 renderScale）
        private UniversalRenderPipelineAsset urpAsset;
        public override void Init()
        {
            base.Init();
            IsShow = false;

            // The cast yields null when the active pipeline is not URP; ApplyPreset then changes
            // only the quality level.
            urpAsset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            if (urpAsset == null)
                Debug.LogWarning("当前未使用URP管线，分辨率缩放功能将不可用");

            backBtn.onClick.AddListener(OnBack);
            // The option list keeps the order of GetAllLanguages, so OnLanguageChanged can map a
            // dropdown index back to a language by querying the same list again.
            var languages = LocalizationManager.GetAllLanguages();
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            foreach (var language in languages)
            {
                options.Add(new Dropdown.OptionData(language));
            }
            languageDropdown.options = options;
            languageDropdown.onValueChanged.AddListener(OnLanguageChanged);

            hLineDropdown.onValueChanged.AddListener(OnHLineChanged);
            // Index 0 means the hLine display is on and 1 means it is off, matching
            // OnHLineChanged; setting without notify avoids writing the cached value straight
            // back.
            hLineDropdown.SetValueWithoutNotify(CacheManager.GetHLineDisplay() ? 0 : 1);

            backgroundMusicSlider.onValueChanged.AddListener(OnBackgroundMusicChanged);
            backgroundMusicSlider.SetValueWithoutNotify(AudioManager.Instance.BackgroundVolume);
            // The label shows the ceiling of the volume plus 80: a value of -20.4 gives -20 and
            // displays 60. The same formula is used in the slider handlers.
            backgroundMusicText.text = $"{Mathf.CeilToInt(AudioManager.Instance.BackgroundVolume) + 80}";

            flyMusicSlider.onValueChanged.AddListener(OnFlyMusicChanged);
            flyMusicSlider.SetValueWithoutNotify(AudioManager.Instance.FlyVolume);
            flyMusicText.text = $"{Mathf.CeilToInt(AudioManager.Instance.FlyVolume) + 80}";
            
            bool showPCSettings = true;
            if (pcSettingsDropdown != null)
                pcSettingsDropdown.gameObject.SetActive(showPCSettings);
            if (showPCSettings)
                InitPCSettingsDropdown();
        }
        // 判断当前是否为 PC 平台（非移动端）
        private bool IsPCPlatform()
        {
            return true;
        }
        private void InitPCSettingsDropdown()
        {
            // 从 PlayerPrefs 读取保存的索引，默认 3（高）
            int savedIndex = PlayerPrefs.GetInt(SETTING_CODE, 3);
            // Clamping guards against a stored index outside the five presets: 7 becomes 4 and -1
            // becomes 0.
            savedIndex = Mathf.Clamp(savedIndex, 0, presets.Length - 1);
            // Applying here makes the saved preset take effect at startup, before the panel is
            // opened; the listener is added only after the value is set, so this pass does not
            // save again.
            ApplyPreset(savedIndex);
            // 设置下拉框，不触发事件
            pcSettingsDropdown.SetValueWithoutNotify(savedIndex);
            // 添加监听
            pcSettingsDropdown.onValueChanged.AddListener(OnPCSettingsChanged);
        }
        /// <summary>
        /// The index comes from the clamped saved value or from the dropdown selection and is not
        /// range-checked here.
        /// </summary>
        private void ApplyPreset(int index)
        {
            var preset = presets[index];
            // 设置画质
            QualitySettings.SetQualityLevel(preset.qualityLevel);
            // 设置 URP 分辨率缩放
            if (urpAsset != null)
                urpAsset.renderScale = preset.renderScale;
        }
        // 画质预设数据结构
        private readonly PCSettingsPreset[] presets = new PCSettingsPreset[]
        {
            new PCSettingsPreset(0, 0.25f),  // 极低
            new PCSettingsPreset(0, 0.35f),  // 低
            new PCSettingsPreset(0, 0.5f),   // 中
            new PCSettingsPreset(1, 0.75f),   // 高
            new PCSettingsPreset(2, 1.0f)    // 自定义
        };

        /// <summary>
        /// qualityLevel is an index into the project's quality levels and renderScale is the URP
        /// render scale, so 0.5 renders at half the screen width and height.
        /// </summary>
        private struct PCSettingsPreset
        {
            public int qualityLevel;
            public float renderScale;
            public PCSettingsPreset(int quality, float scale)
            {
                qualityLevel = quality;
                renderScale = scale;
            }
        }
        private void OnPCSettingsChanged(int index)
        {
            // The preset is applied at once and its index is stored under the same key that Init
            // and Show read; PlayerPrefs.Save flushes it to storage immediately.
            ApplyPreset(index);
            // 保存偏好
            PlayerPrefs.SetInt(SETTING_CODE, index);
            PlayerPrefs.Save();
        }
        private void OnFlyMusicChanged(float value)
        {
            AudioManager.Instance.FlyVolume = value;
            flyMusicText.text = $"{Mathf.CeilToInt(value) + 80}";
        }

        private void OnBackgroundMusicChanged(float value)
        {
            AudioManager.Instance.BackgroundVolume = value;
            backgroundMusicText.text = $"{Mathf.CeilToInt(value) + 80}";
        }

        private void OnHLineChanged(int value)
        {
            CacheManager.SetHLineDisplay(value == 0);
        }

        void OnLanguageChanged(int index)
        {
            // Re-queries the language list, relying on it having the same order the options were
            // built from in Init.
            ConfigsManager.SetCurrentLanguage(LocalizationManager.GetAllLanguages()[index]);
        }
        private void OnBack()
        {
            Show(false);
        }

        public override void Show(bool isShow = true, UnityEngine.Events.UnityAction finished = null)
        {
            // Calls that ask for the current state return here, so the bars move by one 200-unit
            // step per change of state and never drift further.
            if (IsShow == isShow) return;
            IsShow = isShow;

            int dis = 200;
            float rate = 0.3f;

            Vector2 topPos = topTrans.anchoredPosition;
            Vector2 bottomPos = bottomTrans.anchoredPosition;
            if (isShow)
            {
                // Offsets are taken from the current positions: showing moves the top bar down and
                // the bottom bar up by 200, and hiding reverses this. SetUpdate(true) runs the
                // tweens on unscaled time, so they still play while Time.timeScale is 0.
                topTrans.DOAnchorPosY(topPos.y - dis, rate).SetUpdate(true);
                bottomTrans.DOAnchorPosY(bottomPos.y + dis, rate).SetUpdate(true);
                // The canvas group's Show is called only after the 0.3 second fade ends.
                canvasGroup.DOFade(1, 0.3f).SetUpdate(true).OnComplete(() => { canvasGroup.Show(); });

                // IndexOf returns -1 if the current language is not in the list.
                int languageIndex = LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage);
                languageDropdown.SetValueWithoutNotify(languageIndex);
                if (IsPCPlatform() && pcSettingsDropdown != null && pcSettingsDropdown.gameObject.activeSelf)
                {
                    // 恢复上次保存的索引（如果 PlayerPrefs 没有，默认3）
                    int savedIndex = PlayerPrefs.GetInt(SETTING_CODE, 3);
                    // Re-reading the saved index on each opening keeps the dropdown in line with
                    // the value in PlayerPrefs, clamped the same way as in InitPCSettingsDropdown.
                    savedIndex = Mathf.Clamp(savedIndex, 0, presets.Length - 1);
                    pcSettingsDropdown.SetValueWithoutNotify(savedIndex);
                }
            }
            else
            {
                topTrans.DOAnchorPosY(topPos.y + dis, rate).SetUpdate(true);
                bottomTrans.DOAnchorPosY(bottomPos.y - dis, rate).SetUpdate(true); ;
                canvasGroup.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() => { canvasGroup.Show(false); });
            }
        }
        private void Update()
        {
            // GetKey is true on every frame while Escape is held. The repeated OnBack calls do
            // nothing because of the IsShow guard.
            if (Input.GetKey(KeyCode.Escape))
            {
                OnBack();
            }
        }


    }

}
