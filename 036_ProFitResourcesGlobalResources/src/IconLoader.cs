/*
 * Loads a 16-pixel icon frame from ProFit.ico next to the executing assembly once, from the static
 * constructor, and exposes it as IconImageSource. The property stays null if the file does not
 * exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ProFit.Resources.GlobalResources;

public static class IconLoader
{
    public static ImageSource IconImageSource { get; private set; }

    static IconLoader()
    {
        Initialize();
    }

    private static void Initialize()
    {
        var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        var iconPath = Path.Combine(exeDir, "ProFit.ico");

        if (File.Exists(iconPath))
        {
            IconImageSource = Get16x16BitmapFrame(iconPath);
        }
    }

    private static BitmapFrame Get16x16BitmapFrame(string iconPath)
    {
        var decoder = BitmapDecoder.Create(new Uri(iconPath), BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);

        // FirstOrDefault takes the first 16-pixel-wide frame when the icon holds several.
        var bf16 = decoder.Frames.FirstOrDefault(f => f.Width == 16);

        // Without a 16-wide frame, the narrowest frame is used; First throws if the decoder yields
        // no frames.
        bf16 ??= decoder.Frames.OrderBy(f => f.Width).First();

        return bf16;
    }
}
