/*
 * Mirrors a slider's value into an optional Text with two decimals. On every change it also raises
 * an event with the value read as hours and formatted as hours and minutes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SliderValueDisplayUtil : MonoBehaviour
{
    [Header("UI References")]
    public Slider slider;
    public Text valueText;
    public UnityEvent<string> SliderxChangedToTimerEvent;

    void Start()
    {
        // The Slider on this object replaces any Inspector reference, so the component must sit on
        // the slider itself.
        slider = GetComponent<Slider>();

        if (valueText)
        {
            // 监听滑动条变化
            slider.onValueChanged.AddListener((v) =>
            {
                valueText.text = v.ToString("0.00"); // 保留两位小数
            });

            // 初始显示
            valueText.text = slider.value.ToString("0.00");
        }
        slider.onValueChanged.AddListener((v) =>
        {
          SliderxChangedToTimerEvent?.Invoke(FormatHoursToTimeString(v));
        });
    }
   public  static string FormatHoursToTimeString(float hours)
    {
        // 将小时转换为分钟（精确计算）
        int totalMinutes = Mathf.RoundToInt(hours * 60);

        // 处理负数情况
        bool isNegative = totalMinutes < 0;
        totalMinutes = Mathf.Abs(totalMinutes);

        // 计算小时和分钟
        int hoursPart = totalMinutes / 60;
        int minutesPart = totalMinutes % 60;

        // 格式化输出（使用C#字符串格式化）
        string time = string.Format("{0:00}:{1:00}", hoursPart, minutesPart);

        return isNegative ? "-" + time : time;
    }

  public void SetValue(float value)
    {
        if (slider == null) slider = GetComponent<Slider>();
        slider.value = value;
        // This runs after the setter's listeners, so the text ends in default ToString form, e.g.
        // "1.5" rather than "1.50".
        if (valueText) valueText.text = value.ToString();
    }
}
