// Stand-in for Unity's clipboard (GUIUtility.systemCopyBuffer and TextEditor's copy), which no
// registry serves. The clipboard is one string for the whole process; nothing reaches the
// machine's own clipboard. Called members only.
namespace UnityEngine
{
    public class GUIUtility
    {
        private static string _copyBuffer = "";

        public static string systemCopyBuffer
        {
            get { return _copyBuffer; }
            set { _copyBuffer = value ?? ""; }
        }
    }

    /// <summary>An editable text with a selection, as far as copying it goes.</summary>
    public class TextEditor
    {
        private string _text = "";
        private int _selectStart;
        private int _selectEnd;

        public string text
        {
            get { return _text; }
            set
            {
                _text = value ?? "";
                _selectStart = _selectEnd = 0;
            }
        }

        public void SelectAll()
        {
            _selectStart = 0;
            _selectEnd = _text.Length;
        }

        /// <summary>Copies the selected text to the clipboard; with no selection, nothing.</summary>
        public void Copy()
        {
            if (_selectEnd > _selectStart)
            {
                GUIUtility.systemCopyBuffer = _text.Substring(_selectStart, _selectEnd - _selectStart);
            }
        }
    }
}
