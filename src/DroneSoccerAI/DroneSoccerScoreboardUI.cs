/*
 * Shows the blue score, the remaining time and the red score read from a
 * DroneSoccerVersusController, and can also build its own styled layout. Update calls Refresh
 * every frame. Refresh rewrites a Text only when its whole-number value changes, by comparing
 * against cached values that start at int.MinValue. ApplyReadablePresentation puts the root at the
 * top centre and hides any root Image. It then finds or creates named children for the frame,
 * accent bars, dividers and captions, and styles them together with the three value texts. The
 * helpers look up children by name, so running the layout again restyles the existing children
 * instead of adding copies.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DroneSoccerAI
{
    /// <summary>
    /// Lightweight scoreboard canvas showing both team scores and the remaining match time.
    /// </summary>
    public sealed class DroneSoccerScoreboardUI : MonoBehaviour
    {
        public const string DisplayFontAssetPath = "Assets/Drone/Fonts/AlimamaFangYuanTiVF-Thin-2.ttf";

        /// <summary>
        /// The panel alpha is below one, so whatever lies behind the scoreboard shows through the
        /// frame body.
        /// </summary>
        private static readonly Color PanelColor = new Color(0.025f, 0.075f, 0.085f, 0.78f);
        private static readonly Color BorderColor = new Color(0.36f, 0.76f, 0.86f, 0.88f);
        private static readonly Color DividerColor = new Color(0.55f, 0.85f, 0.90f, 0.40f);
        private static readonly Color CaptionColor = new Color(0.72f, 0.88f, 0.91f, 0.82f);
        private static readonly Color BlueColor = new Color(0.24f, 0.72f, 1f, 1f);
        private static readonly Color RedColor = new Color(1f, 0.38f, 0.36f, 1f);
        private static readonly Color TextColor = new Color(0.96f, 0.99f, 1f, 1f);

        [SerializeField] private DroneSoccerVersusController match;
        [SerializeField] private Text blueScoreText;
        [SerializeField] private Text remainingSecondsText;
        [SerializeField] private Text redScoreText;
        [SerializeField] private Font displayFont;

        /// <summary>
        /// No displayed value is ever negative, so this sentinel never matches one, and the first
        /// Refresh writes all three texts.
        /// </summary>
        private int displayedBlueScore = int.MinValue;
        private int displayedSeconds = int.MinValue;
        private int displayedRedScore = int.MinValue;
        public Font DisplayFont => displayFont;

        public void Configure(
            DroneSoccerVersusController versusMatch,
            Text blueScore,
            Text remainingSeconds,
            Text redScore)
        {
            match = versusMatch;
            blueScoreText = blueScore;
            remainingSecondsText = remainingSeconds;
            redScoreText = redScore;
            // Resetting the caches makes the newly supplied texts get written even when the values
            // match what the old texts showed.
            displayedBlueScore = int.MinValue;
            displayedSeconds = int.MinValue;
            displayedRedScore = int.MinValue;
            // Refreshing here shows correct values right away instead of waiting for the next
            // Update.
            Refresh();
        }

        public void SetDisplayFont(Font font)
        {
            displayFont = font;
        }

        private void Update()
        {
            // Polling every frame stays cheap because Refresh only touches a Text when its value
            // changed.
            Refresh();
        }

        public void Refresh()
        {
            // Without a controller the texts keep whatever they last showed.
            if (match == null)
            {
                return;
            }

            // A negative score is shown as zero.
            int blueScore = Mathf.Max(0, match.BlueScore);
            if (blueScoreText != null && displayedBlueScore != blueScore)
            {
                blueScoreText.text = FormatScore(blueScore);
                displayedBlueScore = blueScore;
            }

            // Rounding up keeps the clock at one until the time actually runs out: 0.2 seconds
            // becomes 1 and shows 00:01. A negative time becomes 0.
            int seconds = Mathf.CeilToInt(Mathf.Max(0f, match.RemainingSeconds));
            if (remainingSecondsText != null && displayedSeconds != seconds)
            {
                remainingSecondsText.text = FormatTotalSeconds(seconds);
                displayedSeconds = seconds;
            }

            int redScore = Mathf.Max(0, match.RedScore);
            if (redScoreText != null && displayedRedScore != redScore)
            {
                redScoreText.text = FormatScore(redScore);
                displayedRedScore = redScore;
            }
        }

        /// <summary>
        /// Lays out the scoreboard at the top centre of the screen with a framed panel,
        /// team accents, dividers, captions and outlined value texts.
        /// </summary>
        public void ApplyReadablePresentation()
        {
            RectTransform rectTransform = transform as RectTransform;
            // The root may have no RectTransform, and in that case its placement is left alone.
            if (rectTransform != null)
            {
                rectTransform.anchorMin = new Vector2(0.5f, 1f);
                rectTransform.anchorMax = new Vector2(0.5f, 1f);
                rectTransform.pivot = new Vector2(0.5f, 1f);
                // With a top pivot and a top-centre anchor, this puts the panel's top edge 18
                // units below the top of the parent.
                rectTransform.anchoredPosition = new Vector2(0f, -18f);
                // The later offsets fit this size: accents centred at plus or minus 258 with width
                // 164 reach 340, inside the half width of 380.
                rectTransform.sizeDelta = new Vector2(760f, 112f);
                rectTransform.localScale = Vector3.one;
            }

            Image rootImage = GetComponent<Image>();
            if (rootImage != null)
            {
                rootImage.color = Color.clear;
                rootImage.raycastTarget = false;
                // The frame graphic draws the panel, so the root Image is cleared and switched off
                // to keep it from drawing on top.
                rootImage.enabled = false;
            }

            // The font is resolved once and shared by every caption and value text.
            Font ownedFont = ResolveDisplayFont();
            EnsureFrame();
            EnsureAccent("BlueAccent", new Vector2(-258f, -50f), new Vector2(164f, 3f), BlueColor);
            EnsureAccent("RedAccent", new Vector2(258f, -50f), new Vector2(164f, 3f), RedColor);
            // The dividers at plus or minus 102 separate the score columns at plus or minus 164
            // from the time column at the centre.
            EnsureAccent("LeftDivider", new Vector2(-102f, 0f), new Vector2(2f, 64f), DividerColor);
            EnsureAccent("RightDivider", new Vector2(102f, 0f), new Vector2(2f, 64f), DividerColor);

            // EnsureText resets the caption string on every call, and ConfigureText below applies
            // the styling.
            Text blueTeamText = EnsureText("BlueTeamLabel", "蓝方");
            Text timeText = EnsureText("TimeCaption", "剩余时间");
            Text redTeamText = EnsureText("RedTeamLabel", "红方");

            ConfigureText(blueTeamText, -286f, 0f, 118f, 58f, 24, BlueColor, ownedFont, FontStyle.Bold);
            ConfigureText(timeText, 0f, 27f, 150f, 24f, 16, CaptionColor, ownedFont, FontStyle.Normal);
            ConfigureText(redTeamText, 286f, 0f, 118f, 58f, 24, RedColor, ownedFont, FontStyle.Bold);

            // The value texts may be null, in which case ConfigureText and ConfigureValueText skip
            // them.
            ConfigureValueText(blueScoreText, -164f, -1f, 116f, 88f, 54, BlueColor, ownedFont);
            ConfigureValueText(remainingSecondsText, 0f, -10f, 184f, 54f, 38, TextColor, ownedFont);
            ConfigureValueText(redScoreText, 164f, -1f, 116f, 88f, 54, RedColor, ownedFont);
        }

        public static string FormatScore(int score)
        {
            // Pads to two digits: 7 shows as "07", 123 stays "123", and a negative score shows as
            // "00".
            return Mathf.Max(0, score).ToString("00");
        }

        /// <summary>
        /// Formats the remaining time, rounded up to whole seconds, as mm:ss.
        /// </summary>
        public static string FormatSeconds(float seconds)
        {
            // Uses the same rounding as Refresh, so 61.2 becomes 62 and shows as "01:02".
            return FormatTotalSeconds(Mathf.CeilToInt(Mathf.Max(0f, seconds)));
        }

        private static string FormatTotalSeconds(int totalSeconds)
        {
            // Minutes are not capped: 125 shows as "02:05" and 6000 as "100:00".
            int minutes = totalSeconds / 60;
            int seconds = totalSeconds % 60;
            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }

        /// <summary>
        /// Preference order is the assigned font, then the font of the first value text that has
        /// one, then Unity's built-in legacy runtime font.
        /// </summary>
        private Font ResolveDisplayFont()
        {
            if (displayFont != null)
            {
                return displayFont;
            }
            if (blueScoreText != null && blueScoreText.font != null)
            {
                return blueScoreText.font;
            }
            if (remainingSecondsText != null && remainingSecondsText.font != null)
            {
                return remainingSecondsText.font;
            }
            if (redScoreText != null && redScoreText.font != null)
            {
                return redScoreText.font;
            }
            return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }

        private void EnsureFrame()
        {
            // An existing child called HudFrame is reused, and the frame component is added to it
            // if it is missing.
            Transform existing = transform.Find("HudFrame");
            DroneSoccerHudFrameGraphic frame;
            if (existing == null)
            {
                GameObject childObject = new GameObject(
                    "HudFrame",
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(DroneSoccerHudFrameGraphic));
                childObject.transform.SetParent(transform, false);
                frame = childObject.GetComponent<DroneSoccerHudFrameGraphic>();
            }
            else
            {
                frame = existing.GetComponent<DroneSoccerHudFrameGraphic>();
                if (frame == null)
                {
                    frame = existing.gameObject.AddComponent<DroneSoccerHudFrameGraphic>();
                }
            }

            RectTransform rect = frame.rectTransform;
            // These anchors and zero offsets stretch the frame over the whole root rect.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.localScale = Vector3.one;
            frame.Configure(18f, 2f, PanelColor, BorderColor);
            // UI children draw in hierarchy order, so making the frame the first sibling keeps it
            // behind the accents and texts.
            rect.SetAsFirstSibling();
        }

        private void EnsureAccent(string name, Vector2 position, Vector2 size, Color color)
        {
            Transform existing = transform.Find(name);
            Image image;
            if (existing == null)
            {
                GameObject childObject = new GameObject(
                    name,
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image));
                childObject.transform.SetParent(transform, false);
                image = childObject.GetComponent<Image>();
            }
            else
            {
                image = existing.GetComponent<Image>();
                if (image == null)
                {
                    image = existing.gameObject.AddComponent<Image>();
                }
            }

            RectTransform rect = image.rectTransform;
            // Centre anchors make the position an offset from the middle of the root.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            rect.localScale = Vector3.one;
            image.color = color;
            image.raycastTarget = false;
        }

        private Text EnsureText(string name, string value)
        {
            Transform existing = transform.Find(name);
            Text text;
            if (existing == null)
            {
                GameObject childObject = new GameObject(
                    name,
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Text));
                childObject.transform.SetParent(transform, false);
                text = childObject.GetComponent<Text>();
            }
            else
            {
                text = existing.GetComponent<Text>();
                if (text == null)
                {
                    text = existing.gameObject.AddComponent<Text>();
                }
            }

            // Only the string is set here, so a reused child keeps its other settings until
            // ConfigureText runs.
            text.text = value;
            return text;
        }

        private static void ConfigureValueText(
            Text text,
            float horizontalPosition,
            float verticalPosition,
            float width,
            float height,
            int fontSize,
            Color color,
            Font font)
        {
            ConfigureText(
                text,
                horizontalPosition,
                verticalPosition,
                width,
                height,
                fontSize,
                color,
                font,
                FontStyle.Bold);
            // ConfigureText already skips a null text, but the outline step needs its own check.
            if (text == null)
            {
                return;
            }

            // Reusing an existing Outline keeps repeated layout passes from stacking several
            // outlines on one text.
            Outline lift = text.GetComponent<Outline>();
            if (lift == null)
            {
                lift = text.gameObject.AddComponent<Outline>();
            }

            lift.effectColor = new Color(0f, 0.04f, 0.055f, 0.92f);
            // The offset moves the dark outline right and down by 1.5 units.
            lift.effectDistance = new Vector2(1.5f, -1.5f);
            // The outline's alpha is scaled by the text's own alpha, so fading the text also fades
            // the outline.
            lift.useGraphicAlpha = true;
        }

        private static void ConfigureText(
            Text text,
            float horizontalPosition,
            float verticalPosition,
            float width,
            float height,
            int fontSize,
            Color color,
            Font font,
            FontStyle fontStyle)
        {
            if (text == null)
            {
                return;
            }

            RectTransform rect = text.rectTransform;
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(horizontalPosition, verticalPosition);
            rect.sizeDelta = new Vector2(width, height);
            rect.localScale = Vector3.one;
            // A null font leaves the text's current font in place.
            if (font != null)
            {
                text.font = font;
            }
            text.fontSize = fontSize;
            text.fontStyle = fontStyle;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = color;
            // Overflow in both directions keeps long strings, such as a clock of "100:00", from
            // being wrapped or cut off at the rect edges.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
        }
    }
}
