/*
 * Implements ISessionDataHelper by passing the filter directly to
 * OfficeSystemUtil.GetSessionItems.
 */
using System.Collections.Generic;

namespace ProFit.Application.MVC
{
   public class SessionDataHelper : ISessionDataHelper
   {
      public IEnumerable<ISessionData> GetSessionItems(FilterItem filter)
      {
         return OfficeSystemUtil.GetSessionItems(filter);
      }
   }
}
