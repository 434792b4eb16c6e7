// Stand-in for TextMesh Pro's UI text: a Graphic that keeps its text; it draws nothing.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}
