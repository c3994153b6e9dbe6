namespace ModuleApiProxyLib
{
    /// <summary>
    /// This class is a placeholder for the settings for the Module API Proxy Library
    /// </summary>
    public class ModuleApiLibSettings
    {
        /// <summary>
        /// This is a subfolder that the Module API Proxy Library expects to find in the same folder as the Module executable.
        /// </summary>
        public string ProxySubFolderName { get; set; } = string.Empty;

        /// <summary>
        /// This time is used to measure hoe long the library will wait to successfully establish a 
        /// Websocket connection to the Noah Module Server.  It will keep attdmpting to do so until this time elapses.
        /// </summary>
        public int MaxStartupRetryTimeInSeconds { get; set; } = 60;
    }
}
