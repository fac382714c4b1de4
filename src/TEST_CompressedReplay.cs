/*
 * Builds a synthetic list of input packets, encodes a start request, compresses both with
 * NetworkTools, reads the result back, and prints the packet count before and after. The first
 * block fills only p1 fields and the second only p2, so each half of the list varies just one
 * player.
 */
using System.Collections.Generic;
using System;
using BoplFixedMath;
using UnityEngine;

public class TEST_CompressedReplay : MonoBehaviour
{
	void Start()
	{
        // After both blocks the list holds 76 entries: indices 0-36 from the p1 block and 37-75
        // from the p2 block.
        var testReplay = new List<InputPacketQuad>();
        
        {
            // Sequence numbers run 1 to 4, and a packet identical to the fourth follows it, so the
            // list holds a repeated input.
            InputPacketQuad pq;
            pq = new InputPacketQuad();
            pq.p1.seqNumber = 1;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p1.seqNumber = 2;
            pq.p1.jump = true;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p1.seqNumber = 3;
            pq.p1.jump = false;
            pq.p1.joystickAngle = 12;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p1.seqNumber = 4;
            pq.p1.ab1 = true;
            pq.p1.ab2 = true;
            pq.p1.ab3 = true;
            pq.p1.w = true;
            pq.p1.a = true;
            pq.p1.s = true;
            pq.p1.d = true;
            pq.p1.joystickAngle = 12;
            pq.p1.jump = false;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p1.seqNumber = 4;
            pq.p1.ab1 = true;
            pq.p1.ab2 = true;
            pq.p1.ab3 = true;
            pq.p1.w = true;
            pq.p1.a = true;
            pq.p1.s = true;
            pq.p1.d = true;
            pq.p1.joystickAngle = 12;
            pq.p1.jump = false;
            testReplay.Add(pq);

            // Adds 32 blank packets at indices 5-36 with seqNumber 5-36, so here seqNumber equals
            // the index.
            for (uint i = 0; i < 32; i++) {
                pq = new InputPacketQuad();
                pq.p1.seqNumber = 5 + i;
                testReplay.Add(pq);
            }
            
            // Index 32 is one of those blank packets (seqNumber 32); it is read into pq, edited
            // and written back to the same index.
            pq = testReplay[32];
            pq.p1.jump = true;
            pq.p1.d = true;
            pq.p1.joystickAngle = 2;
            testReplay[32] = pq;
            
            pq = testReplay[33];
            pq.p1.jump = false;
            pq.p1.d = true;
            pq.p1.a = true;
            testReplay[33] = pq;
        }

        {
            // p2 sequence numbers go 1, 2, 3, 3, 3, 0, 0, so repeated and zero sequence numbers
            // appear alongside the jump and angle changes.
            InputPacketQuad pq;
            pq = new InputPacketQuad();
            pq.p2.seqNumber = 1;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p2.seqNumber = 2;
            pq.p2.jump = true;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p2.seqNumber = 3;
            pq.p2.jump = false;
            pq.p2.joystickAngle = 12;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p2.seqNumber = 3;
            pq.p2.jump = false;
            pq.p2.joystickAngle = 12;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p2.seqNumber = 3;
            pq.p2.jump = false;
            pq.p2.joystickAngle = 12;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p2.seqNumber = 0;
            pq.p2.jump = true;
            pq.p2.joystickAngle = 0;
            testReplay.Add(pq);

            pq = new InputPacketQuad();
            pq.p2.seqNumber = 0;
            pq.p2.jump = true;
            pq.p2.joystickAngle = 0;
            testReplay.Add(pq);

            // These 32 blank packets sit at indices 44-75 and again carry seqNumber 5-36.
            for (uint i = 0; i < 32; i++) {
                pq = new InputPacketQuad();
                pq.p2.seqNumber = 5 + i;
                testReplay.Add(pq);
            }
            
            // Indices 32 and 33 lie in the first block, so these edits set p2 on packets whose p1
            // was already edited above.
            pq = testReplay[32];
            pq.p2.jump = false;
            pq.p2.d = true;
            pq.p2.a = true;
            testReplay[32] = pq;
            
            pq = testReplay[33];
            pq.p2.jump = true;
            pq.p2.d = true;
            pq.p2.a = true;
            pq.p2.joystickAngle = 2;
            testReplay[33] = pq;
        }

        // Start request for level 1, sequence 0, with one player whose p1_id is 12.
        StartRequestPacket sreq = new StartRequestPacket();
        sreq.currentLevel = 1;
        sreq.seqNum = 0;
        sreq.nrOfPlayers = 1;
        sreq.p1_id = 12;

        // EncodeStartRequest writes into this 105-byte buffer by ref, and the buffer is then
        // serialized with the replay.
        byte[] startData = new byte[105];
        NetworkTools.EncodeStartRequest(ref startData, sreq);
        
        var compressed = NetworkTools.SerializeReplay_compressed(testReplay, startData);
        MonoBehaviour.print("TEST: compressed a test replay of size: " + testReplay.Count);
        
        
        StartRequestPacket sreq_2;
        // The decoded packets are copied into a new list, and the decoded start request comes back
        // through sreq_2.
        var deCompressed = new List<InputPacketQuad>(NetworkTools.ReadCompressedReplay(compressed, out sreq_2));
        MonoBehaviour.print("TEST: deCompressed a test replay of size" + deCompressed.Count);

        for (int i = 0; i < testReplay.Count; i++) {
        }
    }
}
