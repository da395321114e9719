/*
 * Fetches a leaderboard for one map and shows it as a scrolling list of rows, and slides and fades
 * the panel in and out. A scene index becomes a map ID, ScoreRequest.GetRanking is called with it,
 * and a successful response goes to UpdateItems. UpdateItems rebuilds every row from scratch,
 * masks long nicknames, picks row backgrounds and highlights the player's own row. _items holds
 * the rows on screen so ClearItems can destroy them before each rebuild. The three show methods
 * share one animation and differ in how the map ID is chosen and whether they fetch when already
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class RankingView : UIView
    {
        public RectTransform menuTrans;
        public CanvasGroup canvasGroup;

        [Header("Dropdowns")]
        public Dropdown sceneDropdown;

        public Transform container;
        public RankingItem itemPrefab;
        
        /// <summary>
        /// Rows built by UpdateItems; ClearItems destroys them and empties this list, so it matches
        /// what sits under container.
        /// </summary>
        private List<RankingItem> _items = new List<RankingItem>(10);

        [Header("Ranking Sprites")]
        public List<Sprite> rankSprites;

        public Color myUserColor = Color.green;

        /// <summary>
        /// 缓存排行榜数据
        /// </summary>
        public List<ScoreData> scoresList = new List<ScoreData>();

        public override void Init()
        {
            base.Init();
            // Starting hidden lets the first Show(true) pass the IsShow guard and run its
            // animation.
            IsShow = false;

            // 监听场景变化
            sceneDropdown.onValueChanged.AddListener(OnSceneChange);
        }
        
        /// <summary>
        /// 根据场景索引获取地图名称
        /// </summary>
        private string GetMapName(int sceneIndex)
        {
            switch (sceneIndex)
            {
                case 0: return "林间赛场";
                case 1: return "林间赛场2";
                case 2: return "城市建筑";
                case 3: return "山间村庄";
                case 4: return "室内穿越";
                case 5: return "火星基地";
                default: return "火星基地";
            }
        }

        /// <summary>
        /// 根据地图名获取地图ID
        /// </summary>
        public void OnSceneChange(int index)
        {
            // The index becomes a name through GetMapName and then an ID through
            // GameManager.GetMapId; indexes 6 and up skip that lookup and use index + 1, so index
            // 7 requests map 8.
            int id = GameManager.GetMapId(GetMapName(index));
            if(index >= 6)
            { 
                id = index+1; 
            }
            // Rows are cleared before the request so the previous map's entries are not shown
            // while waiting; on a failed response the list stays empty.
            ClearItems();
            // 拉取排行榜数据
            ScoreRequest.GetRanking(id, (response) => {
                if (response.IsSuccess)
                {
                    UpdateItems(response.data);
                }
            });
        }
        
        /// <summary>
        /// Unlike OnSceneChange, the index is passed to GetRanking as the map ID with no name
        /// lookup.
        /// </summary>
        public void OnSceneChangeIndex(int index)
        {
            ClearItems();
            // 拉取排行榜数据
            ScoreRequest.GetRanking(index, (response) => {
                if (response.IsSuccess)
                {
                    UpdateItems(response.data);
                }
            });
        }
        
        
        private void UpdateItems(List<ScoreData> scores)
        {
            // Two requests can be in flight after quick dropdown changes; clearing here makes each
            // response replace the rows an earlier one built instead of adding to them.
            ClearItems();
            int count = scores?.Count ?? 0;
            // At least ten rows are built: 4 scores give 10 rows with rows 4 to 9 blank, while 25
            // scores give 25 rows.
            int totalSlots = Mathf.Max(10, count);
            int myRank = -1;
            // Holds the response's list itself, which is null when the response carried none.
            scoresList = scores;

            for (int i = 0; i < totalSlots; i++)
            {
                RankingItem item = UnityEngine.Object.Instantiate(itemPrefab, container);
                item.gameObject.SetActive(true);

                if (i < count)
                {
                    var data = scores[i];
                    item.rankingLabel.text = $"{data.no}";

                    // 脱敏昵称
                    if (data.username.Length >= 9)
                    {
                        // Names of 9 or more characters are masked, and shorter ones are shown
                        // unchanged. With an '@', masking starts 4 characters before it and covers
                        // 4: an '@' at index 8 gives start 4, count 4. If the '@' is at index 0 to
                        // 3, masking starts at 0 and covers everything before it.
                        if (data.username.Contains("@"))
                        {
                            int atIndex = StringUtility.FindFirstCharIndex(data.username, '@');
                            item.usernameLabel.text = 
                                StringUtility.ReplaceFromPosition(data.username, atIndex < 4 ? 0 : atIndex - 4, atIndex < 4 ? atIndex : 4, '*');
                        }
                        else
                        {
                            // Without an '@', four characters from the middle are passed for
                            // masking: a 10-character name gives start 10 / 2 - 1 = 4, covering
                            // indices 4 to 7; a 9-character name gives start 3.
                            item.usernameLabel.text = 
                                StringUtility.ReplaceFromPosition(
                                    data.username, 
                                    data.username.Count() / 2 - 1, 4, '*');
                        }
                    }
                    else
                    {
                        item.usernameLabel.text = data.username;
                    }

                    item.scoreLabel.text = TimeUtil.ConvertTime(data.score);
                    item.regionLabel.text = data.region;

                    // 如果是自己，则高亮
                    if (data.username == Singleton<UserCenter>.Instance.UserInfo.name)
                    {
                        // The match uses the raw username, not the masked text; with several
                        // matches the last one sets myRank.
                        myRank = i;
                        // Sizes grow by 1.4 and are truncated to int: 20 becomes 28, 15 becomes
                        // 21. Each row is a fresh instance, so the scaling happens once per row.
                        item.rankingLabel.fontSize     = (int)(item.rankingLabel.fontSize   * 1.4f);
                        item.scoreLabel.fontSize       = (int)(item.scoreLabel.fontSize     * 1.4f);
                        item.usernameLabel.fontSize    = (int)(item.usernameLabel.fontSize  * 1.4f);
                        item.regionLabel.fontSize      = (int)(item.regionLabel.fontSize    * 1.4f);
                        item.showImage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // 凑数的占位
                    item.rankingLabel.text = "";
                    item.usernameLabel.text = "";
                    item.scoreLabel.text = "";
                    item.regionLabel.text = "";
                }

                // 设置背景
                if (i < 3)
                {
                    // totalSlots is at least 10, so the last slot is index 9 or higher and never
                    // falls into this top-three branch.
                    if (rankSprites != null && rankSprites.Count > 0)
                        item.bgImage.sprite = rankSprites[0];
                }
                else if (i == totalSlots - 1)
                {
                    if (rankSprites != null && rankSprites.Count > 3)
                        item.bgImage.sprite = rankSprites[3];
                }
                else
                {
                    // Middle rows alternate from row 3: rows 3, 5, 7 use sprite 1 and rows 4, 6, 8
                    // use sprite 2.
                    int spriteIndex = (i - 3) % 2 == 0 ? 1 : 2;
                    if (rankSprites != null && rankSprites.Count > spriteIndex)
                        item.bgImage.sprite = rankSprites[spriteIndex];
                }

                _items.Add(item);
            }

            if (myRank != -1)
            {
                // Called after every row exists so the layout includes them all.
                ScrollToItem(myRank);
            }

        }

        // 滚动到指定排名位置
        private void ScrollToItem(int index)
        {
            if (_items.Count == 0 || container == null)
                return;

            // 1. 拿到 container（也就是 Viewport Content）的 RectTransform
            var contentRect = container as RectTransform;
            // Content must be the container and its parent the viewport; otherwise an error is
            // logged and the scroll position is left as it is.
            if (contentRect == null)
            {
                Debug.LogError("container 不是 RectTransform！");
                return;
            }

            // 2. 拿到它的父物体，应该就是 Viewport 了
            var viewportRect = contentRect.parent as RectTransform;
            if (viewportRect == null)
            {
                Debug.LogError("container 的父物体不是 RectTransform，无法作为视口！");
                return;
            }
            
            // 强制立即刷新 UI（避免布局未最终计算导致错位）
            Canvas.ForceUpdateCanvases();
            
            // 3. 拿到行高和行索引
            float viewportHeight = viewportRect.rect.height;
            // Height comes from the prefab, not a placed row, so the math treats every row as that
            // height with no spacing.
            float rowHeight      = itemPrefab.GetComponent<RectTransform>().rect.height;
            float rowIndex       = index + 1;

            // 4. 计算：让第 rowIndex 行居中
            float targetPosY = rowHeight * rowIndex - (viewportHeight / 2f);

            // Example: row height 80, viewport 400, index 4 gives 80 * 5 - 200 = 200. The target
            // is not clamped, so index 0 gives 80 - 200 = -120.
            Debug.LogWarning(targetPosY);

            // 5. 如果差距太小就不动画了
            if (Mathf.Abs(contentRect.anchoredPosition.y - targetPosY) < 0.01f)
                return;

            // 6. 平滑插值滚动到目标
            contentRect
                .DOAnchorPosY(targetPosY, 0.5f)
                .SetUpdate(true);

        }

        private void ClearItems()
        {
            // Destroy takes effect at the end of the frame, so the list is cleared at once to keep
            // later code from reaching the doomed rows.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                Destroy(_items[i].gameObject);
            }
            _items.Clear();
        }

        /// <summary>
        /// 显示排行榜面板
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            // Repeating the current state does nothing, so the 200-unit offset is applied once per
            // change.
            if (IsShow == isShow)
                return;

            IsShow = isShow;
            // The offset is relative to the current position: showing lowers the menu by 200 and
            // hiding raises it by 200. SetUpdate(true) keeps these tweens running while
            // Time.timeScale is 0.
            float moveOffset = 200;
            float duration = 0.3f;
            Vector2 menuPos = menuTrans.anchoredPosition;

            if (isShow)
            {
                // 显示时先加载排行榜
                OnSceneChange(0);
                // 面板向上动画
                menuTrans.DOAnchorPosY(menuPos.y - moveOffset, duration).SetUpdate(true);
                canvasGroup.DOFade(1, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show();
                });
            }
            else
            {
                // 面板向下动画
                menuTrans.DOAnchorPosY(menuPos.y + moveOffset, duration).SetUpdate(true);
                canvasGroup.DOFade(0, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }
 
        /// <summary>
        /// Same as Show except the given index is fetched instead of 0; the fetch runs only on a
        /// hidden-to-shown change.
        /// </summary>
        public void Show(bool isShow = true, int sceneIndex = 0, UnityAction finished = null)
        {
            if (IsShow == isShow)
                return;

            IsShow = isShow;
            float moveOffset = 200;
            float duration = 0.3f;
            Vector2 menuPos = menuTrans.anchoredPosition;

            if (isShow)
            {
                // 显示时先加载排行榜
                OnSceneChange(sceneIndex);
                // 面板向上动画
                menuTrans.DOAnchorPosY(menuPos.y - moveOffset, duration).SetUpdate(true);
                canvasGroup.DOFade(1, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show();
                });
            }
            else
            {
                // 面板向下动画
                menuTrans.DOAnchorPosY(menuPos.y + moveOffset, duration).SetUpdate(true);
                canvasGroup.DOFade(0, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }
        
        /// <summary>
        /// Every show refetches; the panel slides 200 units and fades only when the shown state
        /// changes, as in Show.
        /// </summary>
        public void ShowIndex(bool isShow = true, int sceneIndex = 0, UnityAction finished = null)
        {
            // 显示时先加载排行榜
            if (isShow)
                OnSceneChangeIndex(sceneIndex);
            if (IsShow == isShow)
                return;

            IsShow = isShow;
            float moveOffset = 200;
            float duration = 0.3f;
            Vector2 menuPos = menuTrans.anchoredPosition;

            if (isShow)
            {
                // 面板向上动画
                menuTrans.DOAnchorPosY(menuPos.y - moveOffset, duration).SetUpdate(true);
                canvasGroup.DOFade(1, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show();
                });
            }
            else
            {
                // 面板向下动画
                menuTrans.DOAnchorPosY(menuPos.y + moveOffset, duration).SetUpdate(true);
                canvasGroup.DOFade(0, duration).SetUpdate(true).OnComplete(() =>
                {
                    canvasGroup.Show(false);
                });
            }
        }

    }

}
