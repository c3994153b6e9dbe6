/*
 * Receives startup arguments sent by another process over gRPC, copies them into a plain string
 * array and passes them to the command-line logic that opens the matching dialog, then answers
 * with an empty reply.
 */
using System.Threading.Tasks;
using Grpc.Core;
using ProFit.RemoteProgramming.InterProcessService;

using Google.Protobuf.Collections;

namespace ProFitUpdater.SystemTray
{
    /// <summary>
    /// Grpc server running in SystemTray to process startup arguments.
    /// </summary>
    public class InterProcessGrpcServer : InterProcessGrpcService.InterProcessGrpcServiceBase
    {
        public override Task<NullReply> SendMessage(StartupArgs request, Grpc.Core.ServerCallContext context)
        {
            var args = request.ArgumentFields;
            // The empty reply is only created after this call returns.
            CommandLineLogic.ProcessStartupArgsAndOpenAppropriateDialog(ConvertToArray(args));
            return Task.FromResult(new NullReply());
        }

        private static string[] ConvertToArray(RepeatedField<string> elements)
        {
            // The array is sized from Count and filled in field order, so an empty field yields an
            // empty array.
            var arrayOfElements = new string[elements.Count];
            int i = 0;
            foreach (var element in elements)
            {
                arrayOfElements[i] = element;
                i++;
            }

            return arrayOfElements;
        }
    }
}
