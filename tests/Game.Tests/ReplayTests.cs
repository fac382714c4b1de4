using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ReplayTests
{
	// Frames with every input of every player changing in its own rhythm, and the start request's header.
	static List<InputPacketQuad> Frames(int count)
	{
		List<InputPacketQuad> frames = new List<InputPacketQuad>();
		for (int f = 0; f < count; f++)
		{
			InputPacketQuad quad = new InputPacketQuad { p1 = Input(f, 1), p2 = Input(f, 2), p3 = Input(f, 3), p4 = Input(f, 4) };
			frames.Add(quad);
		}
		return frames;
	}

	static InputPacket Input(int f, int player)
	{
		int k = f + 7 * player;
		return new InputPacket
		{
			seqNumber = (uint)(f + 1),
			joystickAngle = (byte)(k * 37 % 256),
			jump = k % 2 == 0,
			ab1 = k % 3 == 0,
			ab2 = k % 5 == 0,
			ab3 = k % 7 == 0,
			start = k % 11 == 0,
			select = k % 13 == 0,
			w = k % 4 == 1,
			a = k % 6 == 1,
			s = k % 9 == 1,
			d = k % 10 == 1,
		};
	}

	// The inputs a codec keeps; the compressed one leaves out start and select.
	static string Buttons(InputPacketQuad q, bool menuButtons)
	{
		string buttons = "";
		foreach (InputPacket p in new[] { q.p1, q.p2, q.p3, q.p4 })
		{
			buttons += string.Join(",", p.joystickAngle, p.jump, p.ab1, p.ab2, p.ab3, p.w, p.a, p.s, p.d) + (menuButtons ? "," + p.start + "," + p.select : "") + ";";
		}
		return buttons;
	}

	// Both codecs give back every recorded frame of every player and the header, and pad the end with empty frames to
	// whole 32-frame blocks, at and around a block's edge.
	[Theory]
	[InlineData(31)]
	[InlineData(32)]
	[InlineData(33)]
	public void BothCodecsGiveBackEveryFrameAtTheBlockEdges(int count)
	{
		StartRequestPacket start = new StartRequestPacket { seed = 12345, nrOfPlayers = 4, nrOfAbilites = 3, currentLevel = 2, p1_id = 1, p3_id = 1, p2_color = 5, p4_team = 3, p4_ability3 = 9 };
		byte[] header = new byte[105];
		NetworkTools.EncodeStartRequest(ref header, start);
		List<InputPacketQuad> recorded = Frames(count);

		byte[] plain = NetworkTools.SerializeReplay(Frames(count), header);
		byte[] compressed = NetworkTools.SerializeReplay_compressed(Frames(count), header);
		Assert.True(compressed.Length < plain.Length);
		InputPacketQuad[] plainBack = NetworkTools.DeSerializeReplay(plain, out StartRequestPacket plainStart).ToArray();
		InputPacketQuad[] compressedBack = NetworkTools.ReadCompressedReplay(compressed, out StartRequestPacket compressedStart).ToArray();
		foreach (InputPacketQuad[] back in new[] { plainBack, compressedBack })
		{
			Assert.Equal(0, back.Length % 32);
			Assert.InRange(back.Length, count, count + 32);
			for (int f = 0; f < back.Length; f++)
			{
				InputPacketQuad expected = f < count ? recorded[f] : new InputPacketQuad();
				Assert.Equal(Buttons(expected, back == plainBack), Buttons(back[f], back == plainBack));
			}
		}
		foreach (StartRequestPacket back in new[] { plainStart, compressedStart })
		{
			Assert.Equal(start.seed, back.seed);
			Assert.Equal(start.currentLevel, back.currentLevel);
			Assert.Equal(new ulong[] { 1, 0, 1, 0 }, new[] { back.p1_id, back.p2_id, back.p3_id, back.p4_id });
			Assert.Equal(5, back.p2_color);
			Assert.Equal(3, back.p4_team);
			Assert.Equal(9, back.p4_ability3);
		}
	}
}
