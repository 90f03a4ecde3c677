// Stand-in for UnityEngine.TextAsset (a text file loaded as an asset), which no registry serves.
// Called members only.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }
}
