/*
 * Retrieve returns its argument unchanged, and the private builder method always returns an empty
 * string.
 */
using System.Text;

namespace ProFit.Setup.InstallProcess
{
    public class CustomCommandLine
    {
        public string Retrieve(string value)
        {
            return value;
        }

        private string GetManufacturesCommandLine()
        {
            var sb = new StringBuilder();
            return sb.ToString();
        }

        
    }
}
