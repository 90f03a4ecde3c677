// Stand-in for TextMeshPro (TMPro: TMP_Text, TextMeshProUGUI, TMP_InputField and the link lookup),
// which no registry serves. Texts keep their strings and colours. Nothing is drawn, so the text
// info is read from the string: rich-text tags take no room, a <sprite> takes one character, and
// <link="id">...</link> gives a link. For hit tests the characters sit on a grid over the text's
// rect: one row per line, as many columns as the longest line. Called members only.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>The links and character places of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get { return new TMP_TextInfo(m_Text); }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;

        // Row and column of each visible character, and the grid's size.
        internal readonly List<int> rows = new List<int>();
        internal readonly List<int> columns = new List<int>();
        internal int rowCount = 1;
        internal int columnCount;

        internal TMP_TextInfo(string text)
        {
            var links = new List<TMP_LinkInfo>();
            int column = 0, linkStart = 0;
            string linkId = null;
            for (int i = 0; i < text.Length; i++)
            {
                int end = text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (end > i)
                {
                    string tag = text.Substring(i + 1, end - i - 1).Trim();
                    i = end;
                    if (tag.StartsWith("link=", StringComparison.OrdinalIgnoreCase))
                    {
                        linkId = tag.Substring(5).Trim('"', '\'');
                        linkStart = rows.Count;
                    }
                    else if (tag.Equals("/link", StringComparison.OrdinalIgnoreCase) && linkId != null)
                    {
                        links.Add(new TMP_LinkInfo(linkId, linkStart, rows.Count - linkStart));
                        linkId = null;
                    }
                    if (!tag.StartsWith("sprite", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                else if (text[i] == '\n')
                {
                    rowCount++;
                    column = 0;
                    continue;
                }
                rows.Add(rowCount - 1);
                columns.Add(column++);
                columnCount = Math.Max(columnCount, column);
            }
            linkInfo = links.ToArray();
        }
    }

    public struct TMP_LinkInfo
    {
        private readonly string _id;
        internal readonly int firstCharacter;
        internal readonly int characterCount;

        internal TMP_LinkInfo(string id, int first, int count)
        {
            _id = id;
            firstCharacter = first;
            characterCount = count;
        }

        public string GetLinkID()
        {
            return _id;
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index in textInfo.linkInfo of the link under a screen position, or -1. A null camera
        /// means a screen-space overlay canvas, where screen and world points are the same.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rt = text.rectTransform;
            Vector3 local = rt.InverseTransformPoint(camera == null ? position : camera.ScreenToWorldPoint(position));
            Rect r = rt.rect;
            TMP_TextInfo info = text.textInfo;
            if (!r.Contains(local) || info.columnCount == 0)
            {
                return -1;
            }
            int row = (int)((r.yMax - local.y) * info.rowCount / r.height);
            int column = (int)((local.x - r.xMin) * info.columnCount / r.width);
            int character = -1;
            for (int i = 0; i < info.rows.Count && character < 0; i++)
            {
                character = info.rows[i] == row && info.columns[i] == column ? i : -1;
            }
            for (int i = 0; i < info.linkInfo.Length && character >= 0; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (character >= link.firstCharacter && character < link.firstCharacter + link.characterCount)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        /// <summary>The end of an edit; a view wires the method it calls.</summary>
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }

        // There is no keyboard to focus: whoever types sets text, then calls onEndEdit.Invoke(text).
        public void ActivateInputField()
        {
        }
    }
}
