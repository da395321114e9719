/*
 * Extension helpers on string: a fixed-length check for a mix of letters and digits, a replacement
 * of a run of characters that returns a new string, and a first-index search for one character.
 * Each rejects null or empty input up front, returning false, the input itself or -1.
 */
using UnityEngine;

namespace Drone
{
public static class StringUtility
{
    /// <summary>
    /// 判断指定长度的字符串中是否同时包含字母和数字
    /// </summary>
    public static bool IsValidWithLettersAndDigits(this string input, int requiredLength)
    {
        // 1. 校验基础条件（非空 + 指定长度）
        if (string.IsNullOrEmpty(input) || input.Length != requiredLength)
        {
            // Length is checked first, so a string of the wrong length fails even if it mixes
            // letters and digits.
            return false;
        }

        bool hasLetter = false;  // 标记是否存在字母
        bool hasDigit = false;   // 标记是否存在数字

        // 2. 遍历字符串中的每个字符，检查类型
        foreach (char c in input)
        {
            // char.IsLetter and char.IsDigit accept any Unicode letter or decimal digit, and other
            // characters are ignored, so "a1!!" with required length 4 passes.
            if (char.IsLetter(c))
            {
                hasLetter = true;
            }
            else if (char.IsDigit(c))
            {
                hasDigit = true;
            }

            // 提前终止：一旦两者都找到，无需继续遍历（优化性能）
            if (hasLetter && hasDigit)
            {
                // Returns as soon as both kinds have been seen.
                return true;
            }
        }

        // 3. 最终校验（双重保障，确保逻辑严谨）
        return hasLetter && hasDigit;
    }

    /// <summary>
    /// 从指定位置开始，将字符串的指定数量字符替换为目标字符
    /// </summary>
    /// <param name="inputStr">输入的原始字符串</param>
    /// <param name="startIndex">起始索引（从0开始）</param>
    /// <param name="replaceCount">要替换的字符数量</param>
    /// <param name="replacementChar">替换用的目标字符</param>
    /// <returns>替换后的新字符串</returns>
    public static string ReplaceFromPosition(this string inputStr, int startIndex, int replaceCount, char replacementChar)
    {
        // 边界条件校验
        if (string.IsNullOrEmpty(inputStr))
        {
            Debug.LogWarning("输入字符串为空或null");
            return inputStr;
        }
        // A start index equal to the length is rejected, so nothing can be written past the end.
        if (startIndex < 0 || startIndex >= inputStr.Length)
        {
            Debug.LogError($"起始索引{startIndex}超出字符串范围(0-{inputStr.Length - 1})");
            return inputStr;
        }
        // A count of 0 passes and yields an unchanged copy.
        if (replaceCount < 0)
        {
            Debug.LogError("替换数量不能为负数");
            return inputStr;
        }

        // 转换为字符数组以便修改
        char[] charArray = inputStr.ToCharArray();
        // 限制替换数量不超过剩余字符数
        int actualReplaceCount = Mathf.Min(replaceCount, charArray.Length - startIndex);

        // 执行替换
        for (int i = startIndex; i < startIndex + actualReplaceCount; i++)
        {
            // The count is clamped to the characters left: "abcdef" from index 4 with count 5
            // replaces only 2 characters, giving "abcd" followed by two replacement characters.
            charArray[i] = replacementChar;
        }

        // 转换回字符串
        return new string(charArray);
    }


    /// <summary>
    /// 查找子字符串在原字符串中【第一次出现】的索引
    /// </summary>
    /// <param name="inputStr">输入的原始字符串</param>
    /// <param name="targetChar">要查找的字母</param>
    /// <param name="ignoreCase">是否忽略大小写（true=不区分A/a）</param>
    /// <returns>第一次出现的索引（从0开始），没找到返回-1</returns>
    public static int FindFirstCharIndex(this string inputStr, char targetChar, bool ignoreCase = false)
    {
        // 空值校验
        if (string.IsNullOrEmpty(inputStr))
        {
            Debug.LogWarning("输入字符串为空或null");
            return -1;
        }

        // 统一大小写（如果需要忽略）
        char searchChar = ignoreCase ? char.ToLower(targetChar) : targetChar;
        // Both the target and the whole string are lowered with the current culture, so with
        // ignoreCase true 'A' is found at index 0 of "abc".
        string searchStr = ignoreCase ? inputStr.ToLower() : inputStr;

        // 遍历查找第一个匹配的字母
        for (int i = 0; i < searchStr.Length; i++)
        {
            if (searchStr[i] == searchChar)
            {
                return i; // 找到第一个就直接返回
            }
        }

        // 没找到
        return -1;
    }
}
}
