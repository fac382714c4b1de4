/*
 * Two structs hold raw packet fields, exposing a byte as an enum via read-only cast properties.
 */
using UnityEngine.UI;
using UnityEngine;
public struct UICommunicationPacket
{
    public byte packetType;

    public UIPacketType PacketTypeAsEnum
    {
        get
        {
            // No range check: a byte not defined in the enum yields an unnamed enum value.
            return (UIPacketType)packetType;
        }
    }
}

public struct Ack
{
    public byte playerId;
    public byte level;
    public uint seqNumber;

    public UIPingType PacketTypeAsEnum
    {
        get
        {
            return (UIPingType)playerId;
        }
    }
}
