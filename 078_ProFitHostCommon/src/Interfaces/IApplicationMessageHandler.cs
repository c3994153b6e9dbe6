/*
 * Callback contract that receives a batch of string messages to act on.
 */
using System.Collections.Generic;

namespace ProFit.Host.Common.Interfaces
{
    public interface IApplicationMessageHandler
    {
        void HandleMessages(IEnumerable<string> messages);
    }
}
