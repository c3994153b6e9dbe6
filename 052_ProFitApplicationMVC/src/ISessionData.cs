/*
 * Declares filter delegates for office-system items, one of which also gets the connected right
 * and left instruments. It also declares the listed session-data shape and a helper that returns
 * the session items passing a filter.
 */
using System;
using System.Collections.Generic;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;

namespace ProFit.Application.MVC
{
   public delegate bool FilterItem(IOfficeSystemItem item);
   public delegate bool FilterItemWithConnectedInstruments(IOfficeSystemItem item, ICheckHearingAidCompatibility rightAid, ICheckHearingAidCompatibility leftAid);

   public interface ISessionData
   {
      object     OfficeSystemObject { get; }
      DateTime   CreateDate { get; }
      string     FullDescription { get; }
      FittingSide Side { get; }
   }

   public interface ISessionDataHelper
   {
      IEnumerable<ISessionData> GetSessionItems(FilterItem filter);
   }
}
