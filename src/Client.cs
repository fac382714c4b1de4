/*
 * Tracks one remote peer of a Steam match. It sends input, ack and checksum messages over that
 * peer's connection. In ProcessNetworkPackets it drains three concurrent queues that other code
 * fills with the peer's input updates, checksums and acks. Each input update carries several
 * frames of button bitmasks and joystick angles, which UpdateInputHistory expands into one
 * InputPacket per frame; updates that arrive too far ahead are buffered and replayed once the gap
 * closes. Acks measure round trips against the caller's sent-input history, and CheckForDesyncs
 * throws on the first frame whose local and peer checksums differ.
 */
using UnityEngine;
using Steamworks;
using System;
using Steamworks.Data;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Linq;
using Unity.Mathematics;

public class Client
{ 
    int playerId;
    public int PlayerId
    {
        get { return playerId; }
    }
    /// <summary>
    /// These queues are drained in full by each ProcessNetworkPackets call; the concurrent type
    /// allows other threads to enqueue while this class dequeues.
    /// </summary>
    public ConcurrentQueue<TimedAck> receivedAckQueue;
    public ConcurrentQueue<InputPacketUpdate> receivedPackets;
    public ConcurrentQueue<ChecksumPacket> checksumPacketQueue;
    public bool HasReceivedSyncAck;
    public bool HasSentSyncAck;
    public float inputReceivedTimeStamp;
    public double ping;
    public double HighestPing;

    public SteamId Id { get; }

    Connection connection;
    public SteamConnection steamConnection;

    /// <summary>
    /// Highest ack sequence number accepted so far; acks at or below it are ignored.
    /// </summary>
    public uint AcksReceived;
    public uint InputPacketsReceived;
    /// <summary>
    /// Reused for every ack and checksum send rather than allocating a new array per message.
    /// </summary>
    byte[] ackBuffer = new byte[6];
    byte[] checksumBuffer = new byte[14];
    byte[] uintConversionArray = new byte[4];

    /// <summary>
    /// Per-frame peer inputs appended in sequence order by UpdateInputHistory.
    /// </summary>
    public Queue<InputPacket> inputHistory;

    /// <summary>
    /// Updates too far ahead of inputHistoryHeadSeqNum, kept until FillHistoryWithOutOfOrderUpdates
    /// can apply them.
    /// </summary>
    List<InputPacketUpdate> OutOfOrderUpdates = new List<InputPacketUpdate>(32);
    public uint InputUpdatesReceived;
    /// <summary>
    /// Sequence number of the last frame appended to inputHistory; it starts at 0, so an update
    /// with sequence 1 is exactly one frame ahead.
    /// </summary>
    uint inputHistoryHeadSeqNum;

    public float latestTimePassedReceived;
    public bool newTimePassed = false;

    public uint AckPacketsReceived;

    /// <summary>
    /// Peer checksums for the current Host.level, waiting for a localChecksums entry with the same
    /// sequence number.
    /// </summary>
    List<ChecksumPacket> receivedCheckSumPackets = new List<ChecksumPacket>(256);
    public List<ChecksumPacket> localChecksums = new List<ChecksumPacket>(256);
    public Dictionary<uint, string> serializedStates = new Dictionary<uint, string>();

    /// <summary>
    /// Smoothed one-way latency in milliseconds, taken as half the round trip; 0 means no sample
    /// has seeded it yet.
    /// </summary>
    public double lagEstimateMillis;
    public double lagstandardDeviation;
    /// <summary>
    /// Each new sample contributes 5% to the averages.
    /// </summary>
    const double rollingAverageWeight = .05f;

    /// <summary>
    /// Rebuilds a client for the same peer and connection, keeping ping and lag statistics but
    /// starting with empty queues, empty history and sync flags and counters reset.
    /// </summary>
    public Client(Client oldClient)
    {
        playerId = oldClient.playerId;
        steamConnection = oldClient.steamConnection;
        connection = oldClient.steamConnection.Connection;
        Id = oldClient.Id;
        receivedPackets = new ConcurrentQueue<InputPacketUpdate>();
        receivedAckQueue = new ConcurrentQueue<TimedAck>();

        checksumPacketQueue = new ConcurrentQueue<ChecksumPacket>();

        inputHistory = new Queue<InputPacket>(128);
        HasReceivedSyncAck = false;
        HasSentSyncAck = false;
        AcksReceived = 0;
        inputReceivedTimeStamp = 0;
        ping = oldClient.ping;
        HighestPing = oldClient.HighestPing;

        lagstandardDeviation = oldClient.lagstandardDeviation;
        lagEstimateMillis = oldClient.lagEstimateMillis;
    }

    public Client(int playerId, SteamConnection connection)
    {
        this.playerId = playerId;
        steamConnection = connection;
        this.connection = connection.Connection;
        Id = connection.id;
        receivedPackets = new ConcurrentQueue<InputPacketUpdate>();
        receivedAckQueue = new ConcurrentQueue<TimedAck>();

        checksumPacketQueue = new ConcurrentQueue<ChecksumPacket>();

        inputHistory = new Queue<InputPacket>(128);
        HasReceivedSyncAck = false;
        HasSentSyncAck = false;
        AcksReceived = 0;
        inputReceivedTimeStamp = 0;
        // -1 until the first ack produces a round-trip measurement.
        ping = -1;
        HighestPing = -1;
    }

    /// <summary>
    /// Sends immediately unless an artificial delay is requested, in which case the send runs later
    /// on a thread-pool task.
    /// </summary>
    public void SendPacket(byte[] data, int ExtraInputDelayMillis, int ExtraRandomInputDelay, SendType sendType)
    {
        if (ExtraInputDelayMillis > 0 || ExtraRandomInputDelay > 0)
        {
            // Adds up to ExtraRandomInputDelay ms, truncated; e.g. 20 ms base, 10 ms random and
            // Random.value 0.57 give a 25 ms wait.
            var randomBonus = (int)(Random.value * ExtraRandomInputDelay);
            // The delayed send uses its own copy, so later changes the caller makes to data do not
            // alter the message; with random delays, messages may leave in a different order than
            // they were queued.
            var dataCopy = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                dataCopy[i] = data[i];
            }

            Task.Run(async () =>
            {
                await Task.Delay(ExtraInputDelayMillis + randomBonus);
                connection.SendMessage(dataCopy, sendType);
            });
        }
        else
        {
            connection.SendMessage(data, sendType);
        }
    }
    void SendAck(uint seqNum, byte localPlayerId)
    {
        // The ack carries the current Host.level, and the receiving side drops acks from other
        // levels.
        NetworkTools.EncodeAckForNetwork(ref ackBuffer, new Ack() { seqNumber = seqNum, playerId = localPlayerId, level = Host.level});
        connection.SendMessage(ackBuffer, SendType.NoNagle);
    }
    public void SendChecksum(uint seqNum, byte level , ulong checksum, byte localPlayerId)
    {
        NetworkTools.EncodeCheckSum(ref checksumBuffer, seqNum, level, checksum, localPlayerId);
        connection.SendMessage(checksumBuffer, SendType.Unreliable);
    }
    /// <summary>
    /// Within this method the inputHistory parameter shadows the field of the same name: the ack
    /// loop below searches the caller's sent packets and their send times, not the received queue.
    /// </summary>
    public void ProcessNetworkPackets(float unscaledCurrentTime, TimedInputPacket[] inputHistory, bool adaptiveInputDelayBuffer, byte localPlayerId )
    {
        // Local to this call, so several sync packets in one drain produce a single ack 0.
        bool isFirstSyncPacket = false;
        while (!receivedPackets.IsEmpty)
        {
            if (receivedPackets.TryDequeue(out InputPacketUpdate newUpdate))
            {
                inputReceivedTimeStamp = unscaledCurrentTime;

                if (newUpdate.seqNumber != 0)
                {
                    InputUpdatesReceived++;
                }

                //input sync packet
                if (newUpdate.seqNumber == 0)
                {
                    if (isFirstSyncPacket is false)
                    {
                        SendAck(0, localPlayerId);
                        isFirstSyncPacket = true;
                        HasSentSyncAck = true;
                    }
                    continue;
                }
                //discard updates we abandoned
                if (newUpdate.seqNumber <= InputPacketsReceived)
                {
                    continue;
                }

                var outOfOrder = UpdateInputHistory(newUpdate);
                // Recorded even when the update itself ends up buffered.
                latestTimePassedReceived = newUpdate.timePassed;
                newTimePassed = true;
                //this update is too far ahead of our history, keep it for later
                if (outOfOrder)
                {
                    if (!IsUpdateBuffered(newUpdate.seqNumber))
                    {
                        OutOfOrderUpdates.Add(newUpdate);
                    }
                    continue;
                }
                InputPacketsReceived = newUpdate.seqNumber;
                // Applying this update moved the history head, which may let buffered updates
                // apply now.
                FillHistoryWithOutOfOrderUpdates();
            }
            else 
            {
                Debug.LogError("couldnt dequeue a network packet for some reason");
            }
        }
        while (!checksumPacketQueue.IsEmpty)
        {
              // Checksums from other levels are dropped.
              if (checksumPacketQueue.TryDequeue(out var checkSum) && checkSum.level == Host.level)
              {
                   receivedCheckSumPackets.Add(checkSum);
              }
        }
        while (!receivedAckQueue.IsEmpty)
        {
            if (receivedAckQueue.TryDequeue(out TimedAck timedAck))
            {
                if (timedAck.level != Host.level) continue;

                if (timedAck.seqNumber != 0)
                {
                    AckPacketsReceived++;
                }

                //input sync packet
                if (timedAck.seqNumber == 0)
                {
                    // Any ack 0 completes the sync; AcksReceived moves from 0 to 1, so only later
                    // acks above 1 are counted.
                    HasReceivedSyncAck = true;
                    if (AcksReceived == 0) 
                    {
                        AcksReceived = 1;
                    }
                    continue;
                }
                //this is a packet we have already received presumably, also ignore
                if (timedAck.seqNumber <= AcksReceived)
                {
                    continue;
                }

                AcksReceived = timedAck.seqNumber;

                //update ping
                for (int i = 0; i < inputHistory.Length; i++)
                {
                    if (timedAck.seqNumber == inputHistory[i].input.seqNumber)
                    {
                        // TicksToMillis treats ticks as 100 ns units; only the first sent packet
                        // with a matching sequence number is used.
                        var ticksDif = timedAck.TimeOfArrivalTicks - inputHistory[i].TimeSentTicks;
                        double diffMillis = TicksToMillis(ticksDif);

                        double HighEndGamingPingMillis = 1024;
                        double LowEndGamingPingMillis = 256;

                        // The threshold is eight deviations, clamped to 256..1024 ms; e.g. a
                        // deviation of 10 gives 80, raised to 256, and 200 gives 1600, capped at
                        // 1024.
                        double outlierThreshold = lagstandardDeviation * 8;
                        outlierThreshold = System.Math.Min(outlierThreshold, HighEndGamingPingMillis);
                        outlierThreshold = System.Math.Max(outlierThreshold, LowEndGamingPingMillis);

                        if (diffMillis > outlierThreshold && lagEstimateMillis != 0)
                        {
                            // An outlier round trip is replaced rather than dropped; e.g. with an
                            // estimate of 40 and a deviation of 10, a 500 ms sample becomes 80 +
                            // 80 = 160 ms.
                            diffMillis = lagEstimateMillis * 2 + System.Math.Max(8 * lagstandardDeviation, 1);
                        }

                        ping = diffMillis;

                        var latencyMillis = diffMillis * .5;
                        // The first sample seeds the estimate directly and leaves the deviation
                        // unchanged; a sample of 0 leaves it unseeded.
                        if (lagEstimateMillis == 0)
                        {
                            lagEstimateMillis = latencyMillis;
                            break;
                        }
                        // Example: an estimate of 40 and a sample of 60 give 41; the deviation
                        // update then uses |60 − 41| = 19, so a deviation of 10 becomes 10.45.
                        lagEstimateMillis = (1 - rollingAverageWeight) * lagEstimateMillis + rollingAverageWeight * (latencyMillis);
                        lagstandardDeviation = (1 - rollingAverageWeight) * lagstandardDeviation + rollingAverageWeight * (math.abs(latencyMillis - lagEstimateMillis));

                        break;
                    }
                }
            }
            else
            {
                Debug.LogError("couldnt dequeue an ack for some reason");
            }
        }
    }
    static double TicksToMillis(long ticks)
    {
        return ticks / 10000.0;
    }
    /// <summary>
    /// Linear scan that keeps duplicate sequence numbers out of OutOfOrderUpdates.
    /// </summary>
    bool IsUpdateBuffered(uint seqNumber)
    {
        for (int i = 0; i < OutOfOrderUpdates.Count; i++)
        {
            if (OutOfOrderUpdates[i].seqNumber == seqNumber)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Applies at most one buffered update per scan, then rescans from the start, because the list
    /// indices and the history head have both changed.
    /// </summary>
    void FillHistoryWithOutOfOrderUpdates()
    {
        //update inputHistory with any out of order updates we have received
        for (int i = 0; i < OutOfOrderUpdates.Count; i++)
        {
            var update = OutOfOrderUpdates[i];
            // A buffered update at or behind the head yields a diff of 0 or less and returns false
            // without adding frames, so stale entries are also removed here.
            var IsOutOfOrder = UpdateInputHistory(update);
            if (IsOutOfOrder is false)
            {
                OutOfOrderUpdates.RemoveAt(i);
                FillHistoryWithOutOfOrderUpdates();
                break;
            }
        }
    }
    //Compare our own checksums with the ones received from the other player
    public void CheckForDesyncs()
    {
        //Start from back to minimize the amount of compared checksums
        for (int i = localChecksums.Count - 1; i >= 0; i--)
        {            
            // Each local checksum is paired with at most one received checksum; unpaired entries
            // stay in their lists for a later call.
            for (int j = receivedCheckSumPackets.Count - 1; j >= 0; j--)
            {     
                 if (localChecksums[i].seqNumber == receivedCheckSumPackets[j].seqNumber)
                 {
                    if (localChecksums[i].checkSum != receivedCheckSumPackets[j].checkSum)
                    { 
                        // Logs the local serialized state for the mismatching frame before
                        // throwing.
                        Debug.Log(serializedStates[localChecksums[i].seqNumber]);
                        throw new Exception("desync detected on frame " + localChecksums[i].seqNumber + ", checkSums: p1= " + localChecksums[i].checkSum +", p" + playerId + "= " + receivedCheckSumPackets[j].checkSum);
                    }
                    else
                    {
                        if (serializedStates.ContainsKey(localChecksums[i].seqNumber))
                        {
                            serializedStates.Remove(localChecksums[i].seqNumber);
                        }

                        // Iterating backwards keeps the remaining indices valid after RemoveAt.
                        localChecksums.RemoveAt(i);
                        receivedCheckSumPackets.RemoveAt(j);
                    }

                        break;
                 }
            }
        }
    }
    /// <summary>
    /// Returns true when the update cannot be applied yet; otherwise it appends every frame between
    /// the head and update.seqNumber and returns false.
    /// </summary>
    bool UpdateInputHistory(InputPacketUpdate update)
    {
        var seqNumInputHistoryHead = inputHistoryHeadSeqNum - 0;
        // The uint subtraction wraps for older updates, and the int cast turns it negative; e.g.
        // head 10 and sequence 8 give −2, so no frames are added.
        var diff = (int)(update.seqNumber - seqNumInputHistoryHead);
        const int history_max = 32;

        // Caps the gap at 32 frames, which keeps the shift below within bits 0 to 31.
        if (diff > history_max)
        {
            return true;
        }

        //the update does not carry enough joystick angles to cover the gap yet, keep it for later
        if (diff > update.joystickAngle.Length)
        {
            return true;
        }

        // Bit i and joystickAngle[i] describe frame update.seqNumber − i; e.g. head 10 and
        // sequence 13 give diff 3, so i = 2, 1 and 0 fill frames 11, 12 and 13 in that order.
        for (int i = diff - 1; i >= 0; i--)
        {
            var frameBit = (uint)(1 << i);
            InputPacket newInput = default(InputPacket);

            newInput.jump = (update.jump & frameBit) > 0;
            newInput.ab1 = (update.ab1 & frameBit) > 0;
            newInput.ab2 = (update.ab2 & frameBit) > 0;
            newInput.ab3 = (update.ab3 & frameBit) > 0;
            newInput.select = (update.select & frameBit) > 0;
            newInput.start = (update.start & frameBit) > 0;
            newInput.w = (update.w & frameBit) > 0;
            newInput.a = (update.a & frameBit) > 0;
            newInput.s = (update.s & frameBit) > 0;
            newInput.d = (update.d & frameBit) > 0;

            newInput.joystickAngle = update.joystickAngle[i];
            newInput.targetDelayBufferSize = update.targetDelayBufferSize;

            newInput.seqNumber = (seqNumInputHistoryHead + 1);

            seqNumInputHistoryHead++;
            inputHistory.Enqueue(newInput);
            inputHistoryHeadSeqNum = newInput.seqNumber;

        }
        return false;
    }

}
