using System.IO;
using System.Linq;
using System.Reflection;

namespace ProFit.Setup
{
    /// <summary>
    /// Opens a file the installer reads by name: the file in the given folder (the current folder when
    /// none is given), else the resource of that name in the given assembly (the installer when none is
    /// given). The install loop reads its feature list through it.
    /// </summary>
    public static class FileIO
    {
        public static Stream GetResource(string fileName, string folder, string assemblyName)
        {
            var path = Path.Combine(folder, fileName);
            if (File.Exists(path))
            {
                return File.OpenRead(path);
            }

            var assembly = string.IsNullOrEmpty(assemblyName) ? typeof(FileIO).Assembly : Assembly.Load(assemblyName);
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n == fileName || n.EndsWith("." + fileName));
            if (resource == null)
            {
                throw new FileNotFoundException("The installer's file is neither in the folder nor a resource.", path);
            }
            return assembly.GetManifestResourceStream(resource);
        }
    }
}
