/*
 * Tracks RPC traffic: running byte and message counters, plus a record for each call kept in one
 * of two concurrent dictionaries keyed by RPC id. A sent or received request creates a record, and
 * the matching response later fills in its response size, timestamp and success flag. The success
 * and failure counts are worked out on each read by scanning those dictionaries. Everything can be
 * output as readable text or JSON, and Reset, which the constructor also runs, clears both
 * counters and records.
 */
using Telriria.Programmer.Core.RPC.Model;
using System.Text.Json.Serialization;
using Telriria.Programmer.Core.Log;
using System.Text.Json;
using System.Collections.Concurrent;

namespace Telriria.Programmer.Core.StatisticsCollector;

internal sealed class RpcStatisticsSource : IStatisticsSource
{
    /// <summary>
    /// Record for a single call; being a struct, an update must read a copy, change it and write it
    /// back into the dictionary.
    /// </summary>
    internal struct RpcStatistic
    {
        public string Name;
        public int RequestBytes;
        public int ResponseBytes;
        public DateTime RequestSentTimestamp;
        public DateTime ResponseReceivedTimestamp;
        public bool IsSuccess;

        /// <summary>
        /// Counts as completed only when both timestamps were set; an unset DateTime field stays at
        /// DateTime.MinValue.
        /// </summary>
        public bool IsValid() => RequestSentTimestamp != DateTime.MinValue && ResponseReceivedTimestamp != DateTime.MinValue;
        /// <summary>
        /// Checks only the request timestamp, which is filled in when the record is created.
        /// </summary>
        public bool IsValidReceived() => RequestSentTimestamp != DateTime.MinValue;
    }

    /// <summary>
    /// Requests this side sent, keyed by request.Id and completed by CollectReceivedRPCResponse.
    /// </summary>
    private ConcurrentDictionary<int, RpcStatistic> SentRPCStatistics;
    /// <summary>
    /// Requests the remote peer sent, keyed by request.Id and completed by CollectSentRPCResponse.
    /// </summary>
    private ConcurrentDictionary<int, RpcStatistic> ReceivedRPCStatistics;

    #region Network transfer statistics [SENT]
    /// <summary>
    /// The current amount of bytes received from the remote peer
    /// </summary>
    [JsonInclude]
    public ulong BytesReceived { get; private set; }

    /// <summary>
    /// The current amount of bytes sent to the remote peer
    /// </summary>
    [JsonInclude]
    public ulong BytesSent { get; private set; }
    #endregion


    #region RPC statistics [RECV]
    /// <summary>
    /// Total of requests sent to the remote peer
    /// </summary>
    [JsonInclude]
    public ulong RequestsSent { get; private set; }
    /// <summary>
    /// Total of successfully received requests to the remote peer RPC stack and processed
    /// </summary>
    [JsonInclude]
    public ulong RequestsReceived { get; private set; }
    /// <summary>
    /// Total of responses sent to reply to the remote peer
    /// </summary>
    [JsonInclude]
    public ulong ResponsesSent { get; private set; }
    /// <summary>
    /// Total of responses received as a response from the remote peer
    /// </summary>
    [JsonInclude]
    public ulong ResponsesReceived { get; private set; }
    /// <summary>
    /// Total count of RPC that ended in failure
    /// </summary>
    [JsonInclude]
    public ulong FailedRPCs { get; private set; }
    /// <summary>
    /// Total count of timedout RPCs
    /// </summary>
    [JsonInclude]
    public ulong TimedOutRPCs { get; private set; }
    /// <summary>
    /// Total count of requests that were ignored as the original respondee has timed out already
    /// </summary>
    [JsonInclude]
    public ulong DiscardedResponses { get; private set; }
    /// <summary>
    /// Total count of requests that were ignored as the remote peer has timed out already
    /// </summary>
    [JsonInclude]
    public ulong DiscardedRequests { get; private set; }

    public void IncreaseReceivedBytes(int bytes)
        => BytesReceived += (ulong)bytes;
    public void IncreaseSentBytes(int bytes)
        => BytesSent += (ulong)bytes;

    public void IncreaseFailedRPC() => FailedRPCs++;
    public void IncreaseTimedoutsRPC() => TimedOutRPCs++;
    public void IncreaseDiscardedRequests() => DiscardedRequests++;
    public void IncreaseDiscardedResponses() => DiscardedResponses++;

    public void IncreaseReceivedRequests() => RequestsReceived++;
    public void IncreaseSentResponses() => ResponsesSent++;

    #endregion

    #region RPC per request statistics
    public void CollectSentRPCRequest(RemoteProcedureCall request, int dataLen)
    {
        try
        {
            // TryAdd returns false for an id already present, so the first record for an id is
            // kept and later ones are dropped.
            SentRPCStatistics.TryAdd(
                request.Id,
                new()
                {
                    Name = request.Name,
                    RequestBytes = dataLen,
                    RequestSentTimestamp = request.Created.ToDateTime()
                }
                );
        }
        catch (Exception ex)
        {
            LogManager.InternalLogger.Error("Unhandled exception saving RPCStatistics", ex);
        }
        finally
        {
            // Runs whether or not storing the record succeeded, so the byte and request totals
            // count every call.
            IncreaseSentBytes(dataLen);
            RequestsSent++;
        }
    }

    public void CollectReceivedRPCResponse(RemoteProcedureCall response, int dataLen)
    {
        // The lock keeps the read-modify-write of the struct whole against other response updates
        // on this dictionary.
        lock (SentRPCStatistics)
        {
            // A response with no matching request returns here, so neither its bytes nor
            // ResponsesReceived are counted.
            if (!SentRPCStatistics.TryGetValue(response.Id, out var request)) return;
            request.ResponseBytes = dataLen;
            request.ResponseReceivedTimestamp = response.Created.ToDateTime();
            // Only a StatusCode of 0 is treated as success.
            request.IsSuccess = response.StatusCode == 0;
            // Writes the modified copy back; changing the local struct alone would leave the
            // stored record untouched.
            SentRPCStatistics[response.Id] = request;
        }

        IncreaseReceivedBytes(dataLen);
        ResponsesReceived++;
    }

    public void CollectReceivedRPCRequest(RemoteProcedureCall request, int dataLen)
    {


        try
        {
            ReceivedRPCStatistics.TryAdd(
                request.Id,
                new()
                {
                    Name = request.Name,
                    RequestBytes = dataLen,
                    RequestSentTimestamp = request.Created.ToDateTime()
                }
                );
        }
        catch (Exception ex)
        {
            LogManager.InternalLogger.Error("Unhandled exception saving RPCStatistics", ex);
        }
        finally
        {
            IncreaseReceivedBytes(dataLen);
            RequestsReceived++;
        }
    }


    public void CollectSentRPCResponse(RemoteProcedureCall response, int dataLen)
    {
        // Same locked copy-update-write-back as for received responses, applied to the
        // received-request records.
        lock (ReceivedRPCStatistics)
        {
            if (!ReceivedRPCStatistics.TryGetValue(response.Id, out var request)) return;
            request.ResponseBytes = dataLen;
            request.ResponseReceivedTimestamp = response.Created.ToDateTime();
            request.IsSuccess = response.StatusCode == 0;
            ReceivedRPCStatistics[response.Id] = request;
        }
        IncreaseSentBytes(dataLen);
        ResponsesSent++;
    }

    /// <summary>
    /// Each read scans the whole dictionary, and success here means a response arrived, whatever
    /// IsSuccess says; e.g. 3 sent records with 2 answered give 2 successful and 1 failed.
    /// </summary>
    public int SuccessfulSentRPCs { get => SentRPCStatistics.Where(r => r.Value.IsValid()).Count(); }
    public int SuccessfulReceivedRPCs { get => ReceivedRPCStatistics.Where(rpc => rpc.Value.IsValidReceived()).Count(); }
    public int FailedSentRPCs { get => SentRPCStatistics.Where(r => !r.Value.IsValid()).Count(); }
    public int FailedReceivedRPCs { get => ReceivedRPCStatistics.Where(rpc => !rpc.Value.IsValidReceived()).Count(); }


    #endregion

    /// <summary>
    /// The dictionaries must exist before Reset, which calls Clear on them.
    /// </summary>
    public RpcStatisticsSource()
    {
        SentRPCStatistics = new();
        ReceivedRPCStatistics = new();
        Reset();
    }

    public void Reset()
    {
        BytesReceived = 0;
        BytesSent = 0;

        RequestsSent = 0;
        RequestsReceived = 0;
        ResponsesSent = 0;
        ResponsesReceived = 0;
        TimedOutRPCs = 0;
        FailedRPCs = 0;
        DiscardedRequests = 0;
        DiscardedResponses = 0;

        SentRPCStatistics.Clear();
        ReceivedRPCStatistics.Clear();
    }




    /// <summary>
    /// Counters are updated as events are collected, so there is nothing to pull and a completed
    /// task is returned.
    /// </summary>
    public Task PullStatistics()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reading the four derived counts here scans the dictionaries again on every call.
    /// </summary>
    public string GetUserReadableStats()
    {
        return
            $"RPC Manager Statistics\n" +
            $"\tSent RPCs:\t\t{SuccessfulSentRPCs} Successful\t{FailedSentRPCs} Failed with error\n" +
            $"\tReceived RPCs:\t\t{SuccessfulReceivedRPCs} Successful\t{FailedReceivedRPCs} Failed with error\n" +
            $"\tErrored RPCs:\t\t{TimedOutRPCs} Timed out\t{FailedRPCs} Failed to send\n" +
            $"\tDiscarded:\t\t{DiscardedRequests} Requests\t{DiscardedResponses} Responses\n" +
            $"\tTotal Requests:\t\t{RequestsSent} Sent\t{RequestsReceived} Received\n" +
            $"\tTotal Responses:\t{ResponsesSent} Sent\t{ResponsesReceived} Received\n" +
            $"\tTotal Traffic:\t\t{BytesSent} Bytes Sent\t{BytesReceived} Bytes Received\n"
            ;
    }

    public string GetSerializedStats() => JsonSerializer.Serialize(this);

    /// <summary>
    /// Same data as a JsonElement; StatsCollector stores it under this class's name.
    /// </summary>
    public JsonElement GetRawSerializedStats() => JsonSerializationExtensions.JsonElementFromObject(this);
}
