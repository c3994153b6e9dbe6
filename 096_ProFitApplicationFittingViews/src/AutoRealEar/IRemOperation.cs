/*
 * Base contract for real-ear operations. Start, Stop and Reset drive the operation, and
 * StatusUpdated and StateUpdated report changes to Status and State. Error and AssetPath expose
 * further results.
 */
using System;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	public interface IRemOperation : IDisposable
	{
		RemOperationType Operation { get; }

		string Status { get; }

		event RemOperationEventHandler StatusUpdated;

		RemOperationState State { get; }

		RemToolError Error { get; }

		string AssetPath { get; }

		event RemOperationEventHandler StateUpdated;

		bool CanStop { get; }

		void Reset();
		
		void Start();

		void Stop();
	}

	public delegate void RemOperationEventHandler(IRemOperation operation);
}
