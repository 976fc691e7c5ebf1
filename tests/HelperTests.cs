/*
 * Calls the adapter's helpers directly, with no process started: protobuf conversion, the robot
 * and client id tables, bit fields, CRCs, the S1 decoder given an oversized header, the
 * sequence-number filter and the shared timers.
 */
using System.Text;
using Google.Protobuf.WellKnownTypes;
using Xunit;

public class HelperTests
{
    [Fact]
    public void ProtobufConverterRoundTrips()
    {
        var message = new StringValue { Value = "robot 3" };
        byte[] bytes = ProtobufConverter.Serialize(message);

        Assert.Equal(message, ProtobufConverter.Deserialize<StringValue>(bytes));
        Assert.Equal(message, ProtobufConverter.Deserialize(ProtobufConverter.Serializes(message), typeof(StringValue)));
    }

    [Fact]
    public void UserIDConvertorAnswersFromTheShippedTable()
    {
        // The table is loaded from the Config folder in the test output before any lookup below.
        RobotLoginConfig.LoadConfig(Path.Combine(AppContext.BaseDirectory, "Config", "GateStandardRobotType.csv"));
        byte type = 0, id = 0;

        UserIDConvertor.GetRobotTypeAndID(102, ref type, ref id);
        Assert.Equal((RobotType.SAPPER, (byte)102), (type, id));
        UserIDConvertor.GetRobotTypeAndID(UserID.ENV_MAINBUFF2, ref type, ref id);
        Assert.Equal((DeviceID.ENV_MAINBUFF, (byte)2), (type, id));
        Assert.Equal(UserID.ENV_MAINBUFF2, UserIDConvertor.GetRobotUserID(DeviceID.ENV_MAINBUFF, 2));
        Assert.Equal(UserID.ENV_BLUEMOTODOOR, UserIDConvertor.GetRobotUserID(DeviceID.CLIENT_RED_MONITOR, 2));
        Assert.Equal(7, UserIDConvertor.GetRobotUserID(DeviceID.SENTRY, 7));
        Assert.Equal(3, UserIDConvertor.GetRobotID(3));
        Assert.Equal(0, UserIDConvertor.GetRobotID(UserID.CLIENT1));

        // Ids 1-11 and 101-111 must map to an index and back; 101 has index 11, and 12, outside
        // both ranges, gets 0.
        foreach (int robot in Enumerable.Range(1, 11).Concat(Enumerable.Range(101, 11)))
        {
            Assert.Equal(robot, UserIDConvertor.GetRobotIDByIndex(UserIDConvertor.GetRobotIndexByID(robot)));
        }
        Assert.Equal(11, UserIDConvertor.GetRobotIndexByID(101));
        Assert.Equal(0, UserIDConvertor.GetRobotIndexByID(12));
    }

    [Fact]
    public void ClientAndRobotIdsInvertEachOther()
    {
        foreach (int client in Enumerable.Range(41, 7).Concat(Enumerable.Range(51, 7)))
        {
            // Client ids 41-47 and 51-57 must map to a robot id and type that lead back to the
            // same client; client 48 and robot 3 of type 6 give zeros.
            var (robotId, robotType) = AdapterSvrMgr.Instance.getRobotInfo_By_ClientID((byte)client);
            Assert.Equal(client, AdapterSvrMgr.Instance.getClientID_By_RobotID(robotId, robotType));
        }
        Assert.Equal(((byte)0, (byte)0), AdapterSvrMgr.Instance.getRobotInfo_By_ClientID(48));
        Assert.Equal(0, AdapterSvrMgr.Instance.getClientID_By_RobotID(3, 6));
    }

    [Fact]
    public void EachHpChangeCauseHasItsOwnDescription()
    {
        Assert.Equal("服务器杀死", HpChangeType.HpChangeDescription[HpChangeType.SERVER_KILL]);
        Assert.Equal("飞镖", HpChangeType.HpChangeDescription[HpChangeType.HIT_MISSILE]);
        // The array length is the last cause plus one, so each cause constant up to
        // RECOVER_PERFORMANCE indexes its own text.
        Assert.Equal(HpChangeType.RECOVER_PERFORMANCE + 1, HpChangeType.HpChangeDescription.Length);
    }

    [Fact]
    public void S1DecoderWaitsForABodyLongerThanItsBuffer()
    {
        // An S1 header whose dataLen (byte 4) is 0xFFFFFFFF, then 4 bytes.
        var frame = new byte[16];
        BitConverter.GetBytes(9000).CopyTo(frame, 0);
        BitConverter.GetBytes(uint.MaxValue).CopyTo(frame, 4);
        var input = DotNetty.Buffers.Unpooled.WrappedBuffer(frame);

        // Only 4 body bytes follow a dataLen of 0xFFFFFFFF, so Decode must return null and consume
        // nothing, leaving all 16 bytes readable.
        Assert.Null(S1ProtoDecoder.Decode(input));
        Assert.Equal(16, input.ReadableBytes);
    }

    [Fact]
    public void BitHelpersReadAndWriteFields()
    {
        // 0xB4 is 1011 0100; the three bits starting at bit 2 are 101, which is 5.
        Assert.Equal(5, ProtoManager.GetBitValue(0xB4, 2, 3));
        byte b = 0xFF;
        // Bits 4 and 5 of 0xFF become binary 10, which clears bit 4 and gives 0xEF.
        ProtoManager.SetBitValue(ref b, 2, 4, 2);
        Assert.Equal(0xEF, b);

        ushort lenVer = 0;
        // A 12-bit length of 0x123 in bits 0-11 and version 1 in bits 12-15 give 0x1123, the
        // packing that Wire.V1 uses for datalen and version.
        ProtoManager.SetBitValueFromUInt16(ref lenVer, 0x123, 0, 12);
        ProtoManager.SetBitValueFromUInt16(ref lenVer, 1, 12, 4);
        Assert.Equal(0x1123, lenVer);
        Assert.Equal(0x123, ProtoManager.GetBitValueFromUInt16(lenVer, 0, 12));
        Assert.Equal(1, ProtoManager.GetBitValueFromUInt16(lenVer, 12, 4));
        // Five bits starting at bit 12 run past the 16 bits of a ushort, so an exception is
        // expected.
        Assert.Throws<Exception>(() => ProtoManager.GetBitValueFromUInt16(lenVer, 12, 5));
    }

    [Fact]
    public void CrcsAreTheNamedStandardOnes()
    {
        // Offset 1 skips the x, so both CRCs cover the nine bytes "123456789".
        byte[] check = Encoding.ASCII.GetBytes("x123456789");
        Assert.Equal(0xA1, CRCCheck.GetCRC8(check, 1, 9));
        Assert.Equal(0x4B37, CRCCheck.GetCRC16(check, 1, 9));
    }

    [Fact]
    public void SeqNumFilterPassesEachSeqnumOnceAcrossTheWrap()
    {
        var filter = new ProtoSeqNumFilter();
        // 65534, 1 and 65535 are each new and pass; a second 65535 or 1 is rejected, while 0, just
        // past the wrap, is still new.
        Assert.True(filter.RecordSequence(65534));
        Assert.True(filter.RecordSequence(1));
        Assert.True(filter.RecordSequence(65535));
        Assert.False(filter.RecordSequence(65535));
        Assert.False(filter.RecordSequence(1));
        Assert.True(filter.RecordSequence(0));
    }

    [Fact]
    public void SharedTimersFireTheirCount()
    {
        var timers = new TimerMgrShared();
        int once = 0, endless = 0;
        // The once timer has a count of 1 and the endless one -1. Over 400 ms of Update calls at a
        // 0.05f interval, 4 to 8 endless firings are accepted, which leaves room for the 5 ms
        // sleeps and for scheduling.
        timers.AddTimer(-1, 0.05f, 1L, (id, count) => ++once);
        timers.AddTimer(-1, 0.05f, -1L, (id, count) => ++endless);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 400)
        {
            timers.Update();
            Thread.Sleep(5);
        }

        Assert.Equal(1, once);
        Assert.InRange(endless, 4, 8);
    }
}
