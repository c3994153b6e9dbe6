/*
 * Scans for real-ear tools. The ScanComplete callback receives the provider and the tools it
 * found.
 */
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	public interface IRemToolProvider
	{
        Action<IRemToolProvider, IEnumerable<RemTool>> ScanComplete { get; set; } 
		void StartScan();

		void Stop();
	}
}
