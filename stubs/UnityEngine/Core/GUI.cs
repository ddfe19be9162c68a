// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI): nothing is drawn, so no button is ever clicked.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool Button(Rect position, string text) => false;
    }
}
