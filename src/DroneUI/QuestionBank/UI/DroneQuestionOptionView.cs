/*
 * Shows one answer option for a question. Its Toggle, optionally in a ToggleGroup, switches
 * between the Default and Selected looks. Calling SetState with Correct or Incorrect locks in
 * feedback, and after that toggle changes no longer alter the state. ApplyState turns the current
 * state into background, bar, indicator and text colours. Bind resets the view for a new option.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DroneUI.QuestionBank.UI
{
    public sealed class DroneQuestionOptionView : MonoBehaviour
    {
        [Header("UGUI components")]
        [SerializeField] private Toggle toggle;
        [SerializeField] private Text label;
        [SerializeField] private Image background;
        [SerializeField] private Image stateBar;
        [SerializeField] private Image indicatorFrame;
        [SerializeField] private Image indicatorFill;

        [Header("Default state")]
        [SerializeField] private Color defaultBackground = new Color(0.078f, 0.165f, 0.220f, 1f);
        [SerializeField] private Color defaultBorder = new Color(0.157f, 0.275f, 0.325f, 1f);
        [SerializeField] private Color defaultText = new Color(0.847f, 0.890f, 0.898f, 1f);

        [Header("Selection and feedback")]
        [SerializeField] private Color selectedBackground = new Color(0.090f, 0.224f, 0.271f, 1f);
        [SerializeField] private Color selectedColor = new Color(0.173f, 0.784f, 0.706f, 1f);
        [SerializeField] private Color correctBackground = new Color(0.082f, 0.216f, 0.184f, 1f);
        [SerializeField] private Color correctColor = new Color(0.337f, 0.851f, 0.608f, 1f);
        [SerializeField] private Color incorrectBackground = new Color(0.231f, 0.141f, 0.157f, 1f);
        [SerializeField] private Color incorrectColor = new Color(1f, 0.420f, 0.420f, 1f);
        [SerializeField] private Color activeText = new Color(0.945f, 0.965f, 0.965f, 1f);

        private string optionId;
        /// <summary>
        /// Feedback states are set only through SetState; user interaction produces only Default or
        /// Selected.
        /// </summary>
        private DroneQuestionOptionState state = DroneQuestionOptionState.Default;

        public Toggle Toggle => toggle;
        public string OptionId => optionId;
        public DroneQuestionOptionState State => state;

        private void Awake()
        {
            if (toggle == null) toggle = GetComponent<Toggle>();
            if (background == null) background = GetComponent<Image>();
            if (toggle != null) toggle.onValueChanged.AddListener(OnSelectionChanged);
        }

        private void OnDestroy()
        {
            if (toggle != null) toggle.onValueChanged.RemoveListener(OnSelectionChanged);
        }

        public void Bind(string id, string displayText, ToggleGroup group)
        {
            optionId = id;
            // The GameObject and the toggle are both given the option id as their name.
            gameObject.name = id;
            if (label != null) label.text = displayText;
            if (toggle != null)
            {
                toggle.name = id;
                toggle.group = group;
                // Clears the check mark without firing OnSelectionChanged, and SetState then
                // resets the state explicitly. Rebinding therefore also clears Correct or
                // Incorrect feedback left from an earlier question.
                toggle.SetIsOnWithoutNotify(false);
            }

            SetState(DroneQuestionOptionState.Default);
        }

        public void SetState(DroneQuestionOptionState value)
        {
            state = value;
            ApplyState();
        }

        private void OnSelectionChanged(bool selected)
        {
            // Once feedback is shown, later clicks or a group switching this toggle off leave the
            // Correct or Incorrect look in place.
            if (state == DroneQuestionOptionState.Correct || state == DroneQuestionOptionState.Incorrect) return;
            state = selected ? DroneQuestionOptionState.Selected : DroneQuestionOptionState.Default;
            ApplyState();
        }

        private void ApplyState()
        {
            var isSelected = state == DroneQuestionOptionState.Selected;
            var isCorrect = state == DroneQuestionOptionState.Correct;
            var isIncorrect = state == DroneQuestionOptionState.Incorrect;

            // Priority is correct, then incorrect, then selected, then default, so a Correct state
            // stays green whatever the toggle says.
            var borderColor = isCorrect ? correctColor : isIncorrect ? incorrectColor : isSelected ? selectedColor : defaultBorder;
            var backgroundColor = isCorrect ? correctBackground : isIncorrect ? incorrectBackground : isSelected ? selectedBackground : defaultBackground;

            if (background != null) background.color = backgroundColor;
            if (stateBar != null) stateBar.color = borderColor;

            // The indicator frame takes the background colour, so only the fill stands out.
            if (indicatorFrame != null) indicatorFrame.color = backgroundColor;
            if (indicatorFill != null)
            {
                indicatorFill.color = borderColor;
                // The fill is hidden only in the Default state.
                indicatorFill.enabled = isSelected || isCorrect || isIncorrect;
            }

            if (label != null) label.color = isSelected || isCorrect || isIncorrect ? activeText : defaultText;
        }
    }
}
