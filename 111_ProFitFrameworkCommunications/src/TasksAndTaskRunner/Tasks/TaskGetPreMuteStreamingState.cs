/*
 * Reads the microphone, ASHA, LEA and LE Audio volume states of one side in a single batched
 * command execution. It returns their levels as a named tuple.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public class TaskGetPreMuteStreamingState : CommunicationsTask<(byte MicLevel, byte AshaLevel, byte LeaLevel, byte LeAudioLevel)>
  {
    public TaskGetPreMuteStreamingState(Side side) : base(side)
    {
    }

    public override bool IsWriteTask => false;

    protected override async Task<(byte MicLevel, byte AshaLevel, byte LeaLevel, byte LeAudioLevel)> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default)
    {
      var piccoloProtocol = taskDataProvider.GetPiccoloProtocol(Side);
      var pc = piccoloProtocol.Services.Programming;
      var ch = piccoloProtocol.GetComponent<PRINOZO.FCP.Protocols.Piccolo.IPiccoloCommandProcessor>();

      var microphoneVolumeCommand = pc.Device.UserInterface.GetMicrophoneVolumeStateV1.CreateCommand();
      var ashaVolumeCommand = pc.Device.UserInterface.GetAshaStreamingVolumeStateV1.CreateCommand();
      var leaVolumeCommand = pc.Device.UserInterface.GetLeaStreamingVolumeStateV1.CreateCommand();
      var leAudioVolumeCommand = pc.Device.UserInterface.GetLeAudioStreamingVolumeStateV1.CreateCommand();

      // The four commands go to the command processor in one call, and the responses come back
      // typed as Item1 to Item4 in the same order.
      var responses = await ch.ExecuteCommandsAsync(
        microphoneVolumeCommand, ashaVolumeCommand, leaVolumeCommand, leAudioVolumeCommand,
        cancellationToken).ConfigureAwait(false);

      // The tuple order must match the command order above; swapping either one mixes up the
      // levels.
      return (responses.Item1.Level, responses.Item2.Level, responses.Item3.Level, responses.Item4.Level);
    }
  }
}
