// Stand-in for Telerik UI for WinForms (Telerik.WinControls): the message box and the theme service.
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum RadMessageIcon
    {
        Error,
        Exclamation,
        Question
    }

    /// <summary>
    /// Settings for every box RadMessageBox shows.
    /// </summary>
    public class RadMessageBoxSettings
    {
        public bool ShowInTaskbar { get; set; }

        /// <summary>
        /// A box without an owner is shown on top of other windows (MessageBoxOptions.DefaultDesktopOnly).
        /// </summary>
        public bool TopMost { get; set; }
    }

    /// <summary>
    /// A modal message box; hands on to System.Windows.Forms.MessageBox.
    /// </summary>
    public static class RadMessageBox
    {
        public static RadMessageBoxSettings Instance { get; } = new RadMessageBoxSettings();

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            return ShowBox(owner, text, caption, buttons, MessageBoxIcon.None);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons,
            RadMessageIcon icon)
        {
            return ShowBox(owner, text, caption, buttons, ToMessageBoxIcon(icon));
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            return ShowBox(null, text, caption, buttons, ToMessageBoxIcon(icon));
        }

        private static DialogResult ShowBox(IWin32Window owner, string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            if (owner == null && Instance.TopMost)
            {
                return MessageBox.Show(text, caption, buttons, icon, MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.DefaultDesktopOnly);
            }

            return MessageBox.Show(owner, text, caption, buttons, icon);
        }

        private static MessageBoxIcon ToMessageBoxIcon(RadMessageIcon icon)
        {
            switch (icon)
            {
                case RadMessageIcon.Error:
                    return MessageBoxIcon.Error;
                case RadMessageIcon.Exclamation:
                    return MessageBoxIcon.Exclamation;
                default:
                    return MessageBoxIcon.Question;
            }
        }
    }

    /// <summary>
    /// There is no theme engine: theme packages are not read and the theme name is only kept.
    /// </summary>
    public static class ThemeResolutionService
    {
        public static string ApplicationThemeName { get; set; }

        /// <summary>
        /// Does nothing; a missing resource is no error.
        /// </summary>
        public static void LoadPackageResource(string resourceName)
        {
        }
    }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState
    {
        Off,
        On
    }
}
