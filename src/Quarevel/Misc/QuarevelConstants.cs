/*
 * Fixed RGB colours for the light and dark skins, split into foreground and background shades,
 * with separate entries for disabled text, action buttons, lists, panels and text boxes.
 * Color.FromArgb with three arguments gives fully opaque colours, and the fields are static
 * readonly because a Color struct cannot be a const.
 */
using System.Drawing;

namespace Quarevel.Misc
{
    /// <summary>
    /// The colours of the skins.
    /// </summary>
    public static class QuarevelConstants
    {
        public static readonly Color ColorForeLight = Color.FromArgb(230, 230, 230);
        public static readonly Color ColorForeLight2 = Color.FromArgb(160, 160, 160);
        public static readonly Color ColorForeLight3 = Color.FromArgb(200, 200, 200);
        public static readonly Color ColorForeLightActionButtons = Color.FromArgb(240, 240, 240);
        public static readonly Color ColorForeDark = Color.FromArgb(40, 40, 40);
        public static readonly Color ColorForeDarkDisabled = Color.FromArgb(150, 150, 150);
        public static readonly Color ColorBackLight = Color.FromArgb(236, 236, 236);
        public static readonly Color ColorBackDark = Color.FromArgb(64, 64, 64);
        public static readonly Color ColorBackDarker = Color.FromArgb(45, 45, 45);
        public static readonly Color ColorBackDarkList = Color.FromArgb(52, 52, 52);
        public static readonly Color ColorBackPanelLight = Color.FromArgb(220, 220, 220);
        public static readonly Color ColorBackTextBoxDark = Color.FromArgb(30, 30, 30);
    }
}
