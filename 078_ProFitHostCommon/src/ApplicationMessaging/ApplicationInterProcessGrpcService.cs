/*
 * Receives startup arguments sent by another process over gRPC, hands their argument fields to the
 * injected application message handler, and answers each call with an empty NullReply once the
 * handler returns.
 */
using Grpc.Core;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using ProFit.Host.Common.Interfaces;
using ProFit.RemoteProgramming.InterProcessService;
using System.Threading.Tasks;

namespace ProFit.Host.Common.ApplicationMessaging;

public class ApplicationInterProcessGrpcService : InterProcessGrpcService.InterProcessGrpcServiceBase
{
    private readonly IApplicationMessageHandler _applicationMessageHandler;


	public ApplicationInterProcessGrpcService(IApplicationMessageHandler applicationMessageHandler)
	{
		_applicationMessageHandler = applicationMessageHandler.ThrowIfNull(nameof(applicationMessageHandler));
	}


    public override Task<NullReply> SendMessage(StartupArgs startupArgs, ServerCallContext context)
    {
        // The handler runs synchronously on the call, so the caller gets its reply only after the
        // handler returns.
        _applicationMessageHandler.HandleMessages(startupArgs.ArgumentFields);

        // Nothing here awaits, so an already completed task carries the reply.
        return Task.FromResult(new NullReply());
    }
}
