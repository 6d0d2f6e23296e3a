// Stand-in for UnityEngine.UI.Text (Unity UI): a label's text, colour and font size as plain values.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        string current = "";

        public virtual string text { get { return current; } set { current = value ?? ""; } }
        public int fontSize { get; set; } = 14;
    }
}
