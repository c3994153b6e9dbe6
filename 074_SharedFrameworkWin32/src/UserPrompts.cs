/*
 * Wraps Windows Forms common dialogs and message boxes behind IUserPrompts, so callers receive a
 * user's choice through a callback instead of handling dialogs themselves. A callback runs only
 * when its dialog closes with OK. A settable static instance lets code share one object or assign
 * another.
 */
namespace Shared.Framework.Win32
{
    using System.Drawing;
    using System.Windows.Forms;
    using Shared.Framework.MVVM;
    using DialogResult = System.Windows.Forms.DialogResult;

    public class UserPrompts : IUserPrompts
    {
        /// <summary>
        /// Created when the type is first used; Instance returns whatever was assigned last.
        /// </summary>
        private static UserPrompts instance = new UserPrompts();
        public static UserPrompts Instance
        {
            get
            {
                return instance;
            }

            set
            {
                instance = value;
            }
        }

        /// <summary>The types of help that can be displayed</summary>
        public enum HelpType
        {
            MainHelp,
            Calibration,
        }

        public void PromptUserToSelectColor(Color color, System.Action<Color> SelectColor)
        {
            using (var dialog = new ColorDialog()
            {
                Color = color,
            })
            {
                // The callback does not run on cancel, so the caller's existing color stays as it
                // was.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SelectColor(dialog.Color);
                }
            }
        }

        public void PromptUserToSelectDirectory(string path, System.Action<string> SelectPath)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SelectPath(dialog.SelectedPath);
                }
            }
        }

        /// <summary>
        /// Each null argument leaves that dialog property at its default. For example, a null
        /// filter applies no file type filter.
        /// </summary>
        public void PromptUserToSelectFile(string fileName, string? directory, string? filter, string? defaultExtension, System.Action<string> SelectPath)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (directory != null)
                {
                    dialog.InitialDirectory = directory;
                }

                if (filter != null)
                {
                    dialog.Filter = filter;
                }

                if (fileName != null)
                {
                    dialog.FileName = fileName;
                }

                if (defaultExtension != null)
                {
                    dialog.DefaultExt = defaultExtension;
                }

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The callback receives the full path of the chosen file.
                    SelectPath(dialog.FileName);
                }
            }
        }

        public void ShowMessage(string message, string title)
        {
            // Shows a modal box with an OK button, and the returned result is discarded.
            _ = MessageBox.Show(message, title);
        }

        public void ShowMessage(string message)
        {
            _ = MessageBox.Show(message);
        }
    }
}
