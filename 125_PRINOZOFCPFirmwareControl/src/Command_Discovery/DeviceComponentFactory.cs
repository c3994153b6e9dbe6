using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Globalization;
using System.Text;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    /// <summary>
    /// Base factory for creation of <see cref="IDeviceContext"/>-linked entities.
    /// </summary>
    public abstract class DeviceComponentFactory : ComponentFactory<IDeviceContext>
    {
        /// <summary>
        /// Appends a message saying the command is not going to be supported in a given context because the command is missing.
        /// </summary>
        /// <param name="logMessage">Where to append the message.</param>
        /// <param name="componentContainer">The context in which we are checking if this instance is supported.</param>
        /// <param name="requiredCommandTypes">The command being checked for.</param>
        protected void AppendInfoIfMissingCommands(StringBuilder logMessage, IComponentContainer componentContainer, params Type[] requiredCommandTypes)
        {
            // The second argument true is passed to every support check for the command types.
            AppendInfoIfMissing(logMessage, commandType => componentContainer.IsComponentSupported(commandType, true), "command", GetType().Name, requiredCommandTypes);
        }

        /// <summary>
        /// Appends a message saying the component is not going to be supported because a required parameter is missing.
        /// </summary>
        protected void AppendInfoIfMissingParameters(StringBuilder logMessage, IContainsParameterName availableParameters, params ParameterIdentifier[] requiredParameters)
        {
            AppendInfoIfMissing(logMessage, availableParameters.Contains, "parameter", GetType().Name, requiredParameters);
        }

        /// <summary>
        /// Appends a message saying the command is not going to be supported in a given context because the command is missing.
        /// </summary>
        /// <param name="logMessage">Where to append the message.</param>
        /// <param name="componentContainer">The context in which we are checking if this instance is supported.</param>
        protected void AppendInfoIfMissingComponent<TComponent>(StringBuilder logMessage, IComponentAvailability componentContainer)
            where TComponent : class
        {
            // The lambda ignores its argument and checks TComponent, which is also the one listed
            // element. The element kind is logged as "command" even though a component is checked.
            AppendInfoIfMissing(logMessage, commandType => componentContainer.Contains<TComponent>(), "command", GetType().Name, typeof (TComponent));
        }

        /// <summary>
        /// Determines if elements exist and if they do not, appends information to the log message.
        /// </summary>
        /// <param name="logMessage">Where to append the message for non-existent elements.</param>
        /// <param name="checkForExistence">Function which checks for existence.</param>
        /// <param name="elementName">Kind of elements being checked.</param>
        /// <param name="factoryName">Factory checking for elements.</param>
        /// <param name="requiredElements">The elements being checked for.</param>
        public static void AppendInfoIfMissing<T>(StringBuilder logMessage, Func<T, bool> checkForExistence, string elementName, string factoryName, params T[] requiredElements)
        {
            // The log message is checked for null before any element is checked.
            if (logMessage == null)
            {
                throw new ArgumentNullException(nameof(logMessage));
            }

            // Ensures the header line appears once, just before the first missing element. Nothing
            // is appended when all elements exist or the list is empty.
            bool isGoodMessage = true;

            foreach (var element in requiredElements)
            {
                if (!checkForExistence(element))
                {
                    if (isGoodMessage)
                    {
                        isGoodMessage = false;
                        // Invariant culture keeps the message the same under any locale, for
                        // example "XFactory is not supported because the following command(s) are
                        // missing:".
                        logMessage.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} is not supported because the following {1}(s) are missing:", factoryName, elementName));
                    }

                    logMessage.AppendLine(element.ToString());
                }
            }
        }
    }
}
