/*
 * Converts game and lobby messages to and from fixed-size byte arrays, and packs recorded
 * four-player input into replay byte streams. Multi-byte network fields are stored big-endian:
 * encoders swap values on little-endian hosts before BitConverter.GetBytes, and decoders copy the
 * bytes into a caller-supplied scratch array, call BitConverter.ToUInt16/32/64 and swap back. An
 * input update covers 32 consecutive frames of one player, with one joystick byte per frame and
 * each button as a 32-bit mask whose bit i belongs to frame i; ReadInputPackets expands such an
 * update back into 32 InputPacket values. The plain replay format is a start request header
 * followed, per 32 frames, by four full input updates for players 1 to 4. The compressed format
 * stores per-player delta blocks measured against the last frame of the previous 32-frame group,
 * keeps its masks in host byte order, and must be read in the same player order it was written.
 */
using System.Collections.Generic;
using System;
using System.Text;

/// <summary>
/// Every member is static and nothing is kept between calls. Buffers passed in belong to the
/// caller, are written from offset 0, and must already be at least as long as the packet they
/// carry. Apart from the size test in ReadInputPacketUpdate, lengths are not checked, so short
/// arrays raise exceptions from the indexers or from Array.Copy.
/// </summary>
public class NetworkTools
{
    /// <summary>
    /// Converts between host order and big-endian network order. Swapping twice restores the value,
    /// so the same call prepares a value for writing and also repairs one just read with
    /// BitConverter. On big-endian hosts the value passes through unchanged.
    /// </summary>
    public static uint SwapBytesIfLittleEndian(uint x)
    {
        if (BitConverter.IsLittleEndian)
            return SwapBytes(x);
        else
            return x;
    }
    /// <summary>
    /// Same rule for 16-bit fields; in this class only the start request's sequence number uses it.
    /// </summary>
    public static ushort SwapBytesIfLittleEndian(ushort x)
    {        
        if (BitConverter.IsLittleEndian)
            return SwapBytes(x);
        else
            return x;
    }
    /// <summary>
    /// 64-bit variant, used for the player ids in the start and lobby packets and for the checksum.
    /// </summary>
    public static ulong SwapBytesIfLittleEndian(ulong x)
    {
        if (BitConverter.IsLittleEndian)
            return SwapBytes(x);
        else
            return x;
    }
    /// <summary>
    /// Exchanges the two bytes: the low byte moves up eight bits and the high byte moves down, e.g.
    /// 0x1234 becomes 0x3412. The shifts produce an int, so the result is cast back to ushort.
    /// </summary>
    public static ushort SwapBytes(ushort x)
    {
        return (ushort)(((ushort)((x & 0xff) << 8) | ((x >> 8) & 0xff)));
    }
    
    /// <summary>
    /// Reverses four bytes, e.g. 0x11223344 becomes 0x44332211. The four masked parts never
    /// overlap, so adding them gives the same result as OR-ing them.
    /// </summary>
    public static uint SwapBytes(uint x)
    {
        return ((x & 0x000000ffU) << 24) + ((x & 0x0000ff00U) << 8) +
               ((x & 0x00ff0000U) >> 8) + ((x & 0xff000000U) >> 24);
    }
    /// <summary>
    /// Reverses all eight bytes by masking each one and shifting it to its mirrored position, e.g.
    /// 0x0102030405060708 becomes 0x0807060504030201.
    /// </summary>
    public static ulong SwapBytes(ulong x)
    {
        // Initial version taken from Hacker's Delight: http://www.hackersdelight.org/hdcodetxt/magic.c.txt

        return ((x & 0x00000000000000ff) << 56) | ((x & 0x000000000000ff00) << 40) |
               ((x & 0x0000000000ff0000) << 24) | ((x & 0x00000000ff000000) << 8) |
               ((x & 0x000000ff00000000) >> 8) | ((x & 0x0000ff0000000000) >> 24) |
               ((x & 0x00ff000000000000) >> 40) | ((x & 0xff00000000000000) >> 56);
    }

    /// <summary>
    /// Ack layout: player id (or ping type) 1 byte, level 1 byte, then a 4-byte sequence number, 6
    /// bytes in all.
    /// </summary>
    public const int ackByteSize = 6;
    /// <summary>
    /// Input update with movement keys: the 67-byte base layout plus four 4-byte masks for w, a, s
    /// and d, 67 + 16 = 83. Both replay formats use this size for every block they handle as plain
    /// updates.
    /// </summary>
    public const int inputPacketUpdateByteSizeWASD = 83;
    /// <summary>
    /// Base input update: player id 1, level 1, sequence number 4, time 4, delay buffer size 1, 32
    /// joystick bytes and six 4-byte button masks, 1+1+4+4+1+32+24 = 67.
    /// </summary>
    public const int inputPacketUpdateByteSizeNoWASD = 67;
    /// <summary>
    /// Checksum packet: player id, level, 4-byte sequence number and 8-byte checksum, 1+1+4+8 = 14.
    /// ReadLobbyReadyPacket also uses this constant as the index of its last byte.
    /// </summary>
    public const int checkSumSize = 14;
    /// <summary>
    /// Number of bytes the replay formats set aside for the encoded start request before the input
    /// data. ReadStartRequest and EncodeStartRequest themselves touch only the first 63 of them: 11
    /// single-field bytes, four 8-byte ids and 20 bytes of colors, teams and abilities.
    /// </summary>
    public const int startRequestPacketSize = 105;
    /// <summary>
    /// The UI packet is a single type byte.
    /// </summary>
    public const int uiCommunicationPacketSize = 1;
    /// <summary>
    /// Color, team and ready flag, one byte each.
    /// </summary>
    public const int LobbyStateUpdateSize = 3;
    /// <summary>
    /// Three ability bytes and a fourth byte that the encoder always sets to 0.
    /// </summary>
    public const int SimpleLobbyReadySize = 4;
    /// <summary>
    /// Seven single-byte fields followed by an 8-byte big-endian id, 7 + 8 = 15.
    /// </summary>
    public const int LobbyReadyPacketSize = 15;
    /// <summary>
    /// Ability count and one extra byte.
    /// </summary>
    public const int LobbyInitPacketSize = 2;

    //NON ITERATOR PACKETS
    //UIPacket
    public static UICommunicationPacket ReadUICom(byte[] data)
    {
        // Only byte 0 is read; any further bytes in data are ignored.
        UICommunicationPacket ret = new UICommunicationPacket();
        ret.packetType = data[0];
        return ret;
    }
    public static void EncodeUICom(ref byte[] data, UIPacketType type)
    {
        // Only the low eight bits of the enum value are kept, so the packet can carry UIPacketType
        // values from 0 to 255.
        data[0] = (byte)type;
    }

    //LobbyStateUpdate
    public static LobbyStateUpdate ReadLobbyStateUpdate(byte[] data)
    {
        // Reads the three bytes in the order EncodeLobbyStateUpdate writes them; no value is
        // range-checked.
        LobbyStateUpdate ret = new LobbyStateUpdate();
        ret.color = data[0];
        ret.team = data[1];
        ret.isReady = data[2];
        return ret;
    }
    public static void EncodeLobbyStateUpdate(ref byte[] data, byte color, byte team, byte isReady)
    {
        // Writes bytes 0 to 2; data must hold at least LobbyStateUpdateSize bytes, and anything
        // after them is left as it was.
        data[0] = color;
        data[1] = team;
        data[2] = isReady;        
    }

    //LobbyInitPacket
    public static void EncodeLobbyInit(ref byte[] data, LobbyInit init)
    {
        // Byte 0 is the ability count and byte 1 the extra byte, the order ReadLobbyInit expects.
        data[0] = init.nrOfAbilites;
        data[1] = init.extraByte;
    }
    public static LobbyInit ReadLobbyInit(byte[] data)
    {
        // Reads the two bytes back in the order EncodeLobbyInit writes them.
        LobbyInit init = new LobbyInit();
        init.nrOfAbilites = data[0];
        init.extraByte = data[1];
        return init;
    }

    //SimpleLobbyReady
    public static SimpleLobbyReady ReadSimpleLobbyReady(byte[] data)
    {
        // Byte 3 is copied as received; the encoder always sends 0 there.
        SimpleLobbyReady r = new SimpleLobbyReady();
        r.ability1 = data[0];
        r.ability2 = data[1];
        r.ability3 = data[2];
        r.meaninglesByte = data[3];
        return r;
    }
    public static void EncodeSimpleLobbyReady(ref byte[] data, int ability1, int ability2, int ability3)
    {
        // Ability values are cast to byte without a range check, so only their low eight bits
        // survive, e.g. 257 arrives as 1.
        data[0] = (byte)ability1;
        data[1] = (byte)ability2;
        data[2] = (byte)ability3;
        // Sets the fourth byte so all SimpleLobbyReadySize bytes of the packet are defined.
        data[3] = 0;
    }

    //LobbyReadyPacket
    public static LobbyReadyPacket ReadLobbyReadyPacket(byte[] data, ref byte[] ulongConversionHelperArray)
    {
        // Bytes 7 to 14 hold the id in big-endian order. They are gathered into the caller's
        // scratch array because BitConverter.ToUInt64 reads from an array offset; the array needs
        // at least 8 elements and its contents are overwritten.
        ulongConversionHelperArray[0] = data[7];
        ulongConversionHelperArray[1] = data[8];
        ulongConversionHelperArray[2] = data[9];
        ulongConversionHelperArray[3] = data[10];
        ulongConversionHelperArray[4] = data[11];
        ulongConversionHelperArray[5] = data[12];
        ulongConversionHelperArray[6] = data[13];
        // checkSumSize equals 14, so this takes the last byte of the 15-byte packet.
        ulongConversionHelperArray[7] = data[checkSumSize];
        // ToUInt64 reads the bytes in host order and the swap turns the big-endian wire value into
        // the host value, e.g. the bytes 00 00 00 00 00 00 00 01 give 1 on either kind of host.
        ulong steamId = SwapBytesIfLittleEndian(BitConverter.ToUInt64(ulongConversionHelperArray, 0));

        // Bytes 0 to 6 map directly onto the single-byte fields in the order
        // EncodeLobbyReadyPacket writes them.
        return new LobbyReadyPacket { color = data[0], team = data[1], ability1 = data[2], ability2 = data[3], ability3 = data[4], 
            usesKeyboardAndMouse = data[5], ownsFullGame = data[6], steamId = steamId };
    }
    public static void EncodeLobbyReadyPacket(ref byte[] data, int color, int team, int ability1, int ability2, int ability3, byte usesKeyBoardAndMouse, bool ownsFullGame, ulong steamId)
    {
        // Fields go out in a fixed order: color, team, three abilities, input flag, ownership
        // flag, then the 8-byte id, 15 bytes in all.
        int index = 0;
        // The int arguments are narrowed to their low byte without a check.
        data[index++] = (byte)color;
        data[index++] = (byte)team;
        data[index++] = (byte)ability1;
        data[index++] = (byte)ability2;
        data[index++] = (byte)ability3;
        data[index++] = usesKeyBoardAndMouse;
        // The bool is stored as 1 or 0, so the reader gets a plain byte flag.
        data[index++] = (byte)(ownsFullGame ? 1 : 0);

        // After the swap, GetBytes (which emits host order) yields the big-endian sequence on any
        // host. steamId is a value parameter, so the caller's value is untouched.
        steamId = SwapBytesIfLittleEndian(steamId);
        byte[] steamIdBytes = BitConverter.GetBytes(steamId);
        // Bytes 7 to 14 receive the id, where ReadLobbyReadyPacket looks for it.
        data[index++] = steamIdBytes[0];
        data[index++] = steamIdBytes[1];
        data[index++] = steamIdBytes[2];
        data[index++] = steamIdBytes[3];
        data[index++] = steamIdBytes[4];
        data[index++] = steamIdBytes[5];
        data[index++] = steamIdBytes[6];
        data[index++] = steamIdBytes[7];
    }


    //ITERATOR PACKETS
    //Encoding pack functions
    public static StartRequestPacket ReadStartRequest(byte[] data, ref byte[] uintConversionHelperArray, 
        ref byte[] ulongConversionHelperArray, ref byte[] ushortConversionHelperArray)
    {
        // Layout from offset 0: seqNum 0-1, seed 2-5, five single bytes 6-10, four 8-byte player
        // ids 11-42, colors 43-46, teams 47-50 and three abilities per player 51-62. The three
        // scratch arrays must hold at least 4, 8 and 2 bytes (uint, ulong, ushort) and are
        // overwritten.
        StartRequestPacket ret = new StartRequestPacket();
        // index advances by one for every byte read, so the order of the statements below is the
        // wire order and must match EncodeStartRequest exactly.
        int index = 0;
        ushortConversionHelperArray[0] = data[index++];
        ushortConversionHelperArray[1] = data[index++];
        // ToUInt16 reads host order; the swap corrects the big-endian wire value on little-endian
        // hosts.
        ret.seqNum = SwapBytesIfLittleEndian(BitConverter.ToUInt16(ushortConversionHelperArray, 0));
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        // The seed uses the same gather-then-swap pattern with four bytes.
        ret.seed = SwapBytesIfLittleEndian(BitConverter.ToUInt32(uintConversionHelperArray, 0));
        // Offsets 6 to 10 are single bytes and need no byte-order handling.
        ret.nrOfPlayers = data[index++];
        ret.nrOfAbilites = data[index++];
        ret.currentLevel = data[index++];
        ret.frameBufferSize = data[index++];
        ret.isDemoMask = data[index++];

        // Each player id is eight big-endian bytes. The same scratch array is refilled for every
        // id, so each id is converted before the next fill overwrites it.
        ulongConversionHelperArray[0] = data[index++];
        ulongConversionHelperArray[1] = data[index++];
        ulongConversionHelperArray[2] = data[index++];
        ulongConversionHelperArray[3] = data[index++];
        ulongConversionHelperArray[4] = data[index++];
        ulongConversionHelperArray[5] = data[index++];
        ulongConversionHelperArray[6] = data[index++];
        ulongConversionHelperArray[7] = data[index++];
        // p1_id ends at offset 18; p2_id follows at 19.
        ret.p1_id = SwapBytesIfLittleEndian(BitConverter.ToUInt64(ulongConversionHelperArray, 0));

        ulongConversionHelperArray[0] = data[index++];
        ulongConversionHelperArray[1] = data[index++];
        ulongConversionHelperArray[2] = data[index++];
        ulongConversionHelperArray[3] = data[index++];
        ulongConversionHelperArray[4] = data[index++];
        ulongConversionHelperArray[5] = data[index++];
        ulongConversionHelperArray[6] = data[index++];
        ulongConversionHelperArray[7] = data[index++];
        // p2_id came from offsets 19 to 26.
        ret.p2_id = SwapBytesIfLittleEndian(BitConverter.ToUInt64(ulongConversionHelperArray, 0));

        ulongConversionHelperArray[0] = data[index++];
        ulongConversionHelperArray[1] = data[index++];
        ulongConversionHelperArray[2] = data[index++];
        ulongConversionHelperArray[3] = data[index++];
        ulongConversionHelperArray[4] = data[index++];
        ulongConversionHelperArray[5] = data[index++];
        ulongConversionHelperArray[6] = data[index++];
        ulongConversionHelperArray[7] = data[index++];
        // p3_id came from offsets 27 to 34.
        ret.p3_id = SwapBytesIfLittleEndian(BitConverter.ToUInt64(ulongConversionHelperArray, 0));

        ulongConversionHelperArray[0] = data[index++];
        ulongConversionHelperArray[1] = data[index++];
        ulongConversionHelperArray[2] = data[index++];
        ulongConversionHelperArray[3] = data[index++];
        ulongConversionHelperArray[4] = data[index++];
        ulongConversionHelperArray[5] = data[index++];
        ulongConversionHelperArray[6] = data[index++];
        ulongConversionHelperArray[7] = data[index++];
        // p4_id came from offsets 35 to 42, the last multi-byte field of the header.
        ret.p4_id = SwapBytesIfLittleEndian(BitConverter.ToUInt64(ulongConversionHelperArray, 0));

        // Colors for all four players in player order, offsets 43 to 46.
        ret.p1_color = data[index++];
        ret.p2_color = data[index++];
        ret.p3_color = data[index++];
        ret.p4_color = data[index++];

        // Teams follow at offsets 47 to 50.
        ret.p1_team = data[index++];
        ret.p2_team = data[index++];
        ret.p3_team = data[index++];
        ret.p4_team = data[index++];

        // Abilities are grouped by player, three each, so player 2's first ability is at offset 54
        // and player 4's last at 62.
        ret.p1_ability1 = data[index++];
        ret.p1_ability2 = data[index++];
        ret.p1_ability3 = data[index++];

        ret.p2_ability1 = data[index++];
        ret.p2_ability2 = data[index++];
        ret.p2_ability3 = data[index++];

        ret.p3_ability1 = data[index++];
        ret.p3_ability2 = data[index++];
        ret.p3_ability3 = data[index++];

        ret.p4_ability1 = data[index++];
        ret.p4_ability2 = data[index++];
        ret.p4_ability3 = data[index++];

        // index is 63 here, below startRequestPacketSize, so any header bytes after offset 62 are
        // not read.
        return ret;
    }
    public static void EncodeStartRequest(ref byte[] data, StartRequestPacket p)
    {
        // Writes the layout ReadStartRequest reads, from offset 0; data must hold at least 63
        // bytes.
        int index = 0;
        // The swapped value is stored back into p.seqNum, and the same happens below for the seed
        // and the ids. Whether the caller sees the swapped values depends on whether
        // StartRequestPacket is a struct, where p is a copy, or a class.
        p.seqNum = SwapBytesIfLittleEndian(p.seqNum);
        // zw is reused for every multi-byte field; GetBytes returns a new array on each call, so
        // earlier writes are unaffected.
        byte[] zw = BitConverter.GetBytes(p.seqNum);
        data[index++] = zw[0];
        data[index++] = zw[1];
        // Seed: four big-endian bytes at offsets 2 to 5.
        p.seed = SwapBytesIfLittleEndian(p.seed);
        zw = BitConverter.GetBytes(p.seed);
        data[index++] = zw[0];
        data[index++] = zw[1];
        data[index++] = zw[2];
        data[index++] = zw[3];
        // Offsets 6 to 10 carry the single-byte settings unchanged.
        data[index++] = p.nrOfPlayers;
        data[index++] = p.nrOfAbilites;
        data[index++] = p.currentLevel;
        data[index++] = p.frameBufferSize;
        data[index++] = p.isDemoMask;
        // Each id is swapped and written as eight bytes: p1_id at 11 to 18, then p2, p3 and p4 in
        // eight-byte steps up to offset 42.
        p.p1_id = SwapBytesIfLittleEndian(p.p1_id);
        zw = BitConverter.GetBytes(p.p1_id);
        data[index++] = zw[0];
        data[index++] = zw[1];
        data[index++] = zw[2];
        data[index++] = zw[3];
        data[index++] = zw[4];
        data[index++] = zw[5];
        data[index++] = zw[6];
        data[index++] = zw[7];
        p.p2_id = SwapBytesIfLittleEndian(p.p2_id);
        zw = BitConverter.GetBytes(p.p2_id);
        data[index++] = zw[0];
        data[index++] = zw[1];
        data[index++] = zw[2];
        data[index++] = zw[3];
        data[index++] = zw[4];
        data[index++] = zw[5];
        data[index++] = zw[6];
        data[index++] = zw[7];
        p.p3_id = SwapBytesIfLittleEndian(p.p3_id);
        zw = BitConverter.GetBytes(p.p3_id);
        data[index++] = zw[0];
        data[index++] = zw[1];
        data[index++] = zw[2];
        data[index++] = zw[3];
        data[index++] = zw[4];
        data[index++] = zw[5];
        data[index++] = zw[6];
        data[index++] = zw[7];
        p.p4_id = SwapBytesIfLittleEndian(p.p4_id);
        zw = BitConverter.GetBytes(p.p4_id);
        data[index++] = zw[0];
        data[index++] = zw[1];
        data[index++] = zw[2];
        data[index++] = zw[3];
        data[index++] = zw[4];
        data[index++] = zw[5];
        data[index++] = zw[6];
        data[index++] = zw[7];

        // Colors, teams and abilities follow without byte-order handling, in the order
        // ReadStartRequest expects.
        data[index++] = p.p1_color;
        data[index++] = p.p2_color;
        data[index++] = p.p3_color;
        data[index++] = p.p4_color;

        data[index++] = p.p1_team;
        data[index++] = p.p2_team;
        data[index++] = p.p3_team;
        data[index++] = p.p4_team;

        // Abilities are written player by player, three per player, ending at offset 62.
        data[index++] = p.p1_ability1;
        data[index++] = p.p1_ability2;
        data[index++] = p.p1_ability3;

        data[index++] = p.p2_ability1;
        data[index++] = p.p2_ability2;
        data[index++] = p.p2_ability3;

        data[index++] = p.p3_ability1;
        data[index++] = p.p3_ability2;
        data[index++] = p.p3_ability3;

        data[index++] = p.p4_ability1;
        data[index++] = p.p4_ability2;
        data[index++] = p.p4_ability3;
    }
    public static void EncodeUIAckOrPingForNetwork(ref byte[] data, uint seqNum, UIPingType pingType)
    {
        // Reuses the ack layout: the ping type takes the player id byte and level is not assigned,
        // so it keeps whatever a new Ack holds. The receiver can decode the packet with ReadAck
        // and take the type from playerId.
        Ack a = new Ack();
        // Only the low byte of the enum value is sent.
        a.playerId = (byte)pingType;
        a.seqNumber = seqNum;
        EncodeAckForNetwork(ref data, a);
    }

    public static void EncodeAckForNetwork(ref byte[] data, Ack ack)
    {
        // Produces ackByteSize bytes: player id at 0, level at 1 and the sequence number
        // big-endian at 2 to 5.
        int index = 0;
        data[index++] = ack.playerId;
        data[index++] = ack.level;
        // Swapping before GetBytes gives network order, e.g. sequence number 1 is sent as 00 00 00
        // 01.
        byte[] seqNumBytes = BitConverter.GetBytes(SwapBytesIfLittleEndian(ack.seqNumber));
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
    }
    public static Ack ReadAck(byte[] data, ref byte[] uintConversionHelperArray)
    {
        // Reads the layout EncodeAckForNetwork writes; the scratch array needs at least 4 elements
        // and is overwritten.
        Ack ret = new Ack();
        ret.playerId = data[0];
        ret.level = data[1];
        int index = 2;
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        // ToUInt32 reads host order, and the next line converts from the big-endian wire value.
        ret.seqNumber = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        ret.seqNumber = SwapBytesIfLittleEndian(ret.seqNumber);
        return ret;
    }
    public static void EncodeCheckSum(ref byte[] data, uint seqNum, byte level, ulong cs, byte localPlayerId)
    {
        // Writes checkSumSize bytes: player id, level, the big-endian sequence number at 2 to 5
        // and the big-endian checksum at 6 to 13.
        int index = 0;
        data[index] = localPlayerId;
        ++index;
        data[index] = level;
        ++index;
        // seqNum and cs are value parameters, so swapping them here does not change the caller's
        // values.
        seqNum = SwapBytesIfLittleEndian(seqNum);
        byte[] seqNumBytes = BitConverter.GetBytes(seqNum);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];

        // The checksum bytes follow directly after the sequence number.
        cs = SwapBytesIfLittleEndian(cs);
        byte[] csBytes = BitConverter.GetBytes(cs);
        data[index++] = csBytes[0];
        data[index++] = csBytes[1];
        data[index++] = csBytes[2];
        data[index++] = csBytes[3];
        data[index++] = csBytes[4];
        data[index++] = csBytes[5];
        data[index++] = csBytes[6];
        data[index++] = csBytes[7];
    }
    public static ChecksumPacket ReadChecksum(ref byte[] data,ref byte[] ulongConversionHelperArray, ref byte[] uintConversionHelperArray)
    {
        // Decoding starts at index 1, so byte 0 (the sender's player id) is skipped and not stored
        // in the result. Both scratch arrays are overwritten.
        ChecksumPacket cs = new ChecksumPacket();
        int index = 1;
        cs.level = data[index++];
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        // The sequence number comes from offsets 2 to 5 and is converted from big-endian on the
        // next line.
        cs.seqNumber = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        cs.seqNumber = SwapBytesIfLittleEndian(cs.seqNumber);
        ulongConversionHelperArray[0] = data[index++];
        ulongConversionHelperArray[1] = data[index++];
        ulongConversionHelperArray[2] = data[index++];
        ulongConversionHelperArray[3] = data[index++];
        ulongConversionHelperArray[4] = data[index++];
        ulongConversionHelperArray[5] = data[index++];
        ulongConversionHelperArray[6] = data[index++];
        ulongConversionHelperArray[7] = data[index++];
        // The checksum comes from offsets 6 to 13, read in host order and then swapped, matching
        // EncodeCheckSum.
        cs.checkSum = BitConverter.ToUInt64(ulongConversionHelperArray, 0);
        cs.checkSum = SwapBytesIfLittleEndian(cs.checkSum);
        return cs;
    }
    //data assumed to be of size inputPacketUpdateByteSize
    public static void EncodeInputForNetwork(ref byte[] data, byte level, TimedInputPacket[] last32Inputs, bool includeWASD, byte localPlayerId, float timePassed)
    {
        // Packs 32 frames of one player into one update: element 0 supplies the sequence number
        // and delay buffer size, and element i supplies joystick byte i and bit i of every button
        // mask. last32Inputs needs at least 32 entries, and data needs at least 67 bytes, or 83
        // when includeWASD is true.
        int index = 0;
        data[index++] = localPlayerId;
        data[index++] = level;
        // Only element 0's sequence number is sent, big-endian at offsets 2 to 5; the other 31
        // sequence numbers are not transmitted.
        byte[] seqNumBytes = BitConverter.GetBytes(SwapBytesIfLittleEndian(last32Inputs[0].input.seqNumber));
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];

        // seqNumBytes is reused as a general scratch array for every field that follows, not only
        // for the sequence number.
        seqNumBytes = BitConverter.GetBytes(timePassed);
        // The float's bytes are reversed by hand on little-endian hosts so offsets 6 to 9 hold it
        // big-endian; ReadInputPacketUpdate reverses them again.
        if (BitConverter.IsLittleEndian)
        {
            data[index++] = seqNumBytes[3];
            data[index++] = seqNumBytes[2];
            data[index++] = seqNumBytes[1];
            data[index++] = seqNumBytes[0];
        }
        else
        {
            data[index++] = seqNumBytes[0];
            data[index++] = seqNumBytes[1];
            data[index++] = seqNumBytes[2];
            data[index++] = seqNumBytes[3];
        }

        // Only element 0's delay buffer size is sent, at offset 10; ReadInputPackets copies it
        // into all 32 expanded packets.
        data[index++] = last32Inputs[0].input.targetDelayBufferSize;

        // One byte per frame at offsets 11 to 42, in element order.
        for (int i = 0; i < 32; i++)
            data[index++] = last32Inputs[i].input.joystickAngle;

        // Six masks are built in which bit i is set when element i has that button pressed, e.g.
        // jump true only in elements 0 and 3 gives jump = 0x00000009.
        uint jump = 0;
        uint ab1 = 0;
        uint ab2 = 0;
        uint ab3 = 0;
        uint start = 0;
        uint select = 0;
        for (int i = 0; i < 32; i++)
        {
            // Each element gets its own bit because i runs from 0 to 31, exactly the width of a
            // uint.
            uint zw = (uint)1u << i;
            if (last32Inputs[i].input.jump)
                jump |= (uint)zw;
            if (last32Inputs[i].input.ab1)
                ab1 |= (uint)zw;
            if (last32Inputs[i].input.ab2)
                ab2 |= (uint)zw;
            if (last32Inputs[i].input.ab3)
                ab3 |= (uint)zw;
            if (last32Inputs[i].input.start)
                start |= (uint)zw;
            if (last32Inputs[i].input.select)
                select |= (uint)zw;
        }
        // On little-endian hosts the masks are swapped so GetBytes emits them big-endian, e.g.
        // 0x00000009 goes out as 00 00 00 09.
        if (BitConverter.IsLittleEndian)
        {
            jump = SwapBytes(jump);
            ab1 = SwapBytes(ab1);
            ab2 = SwapBytes(ab2);
            ab3 = SwapBytes(ab3);
            start = SwapBytes(start);
            select = SwapBytes(select);
        }
        // The six masks fill offsets 43 to 66 in the order jump, ab1, ab2, ab3, start, select, the
        // order ReadInputPacketUpdate reads them back.
        seqNumBytes = BitConverter.GetBytes(jump);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(ab1);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(ab2);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(ab3);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(start);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(select);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];

        // Without movement keys the packet ends after 67 bytes and any later bytes of data keep
        // their previous contents.
        if (!includeWASD)
            return;

        // The w, a, s and d masks are built the same way and appended at offsets 67 to 82.
        uint w = 0;
        uint a = 0;
        uint s = 0;
        uint d = 0;
        for (int i = 0; i < 32; i++)
        {
            uint zw = 1u << i;
            if (last32Inputs[i].input.w)
                w |= zw;
            if (last32Inputs[i].input.a)
                a |= zw;
            if (last32Inputs[i].input.s)
                s |= zw;
            if (last32Inputs[i].input.d)
                d |= zw;
        }
        if (BitConverter.IsLittleEndian)
        {
            w = SwapBytes(w);
            a = SwapBytes(a);
            s = SwapBytes(s);
            d = SwapBytes(d);
        }
        seqNumBytes = BitConverter.GetBytes(w);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(a);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(s);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
        seqNumBytes = BitConverter.GetBytes(d);
        data[index++] = seqNumBytes[0];
        data[index++] = seqNumBytes[1];
        data[index++] = seqNumBytes[2];
        data[index++] = seqNumBytes[3];
    }

    public static uint ReadInputPacketUpdateSeqNum(byte[] data, ref byte[] uintConversionHelperArray)
    {
        // Reads only the big-endian sequence number at offsets 2 to 5, so a caller can inspect it
        // without decoding the whole update; the scratch array needs 4 elements.
        int index = 2;
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        uint seqNum = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        seqNum = SwapBytesIfLittleEndian(seqNum);
        return seqNum;
    }
    public static byte ReadInputPacketUpdateLevel(byte[] data)
    {
        // The level sits at offset 1, right after the player id.
        return data[1];
    }
    public static InputPacketUpdate ReadInputPacketUpdate(byte[] data, int size, ref byte[] uintConversionHelperArray)
    {
        // Decodes the layout EncodeInputForNetwork writes. The player id at offset 0 is not read,
        // and size decides whether the four movement masks are present; the scratch array needs at
        // least 4 elements and is overwritten.
        InputPacketUpdate ret = new InputPacketUpdate();
        int index = 0;
        // Decoding starts at offset 1, skipping the player id.
        index = 1;
        ret.level = data[index++];
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        // This is still the raw host-order reading; the little-endian swap is applied together
        // with the masks further down, so the field only holds its final value after that block.
        ret.seqNumber = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        // The float at offsets 6 to 9 is big-endian on the wire, so on little-endian hosts its
        // bytes go into the scratch array in reverse before ToSingle reads them.
        if (BitConverter.IsLittleEndian)
        {
            //swap to big endian!
            uintConversionHelperArray[3] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[0] = data[index++];
        }
        else
        {
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
        }
        ret.timePassed = BitConverter.ToSingle(uintConversionHelperArray, 0);
        // Offset 10 holds the delay buffer size and offsets 11 to 42 the 32 joystick bytes, one
        // per frame.
        ret.targetDelayBufferSize = data[index++];
        // A new 32-byte array is allocated for every update, so decoded updates never share
        // joystick storage.
        ret.joystickAngle = new byte[32];
        for (int i = 0; i < 32; i++)
            ret.joystickAngle[i] = data[index++];

        // The six button masks at 43 to 66 are first read in host order and corrected together
        // below.
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.jump = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.ab1 = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.ab2 = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.ab3 = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.start = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.select = BitConverter.ToUInt32(uintConversionHelperArray, 0);

        // On little-endian hosts every mask and the sequence number are swapped from big-endian
        // wire order; on big-endian hosts the host-order reads are already right.
        if (BitConverter.IsLittleEndian)
        {
            ret.ab1 = SwapBytes(ret.ab1);
            ret.ab2 = SwapBytes(ret.ab2);
            ret.ab3 = SwapBytes(ret.ab3);
            ret.select = SwapBytes(ret.select);
            ret.start = SwapBytes(ret.start);
            ret.jump = SwapBytes(ret.jump);
            ret.seqNumber = SwapBytes(ret.seqNumber);
        }
        // index is 67 here. A base-size packet (size 67) satisfies 67 <= 68 and returns with w, a,
        // s and d left unset, while size 83 fails the test and the movement masks are decoded.
        if(size <= (index+1))
            return ret;

        // Movement masks follow at offsets 67 to 82, in the order w, a, s, d.
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.w = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.a = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.s = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        ret.d = BitConverter.ToUInt32(uintConversionHelperArray, 0);

        // Same big-endian correction as for the other masks.
        if (BitConverter.IsLittleEndian)
        {
            ret.w = SwapBytes(ret.w);
            ret.a = SwapBytes(ret.a);
            ret.s = SwapBytes(ret.s);
            ret.d = SwapBytes(ret.d);
        }
        return ret;
    }

    public static Queue<InputPacketQuad> DeSerializeReplay(byte[] serializedReplay, out StartRequestPacket startParameters)
    {
        // Scratch arrays for the big-endian conversions, allocated once and reused for the whole
        // replay.
        byte[] ushortConversionHelperArray = new byte[2];
        byte[] uintConversionHelperArray = new byte[4];
        byte[] ulongConversionHelperArray = new byte[8];
        // The replay begins with the encoded start request, which ReadStartRequest reads from
        // offset 0.
        startParameters = ReadStartRequest(serializedReplay, ref uintConversionHelperArray, ref ulongConversionHelperArray, ref ushortConversionHelperArray);
        // Each 32-frame group takes four 83-byte updates, 332 bytes, so this value counts groups;
        // it is only an initial capacity, and the queue grows as 32 entries per group are added.
        // An input shorter than the header makes it negative, and the Queue constructor throws.
        Queue<InputPacketQuad> ret = new Queue<InputPacketQuad>((serializedReplay.Length - startRequestPacketSize) / (332));

        // Every update in this format is read as the 83-byte variant, the size SerializeReplay
        // writes.
        byte[] iputPacketUpdate = new byte[inputPacketUpdateByteSizeWASD];
        InputPacketUpdate p1Pup;
        InputPacketUpdate p2Pup;
        InputPacketUpdate p3Pup;
        InputPacketUpdate p4Pup;

        // Each array receives one player's 32 expanded frames for the current group and is
        // refilled on every pass.
        InputPacket[] player1Pack = new InputPacket[32];
        InputPacket[] player2Pack = new InputPacket[32];
        InputPacket[] player3Pack = new InputPacket[32];
        InputPacket[] player4Pack = new InputPacket[32];
        // Input data starts right after the header, at offset startRequestPacketSize.
        int index = startRequestPacketSize;
        // Each pass consumes exactly 332 bytes; if fewer remain, Array.Copy throws, so the input
        // length minus the header must be a multiple of 332.
        while (index < serializedReplay.Length)
        {
            // The four updates are stored for player 1 to player 4, one after another; each is
            // copied into the shared buffer and then parsed.
            Array.Copy(serializedReplay, index, iputPacketUpdate, 0, iputPacketUpdate.Length);
            p1Pup = ReadInputPacketUpdate(iputPacketUpdate, iputPacketUpdate.Length, ref uintConversionHelperArray);
            index += iputPacketUpdate.Length;
            Array.Copy(serializedReplay, index, iputPacketUpdate, 0, iputPacketUpdate.Length);
            p2Pup = ReadInputPacketUpdate(iputPacketUpdate, iputPacketUpdate.Length, ref uintConversionHelperArray);
            index += iputPacketUpdate.Length;
            Array.Copy(serializedReplay, index, iputPacketUpdate, 0, iputPacketUpdate.Length);
            p3Pup = ReadInputPacketUpdate(iputPacketUpdate, iputPacketUpdate.Length, ref uintConversionHelperArray);
            index += iputPacketUpdate.Length;
            Array.Copy(serializedReplay, index, iputPacketUpdate, 0, iputPacketUpdate.Length);
            p4Pup = ReadInputPacketUpdate(iputPacketUpdate, iputPacketUpdate.Length, ref uintConversionHelperArray);
            index += iputPacketUpdate.Length;
            // Expansion runs after all four updates are parsed; each InputPacketUpdate has its own
            // joystick array, so reusing the copy buffer does not disturb the earlier ones.
            ReadInputPackets(p1Pup, ref player1Pack);
            ReadInputPackets(p2Pup, ref player2Pack);
            ReadInputPackets(p3Pup, ref player3Pack);
            ReadInputPackets(p4Pup, ref player4Pack);
            // Frame i of the group combines frame i of every player. Sequence numbers are not
            // restored here because ReadInputPackets leaves them at their default.
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad m = new InputPacketQuad();
                m.p1 = player1Pack[i];
                m.p2 = player2Pack[i];
                m.p3 = player3Pack[i];
                m.p4 = player4Pack[i];
                ret.Enqueue(m);
            }
        }
        return ret;
    }
    //wasd
    public static byte[] SerializeReplay(List<InputPacketQuad> replay, byte[] startRequestEncoded)
    {
        // Pads the replay, which changes the caller's list, to a whole number of 32-frame groups.
        // A count already divisible by 32 still receives 32 padding frames: 70 frames get 26 more
        // (96), and 64 frames get 32 more (96). An empty list throws on the next line when it
        // reads replay[-1].
        int lastAdd = 32 - (replay.Count % 32);
        // Each padding frame copies player 1's last sequence number into all four players and
        // leaves every other input field at its default.
        uint lastSeqNum = replay[replay.Count - 1].p1.seqNumber;
        for (int i = 0; i < lastAdd; i++)
        {
            InputPacketQuad inp = new InputPacketQuad();
            inp.p1 = new InputPacket() { seqNumber = lastSeqNum };
            inp.p2 = new InputPacket() { seqNumber = lastSeqNum };
            inp.p3 = new InputPacket() { seqNumber = lastSeqNum };
            inp.p4 = new InputPacket() { seqNumber = lastSeqNum };
            replay.Add(inp);
        }
        // Size is 332 bytes per 32 frames plus the header, e.g. 96 frames give 96 * 332 / 32 + 105
        // = 1101 bytes. Count is a multiple of 32 after padding and the product is taken before
        // the division, so nothing is lost to rounding.
        byte[] returnedReplay = new byte[replay.Count * (inputPacketUpdateByteSizeWASD * 4) / 32 + (startRequestPacketSize)];
        // Only the first startRequestPacketSize bytes of startRequestEncoded are copied, so it
        // must be at least that long.
        Array.Copy(startRequestEncoded, returnedReplay, startRequestPacketSize);
        int index = startRequestPacketSize;
        byte[] iputPacketUpdate = new byte[inputPacketUpdateByteSizeWASD];
        // Reused for every player and group; only the input member of each element is set.
        TimedInputPacket[] tInputs = new TimedInputPacket[32];
        for (int i = 0; i < replay.Count; i += 32)
        {
            // Gathers player 1's 32 frames of this group so EncodeInputForNetwork can build masks
            // from them.
            for (int j = 0; j < 32; j++)
                tInputs[j].input = replay[i + j].p1;
            // Written with level 0, player id 1, time 0 and the movement masks included, so every
            // block is 83 bytes; the player id written follows the slot, 1 to 4.
            EncodeInputForNetwork(ref iputPacketUpdate, 0, tInputs, true, 1, 0);
            // The update buffer is reused, so each block is copied into the result before the next
            // encode overwrites it.
            iputPacketUpdate.CopyTo(returnedReplay, index);
            index += iputPacketUpdate.Length;
            // Player 2's block follows directly after player 1's.
            for (int j = 0; j < 32; j++)
                tInputs[j].input = replay[i + j].p2;
            EncodeInputForNetwork(ref iputPacketUpdate, 0, tInputs, true, 2, 0);
            iputPacketUpdate.CopyTo(returnedReplay, index);
            index += iputPacketUpdate.Length;
            // Player 3's block, written with player id 3.
            for (int j = 0; j < 32; j++)
                tInputs[j].input = replay[i + j].p3;
            EncodeInputForNetwork(ref iputPacketUpdate, 0, tInputs, true, 3, 0);
            iputPacketUpdate.CopyTo(returnedReplay, index);
            index += iputPacketUpdate.Length;
            // Player 4's block closes the group; the next group starts 332 bytes after this group
            // began.
            for (int j = 0; j < 32; j++)
                tInputs[j].input = replay[i + j].p4;
            EncodeInputForNetwork(ref iputPacketUpdate, 0, tInputs, true, 4, 0);
            iputPacketUpdate.CopyTo(returnedReplay, index);
            index += iputPacketUpdate.Length;
        }
        return returnedReplay;
    }
    private static int read32InputPacketsForPlayer1(List<InputPacketQuad> replayToFill, InputPacketQuad current, byte[] data, int index, ref byte[] uintConversionHelperArray)
    {
        // Decodes one player-1 block of the compressed replay into the last 32 entries of
        // replayToFill, which the caller has already appended as copies of current. The first byte
        // flags which button masks follow: bit 0 jump, 1 ab1, 2 ab2, 3 ab3, 4 w, 5 a, 6 s, 7 d.
        byte used = data[index++];
        // ri is the list position of the group's first frame; the list must already hold at least
        // 32 entries.
        int ri = replayToFill.Count - 32;
        byte test = 0; //first bit
        // A cleared flag means the field kept current's value through all 32 frames, so the
        // prefilled copies already hold it and no bytes are read.
        if ((used & (1 << test)) != 0)
        {
            //jump
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            // Masks in this format are read in host order with no swap, matching
            // serialize32InputPacketsForPlayer1, which writes them with GetBytes and no swap.
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                // The entry is copied out, changed and stored back, so the change reaches the list
                // even when InputPacketQuad is a value type.
                InputPacketQuad inp = replayToFill[ri + i];
                // 1 << i is an int and change a uint, so both widen to long; for i = 31 the
                // sign-extended int still isolates bit 31 because change has no upper bits.
                inp.p1.jump = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 1;
        if ((used & (1 << test)) != 0)
        {
            //ab1
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.ab1 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 2;
        if ((used & (1 << test)) != 0)
        {
            //ab2
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.ab2 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 3;
        if ((used & (1 << test)) != 0)
        {
            //ab3
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.ab3 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 4;
        if ((used & (1 << test)) != 0)
        {
            //w
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.w = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 5;
        if ((used & (1 << test)) != 0)
        {
            //a
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.a = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 6;
        if ((used & (1 << test)) != 0)
        {
            //s
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.s = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 7;
        // Bit 7 is the last flag. start, select and the delay buffer size have no flag and are
        // never carried by this format, so they keep the values copied from current.
        if ((used & (1 << test)) != 0)
        {
            //d
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.d = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }

        // The joystick mask is always present. Bit i means frame i carries a new angle byte, and
        // those bytes follow the mask in frame order.
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        uint joystickangleBools = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        // Frames without a new byte repeat the last angle, starting from current's, e.g. current
        // 10 with mask bits 2 and 4 set and bytes 20, 15 gives 10, 10, 20, 20, 15, 15 and so on.
        byte lastV = current.p1.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            uint c = 1u << i;
            if ((joystickangleBools & c) != 0)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.joystickAngle = data[index++];
                lastV = inp.p1.joystickAngle;
                replayToFill[ri + i] = inp;
            }
            else
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p1.joystickAngle = lastV;
                replayToFill[ri + i] = inp;
            }
        }
        // Returns the offset just past this block, where player 2's block begins.
        return index;
    }
    private static int read32InputPacketsForPlayer2(List<InputPacketQuad> replayToFill, InputPacketQuad current, byte[] data, int index, ref byte[] uintConversionHelperArray)
    {
        //this could be done by a loopp but this looks neater
        byte used = data[index++];
        // Same block layout as player 1, applied to p2; index must point just past player 1's
        // block, and ri again marks the first of the 32 prefilled entries.
        int ri = replayToFill.Count - 32;
        byte test = 0; //first bit
        if ((used & (1 << test)) != 0)
        {
            //jump
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            // Host-order mask with bit i for frame i; it overwrites p2.jump in all 32 entries,
            // including frames that kept current's value.
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.jump = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 1;
        if ((used & (1 << test)) != 0)
        {
            //ab1
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.ab1 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 2;
        if ((used & (1 << test)) != 0)
        {
            //ab2
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.ab2 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 3;
        if ((used & (1 << test)) != 0)
        {
            //ab3
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.ab3 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 4;
        if ((used & (1 << test)) != 0)
        {
            //w
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.w = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 5;
        if ((used & (1 << test)) != 0)
        {
            //a
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.a = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 6;
        if ((used & (1 << test)) != 0)
        {
            //s
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.s = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 7;
        if ((used & (1 << test)) != 0)
        {
            //d
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.d = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }

        // As for player 1, the joystick mask and its new angle bytes are always read, even when
        // the flag byte is 0.
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        uint joystickangleBools = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        // The running angle starts from the previous group's last p2 angle, the same baseline the
        // writer used.
        byte lastV = current.p2.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            uint c = 1u << i;
            if ((joystickangleBools & c) != 0)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.joystickAngle = data[index++];
                lastV = inp.p2.joystickAngle;
                replayToFill[ri + i] = inp;
            }
            else
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p2.joystickAngle = lastV;
                replayToFill[ri + i] = inp;
            }
        }
        // Offset just past player 2's block, where player 3's block begins.
        return index;
    }
    private static int read32InputPacketsForPlayer3(List<InputPacketQuad> replayToFill, InputPacketQuad current, byte[] data, int index, ref byte[] uintConversionHelperArray)
    {
        //this could be done by a loopp but this looks neater
        byte used = data[index++];
        // Same layout again for p3; a wrong starting index would shift every following field,
        // because the block length depends on the flag byte and the joystick mask.
        int ri = replayToFill.Count - 32;
        byte test = 0; //first bit
        if ((used & (1 << test)) != 0)
        {
            //jump
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            // Mask read without a byte swap, like every mask in the compressed format.
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.jump = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 1;
        if ((used & (1 << test)) != 0)
        {
            //ab1
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.ab1 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 2;
        if ((used & (1 << test)) != 0)
        {
            //ab2
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.ab2 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 3;
        if ((used & (1 << test)) != 0)
        {
            //ab3
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.ab3 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 4;
        if ((used & (1 << test)) != 0)
        {
            //w
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.w = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 5;
        if ((used & (1 << test)) != 0)
        {
            //a
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.a = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 6;
        if ((used & (1 << test)) != 0)
        {
            //s
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.s = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 7;
        if ((used & (1 << test)) != 0)
        {
            //d
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.d = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }

        // Joystick mask for p3, always 4 bytes, followed by one byte per set bit.
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        uint joystickangleBools = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        // Frames without a set bit copy the last p3 angle, starting from current.
        byte lastV = current.p3.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            uint c = 1u << i;
            if ((joystickangleBools & c) != 0)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.joystickAngle = data[index++];
                lastV = inp.p3.joystickAngle;
                replayToFill[ri + i] = inp;
            }
            else
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p3.joystickAngle = lastV;
                replayToFill[ri + i] = inp;
            }
        }
        // Offset just past player 3's block.
        return index;
    }
    private static int read32InputPacketsForPlayer4(List<InputPacketQuad> replayToFill, InputPacketQuad current, byte[] data, int index, ref byte[] uintConversionHelperArray)
    {
        // Last block of the group, for p4; its flag byte uses the same bit meanings as the other
        // players.
        byte used = data[index++];
        int ri = replayToFill.Count - 32;
        byte test = 0; //first bit
        if ((used & (1 << test)) != 0)
        {
            //jump
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            // p4 mask in host order, with bit i for frame i of the group.
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.jump = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 1;
        if ((used & (1 << test)) != 0)
        {
            //ab1
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.ab1 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 2;
        if ((used & (1 << test)) != 0)
        {
            //ab2
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.ab2 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 3;
        if ((used & (1 << test)) != 0)
        {
            //ab3
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.ab3 = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 4;
        if ((used & (1 << test)) != 0)
        {
            //w
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.w = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 5;
        if ((used & (1 << test)) != 0)
        {
            //a
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.a = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 6;
        if ((used & (1 << test)) != 0)
        {
            //s
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.s = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }
        test = 7;
        if ((used & (1 << test)) != 0)
        {
            //d
            uintConversionHelperArray[0] = data[index++];
            uintConversionHelperArray[1] = data[index++];
            uintConversionHelperArray[2] = data[index++];
            uintConversionHelperArray[3] = data[index++];
            uint change = BitConverter.ToUInt32(uintConversionHelperArray, 0);
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.d = ((1 << i) & change) != 0;
                replayToFill[ri + i] = inp;
            }
        }

        // Joystick mask for p4; the number of angle bytes that follow equals its set bits.
        uintConversionHelperArray[0] = data[index++];
        uintConversionHelperArray[1] = data[index++];
        uintConversionHelperArray[2] = data[index++];
        uintConversionHelperArray[3] = data[index++];
        uint joystickangleBools = BitConverter.ToUInt32(uintConversionHelperArray, 0);
        // Running angle starts from the previous group's last p4 angle.
        byte lastV = current.p4.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            uint c = 1u << i;
            if ((joystickangleBools & c) != 0)
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.joystickAngle = data[index++];
                lastV = inp.p4.joystickAngle;
                replayToFill[ri + i] = inp;
            }
            else
            {
                InputPacketQuad inp = replayToFill[ri + i];
                inp.p4.joystickAngle = lastV;
                replayToFill[ri + i] = inp;
            }
        }
        // Offset just past the whole group, where the next group's player 1 block begins, or the
        // end of the data.
        return index;
    }
    private static void serialize32InputPacketsForPlayer1(List<InputPacketQuad> replay, InputPacketQuad current, List<byte> compressedReplay, int replayIndex)
    {
        // Writes one player-1 block for the 32 frames starting at replayIndex, measured against
        // current, the last frame of the previous group or a default quad for the first group.
        // replay needs at least replayIndex + 32 entries.
        byte used = 0;
        //calculate used   
        for (int i = 0; i < 32; i++)
        {
            // A flag bit is set when any frame differs from current's value for that field, not
            // when frames differ from each other, so a button held through the previous group's
            // last frame and all 32 frames here costs no bytes.
            if (replay[i + replayIndex].p1.jump != current.p1.jump)
            {
                used |= 0x01;
            }
            if (replay[i + replayIndex].p1.ab1 != current.p1.ab1)
            {
                used |= 0x02;
            }
            if (replay[i + replayIndex].p1.ab2 != current.p1.ab2)
            {
                used |= 0x04;
            }
            if (replay[i + replayIndex].p1.ab3 != current.p1.ab3)
            {
                used |= 0x08;
            }
            if (replay[i + replayIndex].p1.w != current.p1.w)
            {
                used |= 0x10;
            }
            if (replay[i + replayIndex].p1.a != current.p1.a)
            {
                used |= 0x20;
            }
            if (replay[i + replayIndex].p1.s != current.p1.s)
            {
                used |= 0x40;
            }
            if (replay[i + replayIndex].p1.d != current.p1.d)
            {
                used |= 0x80;
            }
        }
        // The flag byte comes first so the reader knows which masks follow.
        compressedReplay.Add(used);
        // test steps through the flag bits in the same order the reader checks them, and the masks
        // are appended in that order.
        uint test = 1;// 0x01;
        // Bit i of the mask is frame i's state, e.g. jump pressed only in frames 1 and 2 gives
        // 0x00000006.
        if ((used & test) != 0)
        {
            //jump
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.jump)
                    uintConversion |= (uint)c;
            }
            // GetBytes emits host order and no swap is applied, so this format is stored in the
            // writing machine's byte order.
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 2; //0x02;
        if ((used & test) != 0)
        {
            //ab1
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.ab1)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 4;// 0x04;
        if ((used & test) != 0)
        {
            //ab2
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.ab2)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 8; //0x08;
        if ((used & test) != 0)
        {
            //ab3
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.ab3)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 16; // 0x10;
        if ((used & test) != 0)
        {
            //w
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.w)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 32; // 0x20;
        if ((used & test) != 0)
        {
            //a
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.a)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 64; // 0x40;
        if ((used & test) != 0)
        {
            //s
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.s)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 128; // 0x80;
        if ((used & test) != 0)
        {
            //d
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p1.d)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        // The joystick is coded frame to frame: bit i is set when frame i's angle differs from the
        // previous frame's, starting from current's angle, e.g. current 10 and angles 10, 10, 20,
        // 20, 15, 15, ... set bits 2 and 4, mask 0x14.
        uint joystickChangeMask = 0;
        byte lastV = current.p1.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p1.joystickAngle != lastV)
            {
                uint pot = (uint)1 << i;
                joystickChangeMask |= pot;
                // lastV follows the previous frame, so only transitions are marked, not every
                // frame that differs from current.
                lastV = replay[i + replayIndex].p1.joystickAngle;
            }
        }
        // The 4-byte mask is always written, even when no angle changes.
        byte[] joystickMaskBytes = BitConverter.GetBytes(joystickChangeMask);
        compressedReplay.Add(joystickMaskBytes[0]);
        compressedReplay.Add(joystickMaskBytes[1]);
        compressedReplay.Add(joystickMaskBytes[2]);
        compressedReplay.Add(joystickMaskBytes[3]);
        // A second pass appends the new angles in frame order, one byte per set bit, so a block is
        // 1 + 4 * (flag bits) + 4 + (joystick bits) bytes; a player with no changes costs 5 bytes.
        lastV = current.p1.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p1.joystickAngle != lastV)
            {
                lastV = replay[i + replayIndex].p1.joystickAngle;
                compressedReplay.Add(replay[i + replayIndex].p1.joystickAngle);
            }
        }
    }
    private static void serialize32InputPacketsForPlayer2(List<InputPacketQuad> replay, InputPacketQuad current, List<byte> compressedReplay, int replayIndex)
    {
        // Same block layout as for player 1, built from the p2 fields and appended directly after
        // player 1's block.
        byte used = 0;
        //calculate used   
        for (int i = 0; i < 32; i++)
        {
            // Each field is compared with the previous group's last p2 value to decide whether its
            // mask is needed.
            if (replay[i + replayIndex].p2.jump != current.p2.jump)
            {
                used |= 0x01;
            }
            if (replay[i + replayIndex].p2.ab1 != current.p2.ab1)
            {
                used |= 0x02;
            }
            if (replay[i + replayIndex].p2.ab2 != current.p2.ab2)
            {
                used |= 0x04;
            }
            if (replay[i + replayIndex].p2.ab3 != current.p2.ab3)
            {
                used |= 0x08;
            }
            if (replay[i + replayIndex].p2.w != current.p2.w)
            {
                used |= 0x10;
            }
            if (replay[i + replayIndex].p2.a != current.p2.a)
            {
                used |= 0x20;
            }
            if (replay[i + replayIndex].p2.s != current.p2.s)
            {
                used |= 0x40;
            }
            if (replay[i + replayIndex].p2.d != current.p2.d)
            {
                used |= 0x80;
            }
        }
        // Flag byte for p2, read back by read32InputPacketsForPlayer2.
        compressedReplay.Add(used);
        uint test = 1;// 0x01;
        if ((used & test) != 0)
        {
            //jump
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.jump)
                    uintConversion |= (uint)c;
            }
            // Host-order bytes, without a swap, as for player 1.
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 2; //0x02;
        if ((used & test) != 0)
        {
            //ab1
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.ab1)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 4;// 0x04;
        if ((used & test) != 0)
        {
            //ab2
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.ab2)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 8; //0x08;
        if ((used & test) != 0)
        {
            //ab3
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.ab3)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 16; // 0x10;
        if ((used & test) != 0)
        {
            //w
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.w)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 32; // 0x20;
        if ((used & test) != 0)
        {
            //a
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.a)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 64; // 0x40;
        if ((used & test) != 0)
        {
            //s
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.s)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 128; // 0x80;
        if ((used & test) != 0)
        {
            //d
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p2.d)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        // Joystick mask for p2, with transitions counted from the previous group's last p2 angle.
        uint joystickChangeMask = 0;
        byte lastV = current.p2.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p2.joystickAngle != lastV)
            {
                uint pot = (uint)1 << i;
                joystickChangeMask |= pot;
                lastV = replay[i + replayIndex].p2.joystickAngle;
            }
        }
        byte[] joystickMaskBytes = BitConverter.GetBytes(joystickChangeMask);
        compressedReplay.Add(joystickMaskBytes[0]);
        compressedReplay.Add(joystickMaskBytes[1]);
        compressedReplay.Add(joystickMaskBytes[2]);
        compressedReplay.Add(joystickMaskBytes[3]);
        // Appends the changed p2 angles in frame order, one byte per set mask bit.
        lastV = current.p2.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p2.joystickAngle != lastV)
            {
                lastV = replay[i + replayIndex].p2.joystickAngle;
                compressedReplay.Add(replay[i + replayIndex].p2.joystickAngle);
            }
        }
    }
    private static void serialize32InputPacketsForPlayer3(List<InputPacketQuad> replay, InputPacketQuad current, List<byte> compressedReplay, int replayIndex)
    {
        // Block for p3, appended after player 2's block with the same layout.
        byte used = 0;
        //calculate used   
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p3.jump != current.p3.jump)
            {
                used |= 0x01;
            }
            if (replay[i + replayIndex].p3.ab1 != current.p3.ab1)
            {
                used |= 0x02;
            }
            if (replay[i + replayIndex].p3.ab2 != current.p3.ab2)
            {
                used |= 0x04;
            }
            if (replay[i + replayIndex].p3.ab3 != current.p3.ab3)
            {
                used |= 0x08;
            }
            if (replay[i + replayIndex].p3.w != current.p3.w)
            {
                used |= 0x10;
            }
            if (replay[i + replayIndex].p3.a != current.p3.a)
            {
                used |= 0x20;
            }
            if (replay[i + replayIndex].p3.s != current.p3.s)
            {
                used |= 0x40;
            }
            if (replay[i + replayIndex].p3.d != current.p3.d)
            {
                used |= 0x80;
            }
        }
        // Flag byte for p3; its set bits tell the reader how many 4-byte masks follow.
        compressedReplay.Add(used);
        uint test = 1;// 0x01;
        if ((used & test) != 0)
        {
            //jump
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.jump)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 2; //0x02;
        if ((used & test) != 0)
        {
            //ab1
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.ab1)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 4;// 0x04;
        if ((used & test) != 0)
        {
            //ab2
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.ab2)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 8; //0x08;
        if ((used & test) != 0)
        {
            //ab3
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.ab3)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 16; // 0x10;
        if ((used & test) != 0)
        {
            //w
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.w)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 32; // 0x20;
        if ((used & test) != 0)
        {
            //a
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.a)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 64; // 0x40;
        if ((used & test) != 0)
        {
            //s
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.s)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 128; // 0x80;
        if ((used & test) != 0)
        {
            //d
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p3.d)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        // Joystick change mask for p3, starting from current's p3 angle.
        uint joystickChangeMask = 0;
        byte lastV = current.p3.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p3.joystickAngle != lastV)
            {
                uint pot = (uint)1 << i;
                joystickChangeMask |= pot;
                lastV = replay[i + replayIndex].p3.joystickAngle;
            }
        }
        byte[] joystickMaskBytes = BitConverter.GetBytes(joystickChangeMask);
        compressedReplay.Add(joystickMaskBytes[0]);
        compressedReplay.Add(joystickMaskBytes[1]);
        compressedReplay.Add(joystickMaskBytes[2]);
        compressedReplay.Add(joystickMaskBytes[3]);
        // Changed p3 angles follow, in frame order.
        lastV = current.p3.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p3.joystickAngle != lastV)
            {
                lastV = replay[i + replayIndex].p3.joystickAngle;
                compressedReplay.Add(replay[i + replayIndex].p3.joystickAngle);
            }
        }
    }
    private static void serialize32InputPacketsForPlayer4(List<InputPacketQuad> replay, InputPacketQuad current, List<byte> compressedReplay, int replayIndex)
    {
        // Block for p4, the last block of each group.
        byte used = 0;
        //calculate used   
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p4.jump != current.p4.jump)
            {
                used |= 0x01;
            }
            if (replay[i + replayIndex].p4.ab1 != current.p4.ab1)
            {
                used |= 0x02;
            }
            if (replay[i + replayIndex].p4.ab2 != current.p4.ab2)
            {
                used |= 0x04;
            }
            if (replay[i + replayIndex].p4.ab3 != current.p4.ab3)
            {
                used |= 0x08;
            }
            if (replay[i + replayIndex].p4.w != current.p4.w)
            {
                used |= 0x10;
            }
            if (replay[i + replayIndex].p4.a != current.p4.a)
            {
                used |= 0x20;
            }
            if (replay[i + replayIndex].p4.s != current.p4.s)
            {
                used |= 0x40;
            }
            if (replay[i + replayIndex].p4.d != current.p4.d)
            {
                used |= 0x80;
            }
        }
        // Flag byte for p4.
        compressedReplay.Add(used);
        uint test = 1;// 0x01;
        if ((used & test) != 0)
        {
            //jump
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.jump)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 2; //0x02;
        if ((used & test) != 0)
        {
            //ab1
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.ab1)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 4;// 0x04;
        if ((used & test) != 0)
        {
            //ab2
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.ab2)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 8; //0x08;
        if ((used & test) != 0)
        {
            //ab3
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.ab3)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 16; // 0x10;
        if ((used & test) != 0)
        {
            //w
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.w)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 32; // 0x20;
        if ((used & test) != 0)
        {
            //a
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.a)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 64; // 0x40;
        if ((used & test) != 0)
        {
            //s
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.s)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        test = 128; // 0x80;
        if ((used & test) != 0)
        {
            //d
            uint uintConversion = 0;
            for (int i = 0; i < 32; i++)
            {
                uint c = (uint)1 << i;
                if (replay[i + replayIndex].p4.d)
                    uintConversion |= (uint)c;
            }
            byte[] data = BitConverter.GetBytes(uintConversion);
            compressedReplay.Add(data[0]);
            compressedReplay.Add(data[1]);
            compressedReplay.Add(data[2]);
            compressedReplay.Add(data[3]);
        }
        // Joystick change mask for p4, starting from current's p4 angle.
        uint joystickChangeMask = 0;
        byte lastV = current.p4.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p4.joystickAngle != lastV)
            {
                uint pot = (uint)1 << i;
                joystickChangeMask |= pot;
                lastV = replay[i + replayIndex].p4.joystickAngle;
            }
        }
        byte[] joystickMaskBytes = BitConverter.GetBytes(joystickChangeMask);
        compressedReplay.Add(joystickMaskBytes[0]);
        compressedReplay.Add(joystickMaskBytes[1]);
        compressedReplay.Add(joystickMaskBytes[2]);
        compressedReplay.Add(joystickMaskBytes[3]);
        // Changed p4 angles follow; the next group's blocks start directly after them.
        lastV = current.p4.joystickAngle;
        for (int i = 0; i < 32; i++)
        {
            if (replay[i + replayIndex].p4.joystickAngle != lastV)
            {
                lastV = replay[i + replayIndex].p4.joystickAngle;
                compressedReplay.Add(replay[i + replayIndex].p4.joystickAngle);
            }
        }
    }
    public static byte[] SerializeReplay_compressed(List<InputPacketQuad> replay, byte[] startRequestEncoded)
    {
        // A growable list, since block sizes depend on the data.
        List<byte> compressedReplay = new List<byte>();
        // Same padding as SerializeReplay: the caller's list is extended to a multiple of 32,
        // gaining a full extra group when it already is one, and an empty list throws.
        int lastAdd = 32 - (replay.Count % 32);
        uint lastSeqNum = replay[replay.Count - 1].p1.seqNumber;
        for (int i = 0; i < lastAdd; i++)
        {
            InputPacketQuad inp = new InputPacketQuad();
            inp.p1 = new InputPacket() { seqNumber = lastSeqNum };
            inp.p2 = new InputPacket() { seqNumber = lastSeqNum };
            inp.p3 = new InputPacket() { seqNumber = lastSeqNum };
            inp.p4 = new InputPacket() { seqNumber = lastSeqNum };
            replay.Add(inp);
        }
        // The delta baseline for the first group is a default quad; ReadCompressedReplay starts
        // from the same default, so both sides agree.
        InputPacketQuad lastInputs = new InputPacketQuad();
        // The whole startRequestEncoded array is copied, while ReadCompressedReplay starts
        // decoding input at offset startRequestPacketSize, so the array must be exactly that long
        // for the two to line up.
        for (int i = 0; i < startRequestEncoded.Length; i++)
            compressedReplay.Add(startRequestEncoded[i]);
        int replayIndex = 0;
        while (replayIndex < replay.Count)
        {
            // Blocks go out for players 1 to 4 in each group, the order ReadCompressedReplay reads
            // them.
            serialize32InputPacketsForPlayer1(replay, lastInputs, compressedReplay, replayIndex);
            serialize32InputPacketsForPlayer2(replay, lastInputs, compressedReplay, replayIndex);
            serialize32InputPacketsForPlayer3(replay, lastInputs, compressedReplay, replayIndex);
            serialize32InputPacketsForPlayer4(replay, lastInputs, compressedReplay, replayIndex);

            replayIndex += 32;
            // The last frame of the group just written becomes the baseline for the next group.
            lastInputs = replay[replayIndex - 1];
        }
        return compressedReplay.ToArray();

    }

    public static Queue<InputPacketQuad> ReadCompressedReplay(byte[] compressedReplay, out StartRequestPacket startRequest)
    {
        // Scratch arrays shared by the header decode and every block.
        byte[] ushortConversionHelperArray = new byte[2];
        byte[] uintConversionHelperArray = new byte[4];
        byte[] ulongConversionHelperArray = new byte[8];
        // Frames are collected in a list first so sequence numbers can be assigned afterwards.
        List<InputPacketQuad> replayToBe = new List<InputPacketQuad>();
        // The header is read from offset 0 with the same decoder the plain replay uses.
        startRequest = ReadStartRequest(compressedReplay, ref uintConversionHelperArray, ref ulongConversionHelperArray, ref ushortConversionHelperArray);
        int index = startRequestPacketSize;
        InputPacketQuad lastInputs = new InputPacketQuad();
        // Number of frames decoded so far, always a multiple of 32.
        int lastCount = 0;
        // Each pass decodes one 32-frame group and ends at the end of the data; a truncated block
        // throws from an array index.
        while (index < compressedReplay.Length)
        {
            // Prefills 32 copies of the previous group's last frame; the per-player readers then
            // overwrite only the fields whose flag or joystick bit is set.
            for (int i = 0; i < 32; i++)
            {
                InputPacketQuad ni = lastInputs;
                replayToBe.Add(ni);
            }
            // Each reader returns the offset after its block, so the calls must stay in player
            // order 1 to 4.
            index = read32InputPacketsForPlayer1(replayToBe, lastInputs, compressedReplay, index, ref uintConversionHelperArray);
            index = read32InputPacketsForPlayer2(replayToBe, lastInputs, compressedReplay, index, ref uintConversionHelperArray);
            index = read32InputPacketsForPlayer3(replayToBe, lastInputs, compressedReplay, index, ref uintConversionHelperArray);
            index = read32InputPacketsForPlayer4(replayToBe, lastInputs, compressedReplay, index, ref uintConversionHelperArray);
            lastCount += 32;
            // Baseline for the next group, mirroring the writer's update of lastInputs.
            lastInputs = replayToBe[lastCount - 1];
        }
        // Sequence numbers are not stored in the compressed data, so frames are renumbered from 1:
        // frame i gets i + 1 for all four players. The padding frames added by the writer are
        // included and numbered too.
        for (int i = 0; i < replayToBe.Count; i++)
        {
            InputPacketQuad t = replayToBe[i];
            t.p1.seqNumber = (uint)(i + 1);
            t.p2.seqNumber = (uint)(i + 1);
            t.p3.seqNumber = (uint)(i + 1);
            t.p4.seqNumber = (uint)(i + 1);
            replayToBe[i] = t;
        }
        // Returned in frame order.
        Queue<InputPacketQuad> ret = new Queue<InputPacketQuad>();
        for (int i = 0; i < replayToBe.Count; i++)
            ret.Enqueue(replayToBe[i]);
        return ret;
    }

    private static void ReadInputPackets(InputPacketUpdate update, ref InputPacket[] inputPackets)
    {
        // Expands one update into inputPackets.Length packets: bit i of every mask and
        // joystickAngle[i] go to packet i. Callers pass 32-element arrays, matching the 32
        // joystick bytes.
        for (int i = 0; i < inputPackets.Length; i++)
        {
            uint pot = 1u << i;
            // A new InputPacket per slot, so seqNumber and every other field not set below keep
            // their defaults and the slot's previous contents are replaced.
            InputPacket inp = new InputPacket();
            inp.jump = (update.jump & pot) != 0;
            inp.ab1 = (update.ab1 & pot) != 0;
            inp.ab2 = (update.ab2 & pot) != 0;
            inp.ab3 = (update.ab3 & pot) != 0;
            inp.select = (update.select & pot) != 0;
            inp.start = (update.start & pot) != 0;

            // The movement masks are decoded only when the update carried them; otherwise these
            // fields come from whatever the unread masks hold.
            inp.w = (update.w & pot) != 0;
            inp.a = (update.a & pot) != 0;
            inp.s = (update.s & pot) != 0;
            inp.d = (update.d & pot) != 0;
            inp.joystickAngle = update.joystickAngle[i];
            // The update's single delay buffer size is copied into every frame.
            inp.targetDelayBufferSize = update.targetDelayBufferSize;
            inputPackets[i] = inp;
        }
    }
}
