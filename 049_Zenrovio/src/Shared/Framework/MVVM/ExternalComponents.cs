/*
 * A global, settable prompts implementation lets shared code request directories, files and colors
 * and show messages.
 */
using System;
using System.Drawing;

namespace Shared.Framework.MVVM;

public static class ExternalComponents
{
    /// <summary>
    /// Starts null; assign it before any prompt call.
    /// </summary>
    public static IUserPrompts UserPrompts { get; set; }
}

public interface IUserPrompts
{
    void PromptUserToSelectDirectory(string path, Action<string> SelectPath);
    void PromptUserToSelectFile(string fileName, string directory, string filter, string defaultExtension, Action<string> SelectPath);
    void PromptUserToSelectColor(Color color, Action<Color> SelectColor);
    void ShowMessage(string message, string title);
    void ShowMessage(string message);
}
