/*
 * Builds a runtime UI Toolkit start page from a Resources layout where the player picks
 * difficulty, lineup, team, player slot and match length, and hands that choice to the versus
 * controller to start a match. Initialize builds the document, binds named elements, then loads
 * defaults. Every selection callback updates an index field, redraws through RefreshView and saves
 * the settings at once. Update polls for a finished match and swaps the scoreboard for a result
 * panel, whose back button returns to setup. A static restart delegate found by reflection is also
 * hooked to restart the current configuration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace DroneSoccerAI
{
    /// <summary>UIElements start page that configures the existing versus controller.</summary>
    public sealed class DroneSoccerMatchSetupUI : MonoBehaviour
    {
        /// <summary>
        /// Controller that receives the applied settings. When null, starting a match only shows an
        /// error, and result polling and restart do nothing. Configure can replace it at runtime.
        /// </summary>
        [SerializeField] private DroneSoccerVersusController match;
        /// <summary>
        /// Root of the scoreboard canvas, shown during a match and hidden on setup and result
        /// screens. A null root is ignored by SetScoreboardVisible.
        /// </summary>
        [SerializeField] private GameObject scoreboardRoot;
        /// <summary>
        /// When false, nothing is built until Initialize is called, for example after Configure has
        /// set the controller and key.
        /// </summary>
        [SerializeField] private bool buildOnAwake = true;
        /// <summary>
        /// Storage key passed to every load and save, so separate setup pages can keep separate
        /// saved selections. Configure may replace it.
        /// </summary>
        private string settingsKey = "DroneSoccerAI.MatchSetup.v1";

        private const string LayoutResourceName = "DroneSoccerMatchSetup";
        private const string ThemeResourceName = "UnityDefaultRuntimeTheme";
        private const string SelectedClass = "is-selected";
        private const string CompactClass = "is-compact";

        /// <summary>
        /// Indexed by difficultyIndex. Positions 0 to 2 must follow the DroneSoccerDifficulty
        /// values, because the index is cast straight to that enum, and the order of the three
        /// difficulty buttons.
        /// </summary>
        private static readonly string[] DifficultyLabels = { "简单", "普通", "困难" };
        private static readonly string[] TeamLabels = { "蓝方", "红方" };
        /// <summary>
        /// LineupModes and LineupLabels are parallel arrays indexed by lineupIndex, in the same
        /// order as the three lineup buttons bound in Bind.
        /// </summary>
        private static readonly DroneSoccerLineupMode[] LineupModes =
        {
            DroneSoccerLineupMode.OneVsOne, DroneSoccerLineupMode.ThreeVsThree,
            DroneSoccerLineupMode.FiveVsFive,
        };
        private static readonly string[] LineupLabels = { "1 对 1", "3 对 3", "5 对 5" };
        /// <summary>
        /// Presets for durationIndex 0 to 2. A durationIndex equal to the array length (3) means
        /// custom entry and matches the fourth, custom button.
        /// </summary>
        private static readonly int[] DurationPresetSeconds = { 60, 180, 300 };

        /// <summary>
        /// Raised after a successful start or restart, once the setup is hidden and the scoreboard
        /// is shown.
        /// </summary>
        public UnityEvent StartMatchEvent;

        public GameObject SetupRoot { get { return setupRoot; } }
        public UIDocument Document { get { return document; } }
        public bool IsSetupVisible { get { return isSetupVisible; } }
        public bool IsResultVisible { get { return isResultVisible; } }
        public TextField DurationInput { get { return durationInput; } }
        public string ErrorMessage { get { return errorText == null ? string.Empty : errorText.text; } }
        public int PlayerPositionCount { get { return availableSlots.Count; } }
        /// <summary>
        /// Clamps slotIndex so a stale index cannot throw. For example, slotIndex 4 with three
        /// slots returns slots[2]. With no slots it returns a default slot.
        /// </summary>
        public DroneSoccerPlayerSlot SelectedPlayerSlot
        {
            get
            {
                if (availableSlots.Count == 0) return new DroneSoccerPlayerSlot();
                return availableSlots[Mathf.Clamp(slotIndex, 0, availableSlots.Count - 1)];
            }
        }

        private GameObject setupRoot;
        private UIDocument document;
        /// <summary>
        /// Created in BuildInterface and owned by this component, so OnDestroy destroys it.
        /// </summary>
        private PanelSettings runtimePanelSettings;
        private VisualElement screen;
        private VisualElement shell;
        private VisualElement resultPanel;
        private VisualElement resultBlueRows;
        private VisualElement resultRedRows;
        private VisualElement slotOptions;
        private Label roleDescription;
        private Label selectionSummary;
        private Label errorText;
        private Label resultOutcome;
        private Label resultFinalScore;
        private Label resultBlueScore;
        private Label resultRedScore;
        private Label resultBlueGoals;
        private Label resultRedGoals;
        private Label resultTotalGoals;
        private Label resultDefenseStops;
        private TextField durationInput;
        private VisualElement durationControl;
        private readonly List<DroneSoccerPlayerSlot> availableSlots =
            new List<DroneSoccerPlayerSlot>();
        private readonly List<Button> slotButtons = new List<Button>();
        private Button[] durationButtons;
        private int durationIndex;
        /// <summary>
        /// Keeps the text typed in custom mode, so picking a preset and then custom again restores
        /// it.
        /// </summary>
        private string customDurationValue;
        private Button[] difficultyButtons;
        private Button[] teamButtons;
        private Button[] lineupButtons;
        private int difficultyIndex;
        private int teamIndex;
        private int lineupIndex;
        private int slotIndex;
        private bool isSetupVisible;
        private bool isResultVisible;
        /// <summary>
        /// Both restart fields are non-null only while subscribed. The same handler instance is
        /// kept so it can later be removed from the delegate.
        /// </summary>
        private System.Reflection.FieldInfo restartEventField;
        private UnityAction restartHandler;

        /// <summary>
        /// Awake runs before OnEnable, so with buildOnAwake the interface exists before the restart
        /// listener is hooked.
        /// </summary>
        private void Awake()
        {
            if (buildOnAwake) Initialize();
        }

        private void OnEnable() { RegisterRestartListener(); }

        private void OnDisable() { UnregisterRestartListener(); }

        /// <summary>
        /// Polled every frame. The guards in ReturnToSetupIfMatchFinished make it return at once
        /// unless a finished match has not been shown yet.
        /// </summary>
        private void Update() { ReturnToSetupIfMatchFinished(); }

        /// <summary>
        /// Deferred Destroy is only allowed in play mode, so edit-mode teardown uses
        /// DestroyImmediate for the runtime panel settings.
        /// </summary>
        private void OnDestroy()
        {
            UnregisterRestartListener();
            if (runtimePanelSettings == null) return;
            if (Application.isPlaying) Destroy(runtimePanelSettings);
            else DestroyImmediate(runtimePanelSettings);
        }

        public bool HasVisualElement(string elementName)
        {
            return document != null && document.rootVisualElement.Q(elementName) != null;
        }

        /// <summary>
        /// If the interface already exists, defaults are reloaded at once so the new controller's
        /// config and key take effect. Otherwise Initialize loads them later.
        /// </summary>
        public void Configure(DroneSoccerVersusController versusMatch, GameObject scoreboard,
            string savedSettingsKey = "DroneSoccerAI.MatchSetup.v1")
        {
            match = versusMatch;
            scoreboardRoot = scoreboard;
            settingsKey = savedSettingsKey;
            if (setupRoot != null) LoadDefaults();
        }

        /// <summary>
        /// Returns early when already built, so repeated calls do nothing. If the layout resource
        /// is missing, setupRoot stays null and a later call can try again.
        /// </summary>
        public void Initialize()
        {
            if (setupRoot != null) return;
            BuildInterface();
            if (setupRoot == null) return;
            LoadDefaults();
            // Keep the scoreboard hidden until the player leaves setup.
            SetScoreboardVisible(scoreboardRoot, false);
            SetResultVisible(false);
            SetSetupVisible(true);
        }

        /// <summary>
        /// Order is validate, apply, then start. Any failure shows a message and leaves the setup
        /// visible. Only full success hides setup and result, shows the scoreboard and raises
        /// StartMatchEvent. Saving is not done here, because each selection change already saves.
        /// </summary>
        public bool TryStartSelectedMatch()
        {
            if (match == null) { ShowError("比赛控制器未配置"); return false; }

            DroneSoccerMatchSettings settings;
            if (!TryReadSelectedSettings(out settings)) return false;

            if (!match.ApplyMatchSettings(settings.difficulty, settings.lineup,
                settings.durationSeconds, SelectedPlayerSlot))
            { ShowError("比赛设置无效，请重新选择"); return false; }

            if (!match.TryStartMatch()) { ShowError("比赛未能启动，请检查场景配置"); return false; }

            ShowError(string.Empty);
            SetResultVisible(false);
            SetSetupVisible(false);
            SetScoreboardVisible(scoreboardRoot, true);
            StartMatchEvent?.Invoke();
            return true;
        }

        /// <summary>
        /// Persists the current valid setup selections without changing match state.
        /// This allows the next Play session to restore the same configuration.
        /// </summary>
        public bool TrySaveSelectedConfiguration()
        {
            DroneSoccerMatchSettings settings;
            if (!TryReadSelectedSettings(out settings)) return false;
            string error;
            // Storage reports its failure text through the out parameter, which is shown to the
            // player. A successful save clears any earlier message.
            if (!DroneSoccerMatchSettingsStorage.TrySave(settings, out error, settingsKey))
            { ShowError(error); return false; }
            ShowError(string.Empty);
            return true;
        }

        /// <summary>
        /// Reads only the current index fields and input text. Duration is checked first: "0", an
        /// empty field or a value past int range fail, and "180" passes. A lineup with no slots
        /// fails next.
        /// </summary>
        private bool TryReadSelectedSettings(out DroneSoccerMatchSettings settings)
        {
            settings = null;

            int duration;
            if (durationInput == null || !int.TryParse(durationInput.value, out duration)
                || duration < 1
                || duration > 9999)
            {
                ShowError("比赛时长必须是 1～9999 的整数秒");
                return false;
            }
            if (availableSlots.Count == 0)
            { ShowError("当前阵容没有可用的玩家位置"); return false; }

            // Difficulty is cast from a clamped index. Role and RoleIndex come from
            // SelectedPlayerSlot, so they are also clamped.
            settings = new DroneSoccerMatchSettings
            {
                difficulty = (DroneSoccerDifficulty)Mathf.Clamp(
                    difficultyIndex, 0, DifficultyLabels.Length - 1),
                lineup = GetSelectedLineup(), durationSeconds = duration,
                team = GetSelectedTeam(), role = SelectedPlayerSlot.Role,
                roleIndex = SelectedPlayerSlot.RoleIndex,
            };
            return true;
        }

        /// <summary>
        /// Shows the result panel rather than the setup, which only returns through
        /// ReturnFromResult. The visibility flags stop this from running again each frame. Scores
        /// and lineup are read into the result view before the finished lineup is released.
        /// </summary>
        public bool ReturnToSetupIfMatchFinished()
        {
            if (match == null || setupRoot == null || isSetupVisible || isResultVisible
                || !match.IsMatchFinished) return false;
            ShowError(string.Empty);
            SetScoreboardVisible(scoreboardRoot, false);
            UpdateMatchResult();
            match.ReleaseFinishedGeneratedLineup();
            SetResultVisible(true);
            return true;
        }

        /// <summary>
        /// Bound to the result back button. Clicks are ignored unless the result is showing. The
        /// controller is asked again to release the finished lineup before setup reappears.
        /// </summary>
        private void ReturnFromResult()
        {
            if (!isResultVisible) return;
            SetResultVisible(false);
            if (match != null) match.ReleaseFinishedGeneratedLineup();
            SetSetupVisible(true);
        }

        /// <summary>
        /// Only the setup shell is hidden, not the whole document, so the result panel can stay
        /// visible. The flag is set even when the shell is missing, so polling still follows the
        /// state.
        /// </summary>
        private void SetSetupVisible(bool visible)
        {
            if (shell != null)
                shell.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            isSetupVisible = visible;
        }

        /// <summary>
        /// Looks up a public static field named onRestart on the type Drone.GameManager and
        /// subscribes only if the field is exactly a UnityAction. The early return stops a second
        /// subscription when OnEnable runs again. The handler is combined with the current delegate
        /// value, so other listeners stay.
        /// </summary>
        private void RegisterRestartListener()
        {
            if (restartEventField != null) return;
            System.Type gameManager = FindType("Drone.GameManager");
            System.Reflection.FieldInfo field = gameManager == null ? null
                : gameManager.GetField("onRestart",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (field == null || field.FieldType != typeof(UnityAction))
                return;
            restartEventField = field;
            restartHandler = RestartCurrentMatch;
            UnityAction current = restartEventField.GetValue(null) as UnityAction;
            restartEventField.SetValue(null, current + restartHandler);
        }

        /// <summary>
        /// Removes the same handler instance that was added, then clears both fields so a later
        /// OnEnable can subscribe again.
        /// </summary>
        private void UnregisterRestartListener()
        {
            if (restartEventField == null || restartHandler == null) return;
            UnityAction current = restartEventField.GetValue(null) as UnityAction;
            restartEventField.SetValue(null, current - restartHandler);
            restartEventField = null; restartHandler = null;
        }

        /// <summary>
        /// Ignored before the UI exists or when no match is running or finished. If the restart
        /// fails, the page falls back to setup with an error. On success it follows the same steps
        /// as a successful TryStartSelectedMatch.
        /// </summary>
        private void RestartCurrentMatch()
        {
            if (match == null || document == null || (!match.IsMatchRunning && !match.IsMatchFinished))
                return;
            if (!match.RestartCurrentConfiguration())
            {
                ShowError("比赛未能重新开始，请检查场景配置");
                SetScoreboardVisible(scoreboardRoot, false);
                SetResultVisible(false);
                SetSetupVisible(true);
                return;
            }
            ShowError(string.Empty);
            SetResultVisible(false);
            SetSetupVisible(false);
            SetScoreboardVisible(scoreboardRoot, true);
            StartMatchEvent?.Invoke();
        }

        /// <summary>
        /// Tries the Assembly-CSharp qualified name first, then scans every loaded assembly and
        /// stops at the first match. Returns null when the type is found nowhere.
        /// </summary>
        private static Type FindType(string typeName)
        {
            Type result = Type.GetType(typeName + ", Assembly-CSharp");
            if (result != null) return result;
            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length && result == null; ++i)
                result = assemblies[i].GetType(typeName);
            return result;
        }

        /// <summary>
        /// When showing, this resets scale to one and moves the root last among its siblings. It
        /// forces an overlay canvas with a sorting order of at least 32000 (10 becomes 32000, 40000
        /// stays), sets full alpha and asks the child scoreboard for its readable presentation.
        /// Hiding only deactivates the root. Canvases are updated at once after activation.
        /// </summary>
        public static void SetScoreboardVisible(GameObject root, bool visible)
        {
            if (root == null) return;
            if (visible)
            {
                root.transform.localScale = Vector3.one;
                root.transform.SetAsLastSibling();
                var canvas = root.GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    canvas.enabled = true;
                    canvas.sortingOrder = Mathf.Max(canvas.sortingOrder, 32000);
                }
                var group = root.GetComponent<CanvasGroup>();
                if (group != null) group.alpha = 1f;
                var scoreboard = root.GetComponentInChildren<DroneSoccerScoreboardUI>(true);
                if (scoreboard != null) scoreboard.ApplyReadablePresentation();
            }
            root.SetActive(visible);
            if (visible) Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Slots are rebuilt before the view refresh because the lineup decides which positions
        /// exist. A lineup missing from LineupModes falls back to index 1.
        /// </summary>
        public void SelectLineup(DroneSoccerLineupMode lineup)
        {
            lineupIndex = GetLineupIndex(lineup);
            RebuildPlayerSlots();
            RefreshView();
            TrySaveSelectedConfiguration();
        }

        /// <summary>
        /// Any team other than Red maps to index 0 (Blue). The slots are rebuilt because each team
        /// has its own positions.
        /// </summary>
        public void SelectTeam(DroneSoccerTeam team)
        {
            teamIndex = team == DroneSoccerTeam.Red ? 1 : 0;
            RebuildPlayerSlots();
            RefreshView();
            TrySaveSelectedConfiguration();
        }

        /// <summary>
        /// A missing layout aborts before anything is created. A missing theme only logs a warning.
        /// Scaling uses a 1920x1080 reference with match 0.5 between width and height, so at
        /// 3840x2160 the panel scales by 2.
        /// </summary>
        private void BuildInterface()
        {
            VisualTreeAsset layout = Resources.Load<VisualTreeAsset>(LayoutResourceName);
            if (layout == null)
            {
                Debug.LogError(
                    "Missing UI Toolkit layout resource: " + LayoutResourceName, this);
                return;
            }

            runtimePanelSettings = ScriptableObject.CreateInstance<PanelSettings>();
            runtimePanelSettings.name = "Drone Soccer Match Setup Panel Settings";
            runtimePanelSettings.themeStyleSheet =
                Resources.Load<ThemeStyleSheet>(ThemeResourceName);
            if (runtimePanelSettings.themeStyleSheet == null)
            {
                Debug.LogWarning(
                    "Missing UI Toolkit theme resource: " + ThemeResourceName, this);
            }
            runtimePanelSettings.scaleMode = PanelScaleMode.ScaleWithScreenSize;
            runtimePanelSettings.screenMatchMode = PanelScreenMatchMode.MatchWidthOrHeight;
            runtimePanelSettings.referenceResolution = new Vector2Int(1920, 1080);
            runtimePanelSettings.match = 0.5f;

            // Parented under this object so the document goes with it, with sorting order 100 to
            // draw the setup above other panels.
            setupRoot = new GameObject("MatchSetupDocument");
            setupRoot.transform.SetParent(transform, false);
            document = setupRoot.AddComponent<UIDocument>();
            document.panelSettings = runtimePanelSettings;
            document.sortingOrder = 100f;
            document.visualTreeAsset = layout;

            // Binding queries the tree built from the layout, so it runs after the visual tree
            // asset is assigned.
            Bind(document.rootVisualElement);
        }

        /// <summary>
        /// Stretches the root to fill the panel. Elements missing from the layout come back as
        /// null, and most later uses check for that. The order of each button array is the index
        /// order used by the selection fields.
        /// </summary>
        private void Bind(VisualElement root)
        {
            root.style.position = Position.Absolute;
            root.style.left = 0f; root.style.right = 0f;
            root.style.top = 0f; root.style.bottom = 0f;

            screen = root.Q<VisualElement>("match-setup-screen");
            shell = root.Q<VisualElement>("setup-shell");
            resultPanel = root.Q<VisualElement>("result-panel");
            resultBlueRows = root.Q<VisualElement>("result-blue-rows");
            resultRedRows = root.Q<VisualElement>("result-red-rows");
            slotOptions = root.Q<VisualElement>("slot-options");
            roleDescription = root.Q<Label>("role-description");
            selectionSummary = root.Q<Label>("selection-summary");
            errorText = root.Q<Label>("validation-error");
            resultOutcome = root.Q<Label>("result-outcome");
            resultFinalScore = root.Q<Label>("result-final-score");
            resultBlueScore = root.Q<Label>("result-blue-score");
            resultRedScore = root.Q<Label>("result-red-score");
            resultBlueGoals = root.Q<Label>("result-blue-goals");
            resultRedGoals = root.Q<Label>("result-red-goals");
            resultTotalGoals = root.Q<Label>("result-total-goals");
            resultDefenseStops = root.Q<Label>("result-defense-stops");
            durationInput = root.Q<TextField>("duration-input");
            durationControl = root.Q<VisualElement>("duration-control");
            durationButtons = new[]
            {
                root.Q<Button>("duration-one"),
                root.Q<Button>("duration-three"),
                root.Q<Button>("duration-five"),
                root.Q<Button>("duration-custom"),
            };
            difficultyButtons = new[]
            {
                root.Q<Button>("difficulty-easy"),
                root.Q<Button>("difficulty-normal"),
                root.Q<Button>("difficulty-hard"),
            };
            teamButtons = new[] { root.Q<Button>("team-blue"), root.Q<Button>("team-red") };
            lineupButtons = new[]
            {
                root.Q<Button>("lineup-one"),
                root.Q<Button>("lineup-three"),
                root.Q<Button>("lineup-five"),
            };
            BindButton(difficultyButtons[0], () => SelectDifficulty(0));
            BindButton(difficultyButtons[1], () => SelectDifficulty(1));
            BindButton(difficultyButtons[2], () => SelectDifficulty(2));
            BindButton(teamButtons[0], () => SelectTeam(DroneSoccerTeam.Blue));
            BindButton(teamButtons[1], () => SelectTeam(DroneSoccerTeam.Red));
            BindButton(lineupButtons[0], () => SelectLineup(DroneSoccerLineupMode.OneVsOne));
            BindButton(lineupButtons[1], () => SelectLineup(DroneSoccerLineupMode.ThreeVsThree));
            BindButton(lineupButtons[2], () => SelectLineup(DroneSoccerLineupMode.FiveVsFive));
            // Copies the loop index so each click handler captures its own option. Index 3 is the
            // custom option.
            for (int i = 0; i < durationButtons.Length; ++i)
            {
                int optionIndex = i;
                BindButton(durationButtons[i], () => SelectDuration(optionIndex));
            }
            BindButton(root.Q<Button>("start-match"), () => TryStartSelectedMatch());
            BindButton(root.Q<Button>("result-back-button"), ReturnFromResult);
            if (durationInput != null)
                durationInput.RegisterValueChangedCallback(
                    FilterDurationInput);
            if (screen != null)
                screen.RegisterCallback<GeometryChangedEvent>(
                    OnScreenGeometryChanged, TrickleDown.NoTrickleDown);
        }

        private static void BindButton(Button button, Action callback)
        {
            if (button != null) button.clicked += callback;
        }

        /// <summary>
        /// Saved settings win over the controller config, which wins over built-in values: first
        /// difficulty, Blue, lineup index 1 and 300 seconds. With no save, config duration 179.6
        /// rounds to 180 and selects preset 1, while 200 selects custom index 3.
        /// </summary>
        private void LoadDefaults()
        {
            DroneSoccerAIConfig config = match != null ? match.Config : null;
            DroneSoccerMatchSettings saved;
            string loadError;
            bool hasSaved = DroneSoccerMatchSettingsStorage.TryLoad(
                out saved, out loadError, settingsKey);
            difficultyIndex = config != null ? Mathf.Clamp((int)config.difficulty, 0, 2) : 0;
            teamIndex = config != null && config.playerTeam == DroneSoccerTeam.Red ? 1 : 0;
            lineupIndex = config != null ? GetLineupIndex(config.lineupMode) : 1;
            if (hasSaved)
            {
                difficultyIndex = (int)saved.difficulty;
                teamIndex = saved.team == DroneSoccerTeam.Red ? 1 : 0;
                lineupIndex = GetLineupIndex(saved.lineup);
            }
            if (durationInput != null)
            {
                int defaultDuration = hasSaved ? saved.durationSeconds
                    : Mathf.Clamp(Mathf.RoundToInt(
                        config != null ? config.roundDuration : 300f),
                        1,
                        9999);
                durationInput.SetValueWithoutNotify(defaultDuration.ToString());
                customDurationValue = durationInput.value;
                int presetIndex = Array.IndexOf(DurationPresetSeconds, defaultDuration);
                durationIndex = presetIndex >= 0 ? presetIndex
                    : DurationPresetSeconds.Length;
            }

            // Slots are rebuilt only after the team and lineup indices are final, since the slot
            // list comes from them.
            RebuildPlayerSlots();
            if (hasSaved || config != null)
            {
                DroneSoccerRole savedRole = hasSaved ? saved.role : config.playerRole;
                int savedRoleIndex = hasSaved ? saved.roleIndex : config.playerRoleIndex;
                // Picks the saved or configured role and RoleIndex. If no slot matches, the index
                // chosen by RebuildPlayerSlots stays.
                for (int i = 0; i < availableSlots.Count; ++i)
                {
                    if (availableSlots[i].Role == savedRole
                        && availableSlots[i].RoleIndex == savedRoleIndex)
                    { slotIndex = i; break; }
                }
            }
            RefreshView();
            ShowError(loadError);
        }

        private void SelectDifficulty(int index)
        {
            difficultyIndex = Mathf.Clamp(index, 0, DifficultyLabels.Length - 1);
            RefreshView();
            TrySaveSelectedConfiguration();
        }

        /// <summary>
        /// Accepts 0 to 3, where 3 is custom. Leaving custom stores the typed text first. For
        /// example, with custom "45", picking the 3-minute preset shows "180" and keeps "45", and
        /// picking custom again restores "45" and focuses the field.
        /// </summary>
        private void SelectDuration(int index)
        {
            if (durationInput == null || index < 0
                || index > DurationPresetSeconds.Length) return;
            if (durationIndex == DurationPresetSeconds.Length)
            {
                customDurationValue = durationInput.value;
            }
            durationIndex = index;
            bool custom = durationIndex == DurationPresetSeconds.Length;
            durationInput.SetValueWithoutNotify(custom ? customDurationValue
                : DurationPresetSeconds[durationIndex].ToString());
            RefreshDurationSelection();
            TrySaveSelectedConfiguration();
            if (custom) durationInput.Focus();
        }

        /// <summary>
        /// The custom entry control is hidden through the "is-hidden" class unless custom mode is
        /// selected.
        /// </summary>
        private void RefreshDurationSelection()
        {
            RefreshSelectedState(durationButtons, durationIndex);
            if (durationControl != null)
                durationControl.EnableInClassList("is-hidden",
                    durationIndex != DurationPresetSeconds.Length);
        }

        private void SelectSlot(int index)
        {
            if (availableSlots.Count == 0) return;
            slotIndex = Mathf.Clamp(index, 0, availableSlots.Count - 1);
            RefreshView();
            TrySaveSelectedConfiguration();
        }

        /// <summary>
        /// Remembers the selected team, role and RoleIndex before the list is cleared. If a new
        /// slot matches, it stays selected. Otherwise, and on the first call when the list was
        /// empty, the first slot is chosen.
        /// </summary>
        private void RebuildPlayerSlots()
        {
            bool hadSelection = availableSlots.Count > 0;
            DroneSoccerPlayerSlot previous = hadSelection
                ? SelectedPlayerSlot : new DroneSoccerPlayerSlot();

            availableSlots.Clear();
            DroneSoccerPlayerSlot[] slots = DroneSoccerLineupRules.GetPlayerSlots(
                GetSelectedTeam(), GetSelectedLineup());
            for (int i = 0; i < slots.Length; ++i) availableSlots.Add(slots[i]);
            slotIndex = 0;
            for (int i = 0; hadSelection && i < availableSlots.Count; ++i)
            {
                if (availableSlots[i].Matches(previous.Team, previous.Role,
                        previous.RoleIndex))
                { slotIndex = i; break; }
            }
            RebuildSlotButtons();
        }

        /// <summary>
        /// Recreates one button per slot each time. Each button captures its own index and is named
        /// "slot-N" for lookup and styling.
        /// </summary>
        private void RebuildSlotButtons()
        {
            if (slotOptions == null) return;

            slotOptions.Clear();
            slotButtons.Clear();
            for (int i = 0; i < availableSlots.Count; ++i)
            {
                int buttonIndex = i;
                Button button = new Button(() => SelectSlot(buttonIndex)) { name = "slot-" + i };
                button.text = GetPlayerPositionLabel(availableSlots[i]);
                button.AddToClassList("segment-button");
                button.AddToClassList("slot-button");
                slotOptions.Add(button);
                slotButtons.Add(button);
            }
        }

        /// <summary>
        /// Pushes every index field into the button classes and labels. The "team-red" class on the
        /// shell lets styles switch colours. The summary joins the difficulty, lineup and team
        /// labels, then the position.
        /// </summary>
        private void RefreshView()
        {
            RefreshSelectedState(difficultyButtons, difficultyIndex);
            RefreshSelectedState(teamButtons, teamIndex);
            RefreshSelectedState(lineupButtons, lineupIndex);
            RefreshSelectedState(slotButtons, slotIndex);
            RefreshDurationSelection();

            if (shell != null)
                shell.EnableInClassList("team-red", GetSelectedTeam() == DroneSoccerTeam.Red);
            if (roleDescription != null)
                roleDescription.text = availableSlots.Count == 0
                    ? string.Empty
                    : GetPlayerPositionDescription(SelectedPlayerSlot);
            if (selectionSummary != null)
            {
                string position = availableSlots.Count == 0
                    ? "无可用位置" : GetPlayerPositionLabel(SelectedPlayerSlot);
                selectionSummary.text = DifficultyLabels[difficultyIndex] + " · " +
                    LineupLabels[lineupIndex] + " · " + TeamLabels[teamIndex] + " / " +
                    position;
            }
        }

        /// <summary>
        /// Only the button at selectedIndex gets the selected class. An index outside the array
        /// leaves every button unselected.
        /// </summary>
        private static void RefreshSelectedState(IReadOnlyList<Button> buttons, int selectedIndex)
        {
            if (buttons == null) return;
            for (int i = 0; i < buttons.Count; ++i)
                if (buttons[i] != null) buttons[i].EnableInClassList(SelectedClass, i == selectedIndex);
        }

        private DroneSoccerTeam GetSelectedTeam()
        {
            return teamIndex == 1 ? DroneSoccerTeam.Red : DroneSoccerTeam.Blue;
        }

        private DroneSoccerLineupMode GetSelectedLineup()
        {
            return LineupModes[Mathf.Clamp(lineupIndex, 0, LineupModes.Length - 1)];
        }

        private string GetPlayerPositionLabel(DroneSoccerPlayerSlot slot)
        {
            return DroneSoccerLineupRules.GetPlayerSlotLabel(slot, GetSelectedLineup());
        }

        /// <summary>
        /// Center RoleIndex 0 gets the first Center text, and other Centers get the second. A
        /// Defender with RoleIndex 0 gets the second Defender text unless the lineup is OneVsOne.
        /// Every other Defender, and the lone OneVsOne Defender, gets the first.
        /// </summary>
        private string GetPlayerPositionDescription(DroneSoccerPlayerSlot slot)
        {
            if (slot.Role == DroneSoccerRole.Striker) return "全队唯一可以射门得分的位置，带球冲击对方球门。";
            if (slot.Role == DroneSoccerRole.Center)
            {
                return slot.RoleIndex == 0 ? "进攻辅助，冲撞、阻挡敌方防守无人机，为前锋清理进攻路线。" : "全能机动位，攻防兼顾，哪里需要就去补位。";
            }
            if (slot.Role == DroneSoccerRole.Defender)
            {
                return slot.RoleIndex != 0 || GetSelectedLineup() == DroneSoccerLineupMode.OneVsOne ? "镇守本方球门，阻挡对方前锋攻入球门环。" : "后场防守，拦截对手进攻，破坏对方推进。";
            }
            return string.Empty;
        }

        /// <summary>
        /// Unknown lineups map to index 1 (ThreeVsThree), the same fallback LoadDefaults uses
        /// without config.
        /// </summary>
        private static int GetLineupIndex(DroneSoccerLineupMode lineup)
        {
            for (int i = 0; i < LineupModes.Length; ++i)
                if (LineupModes[i] == lineup) return i;
            return 1;
        }

        /// <summary>
        /// Strips every non-digit character, so "1a2" becomes "12", and writes it back without
        /// raising this callback again. Any edit switches to custom mode. The error is cleared
        /// before saving, so a failed save, such as an empty field, shows its own message.
        /// </summary>
        private void FilterDurationInput(ChangeEvent<string> change)
        {
            string value = change.newValue ?? string.Empty;
            var digits = new System.Text.StringBuilder(value.Length);
            for (int i = 0; i < value.Length; ++i) if (char.IsDigit(value[i])) digits.Append(value[i]);
            string filtered = digits.ToString();
            if (filtered != value) durationInput.SetValueWithoutNotify(filtered);
            customDurationValue = filtered;
            durationIndex = DurationPresetSeconds.Length;
            RefreshDurationSelection();
            ShowError(string.Empty);
            TrySaveSelectedConfiguration();
        }

        /// <summary>
        /// Adds the compact class when the screen area is narrower than 1100 or shorter than 680
        /// units.
        /// </summary>
        private void OnScreenGeometryChanged(GeometryChangedEvent change)
        {
            if (screen == null) return;
            screen.EnableInClassList(CompactClass,
                change.newRect.width < 1100f || change.newRect.height < 680f);
        }

        private void SetResultVisible(bool visible)
        {
            if (resultPanel != null)
                resultPanel.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            isResultVisible = visible;
        }

        /// <summary>
        /// Negative scores are clamped to zero before display. For example, 3 to 1 shows a Blue
        /// win, "3 : 1" and a total of 4, and equal scores show a draw.
        /// </summary>
        private void UpdateMatchResult()
        {
            if (match == null) return;
            int blueScore = Mathf.Max(0, match.BlueScore);
            int redScore = Mathf.Max(0, match.RedScore);
            if (resultOutcome != null)
                resultOutcome.text = blueScore == redScore ? "平局" :
                    blueScore > redScore ? "蓝方获胜" : "红方获胜";
            if (resultFinalScore != null)
                resultFinalScore.text = DroneSoccerScoreboardUI.FormatScore(blueScore) +
                    " : " + DroneSoccerScoreboardUI.FormatScore(redScore);
            if (resultBlueScore != null)
                resultBlueScore.text = DroneSoccerScoreboardUI.FormatScore(blueScore);
            if (resultRedScore != null)
                resultRedScore.text = DroneSoccerScoreboardUI.FormatScore(redScore);
            if (resultBlueGoals != null)
                resultBlueGoals.text = DroneSoccerScoreboardUI.FormatScore(blueScore);
            if (resultRedGoals != null)
                resultRedGoals.text = DroneSoccerScoreboardUI.FormatScore(redScore);
            if (resultTotalGoals != null)
                resultTotalGoals.text = "总进球  " +
                    DroneSoccerScoreboardUI.FormatScore(blueScore + redScore);
            if (resultDefenseStops != null)
                resultDefenseStops.text = "防守成功数  " +
                    DroneSoccerScoreboardUI.FormatScore(match.BlueDefenseStops) + " : " +
                    DroneSoccerScoreboardUI.FormatScore(match.RedDefenseStops);
            RebuildResultRows(DroneSoccerTeam.Blue, resultBlueRows, blueScore, false);
            RebuildResultRows(DroneSoccerTeam.Red, resultRedRows, redScore, true);
        }

        /// <summary>
        /// All of a team's goals are credited to its Striker rows, and every other row shows 0. The
        /// player's own slot gets a player prefix, and the others an AI prefix. The mirrored Red
        /// side puts the position cell last, and odd rows get the alternate style.
        /// </summary>
        private void RebuildResultRows(DroneSoccerTeam team, VisualElement container,
            int teamGoals, bool mirrored)
        {
            if (container == null || match == null) return;
            container.Clear();
            DroneSoccerPlayerSlot[] slots = GetResultSlots(team);
            for (int i = 0; i < slots.Length; ++i)
            {
                DroneSoccerPlayerSlot slot = slots[i];
                int goals = slot.Role == DroneSoccerRole.Striker ? teamGoals : 0;
                string position = (match.PlayerSlot.Matches(slot.Team, slot.Role, slot.RoleIndex)
                    ? "玩家 · " : "AI · ")
                    + DroneSoccerLineupRules.GetPlayerSlotLabel(slot, match.LineupMode);
                VisualElement row = new VisualElement();
                row.AddToClassList("result-table-row");
                if (i % 2 == 1) row.AddToClassList("result-table-row-alt");
                if (mirrored)
                {
                    AddResultCell(row, DroneSoccerScoreboardUI.FormatScore(goals), "result-cell-number");
                    AddResultCell(row, DroneSoccerScoreboardUI.FormatScore(goals), "result-cell-number");
                    AddResultCell(row, position, "result-cell-position");
                }
                else
                {
                    AddResultCell(row, position, "result-cell-position");
                    AddResultCell(row, DroneSoccerScoreboardUI.FormatScore(goals), "result-cell-number");
                    AddResultCell(row, DroneSoccerScoreboardUI.FormatScore(goals), "result-cell-number");
                }
                container.Add(row);
            }
        }

        /// <summary>
        /// Outside OneVsOne the lineup rules supply the slots. In OneVsOne one slot is built: the
        /// player's team keeps the player's role, and the other team gets Defender if the player is
        /// a Striker, otherwise Striker. For example, a Blue Defender player gives a Red Striker
        /// row.
        /// </summary>
        private DroneSoccerPlayerSlot[] GetResultSlots(DroneSoccerTeam team)
        {
            if (match.LineupMode != DroneSoccerLineupMode.OneVsOne)
                return DroneSoccerLineupRules.GetPlayerSlots(team, match.LineupMode);
            DroneSoccerRole role = match.PlayerSlot.Role;
            if (match.PlayerSlot.Team != team)
                role = role == DroneSoccerRole.Striker ? DroneSoccerRole.Defender : DroneSoccerRole.Striker;
            return new[] { new DroneSoccerPlayerSlot(team, role, 0) };
        }

        private static void AddResultCell(VisualElement row, string value, string className)
        {
            Label cell = new Label(value);
            cell.AddToClassList("result-table-cell");
            cell.AddToClassList(className);
            row.Add(cell);
        }

        /// <summary>
        /// The message element is shown through the "is-visible" class only when the text is
        /// non-empty, so passing an empty string hides it.
        /// </summary>
        private void ShowError(string message)
        {
            if (errorText == null) return;
            errorText.text = message;
            errorText.EnableInClassList("is-visible", !string.IsNullOrEmpty(message));
        }
    }
}
