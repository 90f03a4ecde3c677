/*
 * Prepends colored lines to a TextMeshPro log, newest first, and clears it on Reset; while the
 * text is missing or inactive, entries are dropped.
 */
using TMPro;
using UnityEngine;

using StringBuilder = System.Text.StringBuilder;

public class GameplayDebugLog : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _logText;

    public void AddLog(string text, Color color)
    {
        if(_logText != null && _logText.IsActive())
        {
            StringBuilder builder = new StringBuilder();
            // Each entry is wrapped in a rich-text hex color tag, for example
            // "<#FF0000>text</color>" for red.
            builder.Append("<#");
            builder.Append(ColorUtility.ToHtmlStringRGB(color));
            builder.Append(">");
            builder.Append(text);
            builder.Append("</color>");
            builder.Append("\n");
            builder.Append(_logText.text);
            _logText.text = builder.ToString();
        }
    }

    public void Reset()
    {
        _logText.text = "";
    }
}
