/*
 * Shows dialog text on a UI Text, either all at once or revealed one character at a time by a
 * coroutine. It also shows the loading object only while the text is empty. SetDialog is the entry
 * point; the typewriter path goes through ChangeText, which stops any running reveal before
 * starting the next, so only one coroutine writes to the Text at a time.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class AiDialogUI : MonoBehaviour
{
    public GameObject loadObj;
    public float delay = 0.02f; // 每个字符的延迟
    public Image bgImage;
    public string fullText; // 完整文本
    public Text dialogText;
    private Coroutine typingRoutine;

    public void SetBGColor(Color color)
    {
        bgImage.color = color;
    }

    IEnumerator ShowText(Action updateCallback = null, Action callback = null)
    {
        // The bound is inclusive, so the last pass shows the whole string: "abc" shows "", "a",
        // "ab" and "abc", with four waits, and updateCallback fires after each wait.
        for (int i = 0; i <= fullText.Length; i++)
        {
            dialogText.text = fullText.Substring(0, i);
            yield return new WaitForSeconds(delay);
            updateCallback?.Invoke();
        }
        callback?.Invoke();
    }

    public void ChangeText(string newText, Action updateCallback = null, Action callback = null)
    {
        if (typingRoutine != null)
        {
            // If a reveal is stopped here, its final callback never fires.
            StopCoroutine(typingRoutine);
        }
        fullText = newText;
        typingRoutine = StartCoroutine(ShowText(updateCallback, callback));
    }

    public void SetDialog(string text, bool isTypewriter = false, Action updateCallback = null, Action callback = null)
    {
        // The loading object shows only for the empty string; null text leaves it hidden.
        loadObj.SetActive(text == "");

        if (isTypewriter)
        {
            ChangeText(text, updateCallback, callback);
        }
        else
        {
            if (typingRoutine != null)
            {
                StopCoroutine(typingRoutine);
            }
            this.dialogText.text = text;
        }
    }
}
