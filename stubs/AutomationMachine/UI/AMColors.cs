// Stand-in for AutomationMachine.UI.Entities.AMColors (the maker's AM UI library): the AM palette.
namespace AutomationMachine.UI.Entities
{
    using System.Drawing;

    public static class AMColors
    {
        /// <summary>
        /// The AM dark blue.
        /// </summary>
        public static Color Color1()
        {
            return Color.FromArgb(43, 87, 154);
        }

        /// <summary>
        /// A light blue, for hover backgrounds behind Color1.
        /// </summary>
        public static Color Color6()
        {
            return Color.FromArgb(214, 228, 247);
        }
    }
}
