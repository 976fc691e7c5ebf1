/*
 * Per-connection record of a robot type and id, one byte each.
 */
using DotNetty.Transport.Channels;

public class LastRecvProtoInfo
{
    public byte robot_type;
    public byte robot_id;
}
