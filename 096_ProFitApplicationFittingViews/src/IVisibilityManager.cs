/*
 * A disposable manager whose rules and visibility are refreshed separately.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IVisibilityManager : IDisposable
	{
		void RefreshRules();
		void RefreshVisibility();
	}
}
