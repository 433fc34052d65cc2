// Stands in for the maker's MelviRix.Platform library part: DrawSetting, the font the print code draws with.
namespace MelviRix.Platform
{
    public static class DrawSetting
    {
        public static string fontName = "Arial";
    }
}
