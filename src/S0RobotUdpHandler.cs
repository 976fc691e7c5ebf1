/*
 * Receives robot UDP datagrams on the wifi or video channel. It finds the frame header and decodes
 * the frame by its version field. It then ties the frame to a translator, found by sender hash or
 * deployed from a uid carried by login or heartbeat requests, and posts receive and retransmission
 * events. Deploying opens a TCP connection asynchronously and registers the new translator only
 * when that connection completes. The subclasses set the channel type and table delegates in
 * ChannelRegistered, and ChannelRead depends on them. The TCP handlers collect stream bytes in a
 * per-channel buffer, decode S1 frames in a loop and post them under a uid. On inactivity they
 * release the buffer and post a translator delete event.
 */
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Common.Utilities;
using System;
using NLog;
using System.Text;
using SASCore;
using System.Net;
using DotNetty.Buffers;
using Shell = AdapterSvrS0.Shell;

/**
 * UDP接收数据
 * */
public class S0RobotUdpHandler : MyChannelHandlerAdapter
{
    /// <summary>
    /// These delegates let each subclass bind its own endpoint-to-channel table; FuncAddChannel is
    /// handed to DeployTranslator, which calls it once the TCP connection completes.
    /// </summary>
    protected delegate int AddChannelDelegate(EndPoint key, IChannel val);
    protected delegate bool ExistChannelDelegate(EndPoint key);
    protected delegate IChannel GetChannelDelegate(EndPoint key);

    protected AddChannelDelegate FuncAddChannel;
    protected GetChannelDelegate FuncGetChannel;
    protected ExistChannelDelegate FuncExistChannel;

    /// <summary>
    /// Either "udp_wifi" or "udp_video" as set by the subclasses; it goes into logs,
    /// SetVistorChannel, recvEvent.channel_type and the mirror header type.
    /// </summary>
    protected String mChannelType;
    public override void ChannelRead(IChannelHandlerContext context, Object message)
    {
        DatagramPacket packet = message as DatagramPacket;
        // The sender's hash is the key for finding an existing translator through its visitor
        // channel.
        Int32 hashPoint = packet.Sender.GetHashCode();
        // Taken before the header scan consumes bytes, so the count covers the whole datagram,
        // including any bytes skipped in front of the header.
        UInt32 datalen = (UInt32)packet.Content.ReadableBytes;

        // Datagrams whose sender hash equals this constant are dropped with an error log before
        // any decoding.
        if (hashPoint == -1630021378)
        {
            ReleaseData(message, $"[S0Robot {mChannelType} Handler Error] 源IP地址为0");
            return;
        }
        

        #region *** 流量镜像： 发送数据到镜像服务器 ***
        // Mirroring runs before the header scan and reads without moving the reader index, so the
        // mirror gets the datagram as received.
        if (AdapterSvrS0Config.SendTrafficToMirrorServer)
            SendToMirror(packet, packet.Content);
        #endregion

        Boolean IsFindHead = false;
        // Bytes are consumed one at a time until the byte at ReaderIndex is the header value; the
        // header byte itself stays unread. For example, [a, b, header, ...] consumes two bytes.
        while (packet.Content.IsReadable())//定位数据包头
        {
            var readableIndex = packet.Content.ReaderIndex;
            var readByte = packet.Content.GetByte(readableIndex);
            if (readByte == ProtoFlag.DEF_FIXED_FRAME_HEADER)
            {
                IsFindHead = true;
                break;
            }
            packet.Content.ReadByte();
        }

        if (IsFindHead == false)
        {
            ReleaseData(message, $"[S0Robot {mChannelType} Handler Error] 定位不到包头");
            return;
        }

        // At least 3 bytes are needed because the header is followed by the two-byte little-endian
        // field read below at ReaderIndex + 1.
        if (packet.Content.ReadableBytes < 3)
        {
            ReleaseData(message, $"[S0Robot {mChannelType} Handler Error] 数据包长度不足");
            return;
        }

        Translator translator = null;

        //1 判断是否为已知Translator
        Int64 uid_client = 0;


        Byte s0_id = 0;
        Byte s0_type = 0;
        // A known translator supplies the uid, so GetUIDFromProto is only consulted for senders
        // with no translator yet.
        translator = AdapterSvrMgr.Instance.getTranslator_From_VistorChannel(hashPoint);
        if (translator != null)
        {
            uid_client = translator.m_data.m_uid;
        }
        //4 RecvProto Event
        ToAdapterSvr_RecvProtoEvent recvEvent = null;
        UInt16 lenVer = packet.Content.GetUnsignedShortLE(packet.Content.ReaderIndex + 1);
        UInt16 seq = BitConverter.ToUInt16(packet.Content.Array, 2);
        // The version is a 4-bit field of lenVer taken at position 12: 0 selects the V3 decoder
        // and 1 selects V1. Any other value leaves recvEvent null, so the datagram is released at
        // the end without a log.
        var version = ProtoManager.GetBitValueFromUInt16(lenVer, 12, 4);
        if (version == 0x0)
        {
            recvEvent = S0ProtoRobotDecoder.DecodeV3(packet.Content);
            if (recvEvent != null)
            {
                ProtoV3Header v3header = recvEvent.s0rheader as ProtoV3Header;
                if (uid_client == 0)
                {
                    uid_client = GetUIDFromProto(v3header.protoid, v3header.robot.type, v3header.robot.id, recvEvent.s0rbody, packet.Sender);
                }

                s0_id = v3header.robot.id;
                s0_type = v3header.robot.type;
            }
        }
        if (version == 0x1)
        {
            recvEvent = S0ProtoRobotDecoder.DecodeV1(packet.Content);
            if (recvEvent != null)
            {
                ProtoV1Header v1header = recvEvent.s0rheader as ProtoV1Header;
                if (uid_client == 0)
                {
                    uid_client = GetUIDFromProto(v1header.protoid, v1header.robot.type, v1header.robot.id, recvEvent.s0rbody, packet.Sender);
                }

                s0_id = v1header.robot.id;
                s0_type = v1header.robot.type;

            }
        }

        if (recvEvent != null)
        {
            //2 如果不是已知Translator，需要部署
            if (translator == null)
            {
                // A uid of 0 means the frame was neither a login nor a new heartbeat request, so
                // it is dropped silently until the robot sends one of those.
                if (uid_client == 0) //协议中没有uid时，无法部署
                {
                    ReleaseData(message, null);
                    return;
                }
                // DeployTranslator returns null while a new TCP connection is still pending. The
                // event below is then still delivered with this uid, and the translator is
                // registered later by the connection's continuation.
                translator = DeployTranslator(uid_client, s0_id, s0_type, packet, FuncAddChannel);

            }
            //3 SetVistorChannel
            if (translator != null)
            {
                // Each accepted datagram records the latest sender endpoint for this channel type
                // on the translator.
                translator.m_data.SetVistorChannel(mChannelType, packet.Sender);
            }

            // For redundant-link robot types, once a translator has a nonzero bound robot id and
            // type, frames that carry a different id or type are dropped and logged. The bound
            // values are set by DeployTranslator.
            if (AdapterSvrMgr.Instance.IsSupportRedundantLink(s0_type) && translator != null && translator.m_data != null)
            {
                var boundRobotId = translator.m_data.m_s0_id;
                var boundRobotType = translator.m_data.m_s0_type;
                if (boundRobotId != 0 && boundRobotType != 0)
                {
                    if (!(s0_id == boundRobotId && s0_type == boundRobotType))
                    {
                        ReleaseData(message, $"[S0Robot {mChannelType} Handler Error] 收到了串图传的包 当前：{boundRobotId} {boundRobotType} 串图传：{s0_id} {s0_type}");
                        return;
                    }
                }
            }

            recvEvent.uid = uid_client;
            recvEvent.channel_type = mChannelType;
            // The robot type and id of the last received frame are recorded per uid, taken from
            // whichever header version was decoded.
            if (recvEvent.s0rptype == DecoderSelecType.V1_Decoder)
            {
                LastRecvProtoInfo info = new LastRecvProtoInfo();
                ProtoV1Header v1Header = recvEvent.s0rheader as ProtoV1Header;
                info.robot_type = v1Header.robot.type;
                info.robot_id = v1Header.robot.id;

                AdapterSvrMgr.Instance.AddToLastRecvList(recvEvent.uid, info);
            }
            else if (recvEvent.s0rptype == DecoderSelecType.V3_Decoder)
            {
                LastRecvProtoInfo info = new LastRecvProtoInfo();
                ProtoV3Header v3Header = recvEvent.s0rheader as ProtoV3Header;
                info.robot_type = v3Header.robot.type;
                info.robot_id = v3Header.robot.id;

                AdapterSvrMgr.Instance.AddToLastRecvList(recvEvent.uid, info);
            }

            recvEvent.datalen = datalen;



            // The receive event is queued before the retransmission events below are posted.
            AdapterSvrMgr.Instance.SendRecvProtoEvent(recvEvent.uid, recvEvent);




            if (recvEvent.s0rptype == DecoderSelecType.V1_Decoder)
            {
                ProtoV1Header v1Header = recvEvent.s0rheader as ProtoV1Header;
                // A V1 FAST packet posts a stop-retransmit event, and an ack_type of 1 posts a
                // retransmission ack back to the robot; a frame can trigger both.
                if (v1Header.pack_type == ProtoPackType.PROTO_TYPE_FAST)// 解除中断重传事件
                {
                    ToAdapterSvr_StopRetransmitEvent eventst = new ToAdapterSvr_StopRetransmitEvent(recvEvent);
                    AdapterSvr.CurrInstance.PostEvent(-1, eventst);
                }

                if (v1Header.ack_type == 1)// 解除中断重传事件
                {
                    ToS0Robot_SendRetransmissionAckEvent eventack = new ToS0Robot_SendRetransmissionAckEvent(recvEvent);
                    AdapterSvr.CurrInstance.PostEvent(-1, eventack);
                }
            }
        }
        // Every exit from ChannelRead clears and releases the datagram exactly once, either here
        // or through ReleaseData.
        packet.Content.Clear();
        ReferenceCountUtil.Release(message);
    }


    /// <summary>
    /// Clears and releases the datagram. A non-null msg is logged to both the shell and the logger,
    /// and a null msg makes the drop silent.
    /// </summary>
    protected void ReleaseData(Object message, String msg = null)
    {
        (message as DatagramPacket).Content.Clear();
        ReferenceCountUtil.Release(message);
        if (msg != null)
        {
            AdapterSvrS0.Shell.LogError_Debug(LogType.Log_Other, 0, msg);
            Logger.LogInfo(msg);
        }
    }


    //构造UDP转发标识头
    private byte[] CreateUdpHeader(String ip, int port, ChannelType channelType)
    {
        // The mirror header is 64 bytes: byte 0 is the channel type, bytes 1–40 hold the UTF-8 IP
        // text cut to 40 bytes, and bytes 41–42 hold the port in big-endian order, with the rest
        // zero. Port 8080 (0x1F90) becomes 0x1F, 0x90.
        byte[] headerBytes = new byte[64];

        // Byte 0: 类型
        headerBytes[0] = (byte)channelType;

        // Byte 1-40: IP地址 (UTF8编码，最多40字节)
        byte[] ipBytes = Encoding.UTF8.GetBytes(ip);
        Array.Copy(ipBytes, 0, headerBytes, 1, Math.Min(ipBytes.Length, 40));

        // Byte 41-42: 端口号 (大端序uint16)
        byte[] portBytes = BitConverter.GetBytes((ushort)port);
        // BitConverter gives host byte order, so the bytes are reversed on little-endian hosts to
        // put the high byte first.
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(portBytes);
        }
        Array.Copy(portBytes, 0, headerBytes, 41, 2);

        // Byte 43-63: 保留 (填充0)
        for (int i = 43; i < 64; i++)
        {
            headerBytes[i] = 0x00;
        }

        return headerBytes;
    }

    /// <summary>
    /// 发送数据到镜像服务器
    /// </summary>
    private void SendToMirror(DatagramPacket packet, IByteBuffer content)
    {
        // Any exception is only written to the console, so a mirror failure never stops the
        // receive path. The sender is read as an IPEndPoint for its address and port.
        try
        {
            // 1. 获取原始发送方的IP和端口
            var senderEndPoint = packet.Sender as IPEndPoint;
            string originIp = senderEndPoint.Address.ToString();
            int originPort = senderEndPoint.Port;

            ChannelType localchannelType;
            // Only the two known channel strings map to a channel type; anything else is tagged
            // unknown.
            if (mChannelType == "udp_wifi")
            {
                localchannelType = ChannelType.robotWifi;
            }
            else if (mChannelType == "udp_video")
            {
                localchannelType = ChannelType.robotVideo;
            }
            else
            {
                localchannelType = ChannelType.unknown;
            }

            // 2. 创建64字节的自定义头部
            byte[] udpHeader = CreateUdpHeader(originIp, originPort, localchannelType);

            // 3. 提取原始数据包内容
            var packetBytes = new byte[content.ReadableBytes];
            // GetBytes with an explicit index leaves ReaderIndex unchanged, so the header scan
            // that follows still sees every byte.
            content.GetBytes(content.ReaderIndex, packetBytes);

            // 4. 组合头部和数据包
            byte[] combinedData = new byte[udpHeader.Length + packetBytes.Length];
            Array.Copy(udpHeader, combinedData, udpHeader.Length);
            Array.Copy(packetBytes, 0, combinedData, udpHeader.Length, packetBytes.Length);

            // The combined bytes go to loopback port 61234 through the network handler's shared
            // socket; if that socket is null nothing is sent.
            IPAddress address = IPAddress.Parse("127.0.0.1");
            var port = 61234;
            // 复用Socket实例
            var endPoint = new IPEndPoint(address, port);
            if (AdapterSvrMgr.Instance.m_network_handler._udpSocket != null)
            {
                AdapterSvrMgr.Instance.m_network_handler._udpSocket.SendTo(combinedData, endPoint);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[S0Robot Handler Error] UDP发送数据异常: {ex.Message}");
        }
    }

    /// <summary>
    /// Only login requests and new heartbeat requests yield a uid; every other protocol id returns
    /// 0. Redundant-link robot types use robotIdentifier from the decoded body. Other types hash
    /// the text "ip:port" built from the IPv4-mapped address, so the same address and port always
    /// give the same uid within a process.
    /// </summary>
    protected long GetUIDFromProto(UInt16 protoid, Byte robottype, byte robotid, Object body, EndPoint endPoint)
    {
        var tmpUID = 0L;
        if (protoid == S0ProtoDef.RobotLoginReq || protoid == S0ProtoDef.NewHeartBeat_Req)
        {
            if(AdapterSvrMgr.Instance.IsSupportRedundantLink(robottype))
            {
                if (protoid == S0ProtoDef.RobotLoginReq)
                {
                    tmpUID = (body as RobotLoginReq).robotIdentifier;
                }
                else if (protoid == S0ProtoDef.NewHeartBeat_Req)
                {
                    tmpUID = (body as newheartbeat).robotIdentifier;
                }
            }
            else
            {
                IPEndPoint endPointObj = (IPEndPoint)endPoint;
                string ipv4Address = endPointObj.Address.MapToIPv4().ToString();
                String portstr = endPointObj.Port.ToString();
                tmpUID = (ipv4Address + ":" + portstr).GetHashCode();
            }
        }
        return tmpUID;
    }
    /// <summary>
    /// If a translator already exists for the uid, it is rebound to this sender and returned.
    /// Otherwise the uid goes on the warm list and a TCP connect to the server starts, and null is
    /// returned at once; the translator is built in the continuation.
    /// </summary>
    protected Translator DeployTranslator(Int64 uid, Byte robotId, Byte robotType, DatagramPacket packet, AddChannelDelegate addChannel)
    {
        Translator translator = AdapterSvrMgr.Instance.getTranslator_From_UID(uid);

        if (translator == null)
        {
            //添加预热通道
            AdapterSvrMgr.Instance.AddToWarmList(uid);
            //等待与RMServer连接的Task
            var address = new IPEndPoint(IPAddress.Parse(AdapterSvrMgr.SERVER_IP), AdapterSvrMgr.S1_TCP_PORT_SERVER);
            var bootstrap = new Bootstrap();
            bootstrap
                .Group(MyChannelHandlerAdapter.smNettyGroup)
                .Channel<TcpSocketChannel>()
                .Option(ChannelOption.TcpNodelay, true)
                .Option(ChannelOption.Allocator, UnpooledByteBufferAllocator.Default)
                .Handler(new ActionChannelInitializer<ISocketChannel>(channel_server =>
                {
                    // The initializer adds the TCP handler only when no translator exists yet for
                    // this uid. If one was created meanwhile, the handler is not added, and the
                    // continuation closes the channel.
                    try
                    {
                        if (AdapterSvrMgr.Instance.getTranslator_From_UID(uid) != null)
                        {
                            Logger.LogInfo($"[S0Robot {mChannelType} Handler Error] Translator 已经创建，无需重复创建");
                            return;
                        }
                        Logger.LogInfo($"[S0Robot {mChannelType} {robotId} Handler Setup Server TCP Channel] Channel 初始化成功 Date:{DateTime.Now.ToString()}");
                        channel_server.Pipeline.AddLast(new S0S1RtoSTcpHandler());

                    }
                    catch (Exception e)
                    {
                        Logger.LogInfo($"[S0Robot {mChannelType} Handler Error] Translator 创建异常 message:{e.Message} stackTrace:{e.StackTrace}");

                    }
                }));
            // ConnectAsync returns before connecting, and the continuation runs when the task
            // finishes, so several datagrams that arrive before then can each start a connection
            // for the same uid.
            var t = bootstrap.ConnectAsync(address);//之后检测ConnectTask完成度
            Logger.LogInfo($"[S0Robot {mChannelType} robotId:{robotId} Handler Setup Server TCP Channel] Translator 等待TCP连接成功 Date:{DateTime.Now.ToString()}");
            t.ContinueWith(task =>
            {
                try
                {
                    Logger.LogInfo($"[S0Robot][{mChannelType}] TCP连接创建任务结束: robotType:{robotType} robotid:{robotId} uid:{uid}  isCancel:{task.IsCanceled} taskStatus:{task.Status} taskAsyncStatus:{task.AsyncState}");
                    // When another connection has already produced a translator for this uid, this
                    // newer channel is closed and discarded.
                    if (AdapterSvrMgr.Instance.getTranslator_From_UID(uid) != null && task.IsCompleted == true)
                    {
                        IChannel tmpchan = task.Result;
                        Logger.LogInfo($"[S0Robot {mChannelType} Handler Error] Translator TCP新连接任务结束,存在已创建TCP，不使用此新连接 LocalIp:{tmpchan.LocalAddress}");
                        tmpchan.CloseAsync();
                        return;
                    }

                    // On failure the attempt is only logged and no translator is registered, so a
                    // later datagram with a uid reaches DeployTranslator again.
                    if (task.IsFaulted)
                    {
                        Exception exception = task.Exception;
                        Logger.LogInfo($"[S0Robot][{mChannelType}] TCP连接RMServer失败: {exception} uid:{uid}");
                    }
                    else if (task.IsCompleted)
                    {
                        //创建 Event 注册 Translator

                        IChannel newchan = task.Result;
                        // The sender endpoint is mapped to the new TCP channel in this handler's
                        // wifi or video table.
                        addChannel(packet.Sender, newchan);
                        ToAdapterSvr_AddTranslatorEvent eventAddTranslatorEvent = new ToAdapterSvr_AddTranslatorEvent();
                        
                        // The translator gets both channels and the robot id and type before
                        // Init(uid). Those bound id and type values are what the redundant-link
                        // check in ChannelRead compares against. The add event is posted last,
                        // after Init.
                        S0RobotTranslator newTranslator = new S0RobotTranslator();  //管理用户映射，接收用户包，并将解码后的包放入 SendRecvProtoEvent 队列
                        eventAddTranslatorEvent.user = newTranslator;
                        newTranslator.m_data.SetVistorChannel(mChannelType, packet.Sender);
                        newTranslator.m_data.SetServerChannel("tcp", newchan);
                        newTranslator.m_data.m_s0_id = robotId;
                        newTranslator.m_data.m_s0_type = robotType;
                        newTranslator.Init(uid);
                        AdapterSvr.CurrInstance.PostEvent(-1, eventAddTranslatorEvent);
                        var tmpstr = $"[S0Robot][{mChannelType}] 与RMServer的TCP连接成功 robotType:{robotType} robotid:{robotId} uid:{uid} channelLocalIp:{newchan.LocalAddress} remoteIp:{newchan.RemoteAddress}";
                        Logger.LogInfo(tmpstr);
                        AdapterSvrS0.Shell.LogSuc_Debug(LogType.Log_Other, 0, tmpstr);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogInfo($"[S0Robot][{mChannelType}] TCP连接创建任务异常: robotType:{robotType} robotid:{robotId} uid:{uid} isCancel:{task.IsCanceled} taskStatus:{task.Status} exception_msg:{e.Message} exception_stackTrace:{e.StackTrace}");
                }
            });
        }
        else
        {
            // Existing translator: only the visitor endpoint is refreshed and the binding is
            // logged; no new connection is opened.
            translator.m_data.SetVistorChannel(mChannelType, packet.Sender);
            var sender = packet.Sender as IPEndPoint;
            string ip = sender.Address.MapToIPv4().ToString();
            string port = sender.Port.ToString();
            string add_client = $"<---------------- new channel bind to uid:{uid} IP:{ip} Port:{port} ----------------> [{mChannelType}]";
            AdapterSvrS0.Shell.LogSuc_Debug(LogType.Log_Other, 0, add_client);
            Logger.LogInfo(add_client);
        }
        return translator;
    }
}

public class S0RobotUdpWifiHandler : S0RobotUdpHandler
{
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        // This runs on registration and sets the channel type and table delegates that ChannelRead
        // and DeployTranslator rely on, so it must run before any datagram is read.
        mChannelType = "udp_wifi";
        FuncExistChannel = (EndPoint key) =>
        {
            return AdapterSvrMgr.Instance.ContainsKey_S0RobotUDP_Wifi(key);
        };
        FuncGetChannel = (EndPoint key) =>
        {
            return AdapterSvrMgr.Instance.GetVal_S0RobotUDP_Wifi(key);
        };
        FuncAddChannel = (EndPoint key, IChannel val) =>
        {
            return AdapterSvrMgr.Instance.Add_S0RobotUDP_Wifi(key, val, true);
        };
    }
}
public class S0RobotUdpVideoHandler : S0RobotUdpHandler
{
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        // Video counterpart of the wifi handler: it binds the same delegates to the video endpoint
        // table.
        mChannelType = "udp_video";
        FuncExistChannel = (EndPoint key) =>
        {
            return AdapterSvrMgr.Instance.ContainsKey_S0RobotUDP_Video(key);
        };
        FuncGetChannel = (EndPoint key) =>
        {
            return AdapterSvrMgr.Instance.GetVal_S0RobotUDP_Video(key);
        };
        FuncAddChannel = (EndPoint key, IChannel val) =>
        {
            return AdapterSvrMgr.Instance.Add_S0RobotUDP_Video(key, val, true);
        };
    }
}

/**
 * 本地转发用，适配服务器接受协处理通信计算机数据
 * */
public class S0S1CtoSTcpHandler : MyChannelHandlerAdapter 
{
     
    /// <summary>
    /// Bytes accumulate here across reads because a frame can span several TCP reads. The buffer is
    /// created in ChannelRegistered and released in ChannelInactive.
    /// </summary>
    IByteBuffer m_buffer;
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        m_buffer = DotNetty.Buffers.Unpooled.Buffer(1024*10);
    }
    public override void ChannelRead(IChannelHandlerContext context, Object message)
    {
        // WriteBytes copies the incoming bytes, so the message can be released after the loop.
        m_buffer.WriteBytes((IByteBuffer)message);
        while (true)
        {
            // Frames are decoded one after another until Decode returns null; undecoded bytes wait
            // in m_buffer for the next read.
            var recvEvent = S1ProtoDecoder.Decode(m_buffer);
            if (recvEvent != null)
            {
                recvEvent.from_server = true;
                // A decoded event with no body ends the loop, and any later frames stay buffered.
                if (recvEvent.s1cbody == null)
                {
                    break;
                }
                Object key = null;

                IChannel tmpchan = context.Channel;

                // The client TCP table is checked first and then the UDP table; the key's hash
                // becomes the event uid.
                key = AdapterSvrMgr.Instance.GetKey_S0ClientTCP(tmpchan);
                if (key == null)
                {
                    key = AdapterSvrMgr.Instance.GetKey_S0ClientUDP(tmpchan);
                    if (key == null)
                    {
                        break;
                        //在RecvProto中cmdMgr会取得对应转换旁路生成cmd，在转换旁路生成时会识别没有Translator的状况，将cmd丢弃。
                    }
                }

                recvEvent.uid = key.GetHashCode();
                AdapterSvr.CurrInstance.PostEvent(-1, recvEvent);
            }
            else
            {
                break;
            }
        }

        ReferenceCountUtil.Release(message);
    }


    /// <summary>
    /// Setting m_buffer to null after Release keeps a second ChannelInactive from releasing it
    /// again. The translator tied to this channel is then found and a delete event is posted with
    /// the context.
    /// </summary>
    public override void ChannelInactive(IChannelHandlerContext context)
    {
        if (m_buffer != null) {
            m_buffer.Release();
            m_buffer = null;
        }
                
        var data = AdapterSvrMgr.Instance.getTranslator_From_ChannelServerTcp(context.Channel);
        if (data != null)
        {
            ToAdapterSvr_DelTranslatorEvent eventdet = new ToAdapterSvr_DelTranslatorEvent();
            eventdet.uid = data.m_data.m_uid;
            eventdet.context = context;
            AdapterSvr.CurrInstance.PostEvent(-1, eventdet);
            Logger.LogInfo($"[ClientToServerTCP] TCP Channel Inactive:  uid:{data.m_data.m_uid}");
        }
        base.ChannelInactive(context);
    }
    public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
    {
        AdapterSvrS0.Shell.LogInfo_Debug(LogType.Log_Other, 0, "S0S1CtoSTcpHandler Exception -_- {0}\n{1}", exception.Message, exception.StackTrace);
        base.ExceptionCaught(context, exception);
    }
}


/**
 * 本地转发用，适配服务器接受RMServer数据
 * */
public class S0S1RtoSTcpHandler : MyChannelHandlerAdapter
{
   
    /// <summary>
    /// Same buffering as the other TCP handlers: created on registration and released when the
    /// channel becomes inactive.
    /// </summary>
    IByteBuffer m_buffer;
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        m_buffer = DotNetty.Buffers.Unpooled.Buffer(1024*10);
    }
    public override void ChannelRead(IChannelHandlerContext context, Object message)
    {
        m_buffer.WriteBytes((IByteBuffer)message);
        while (true)
        {
            var recvEvent = S1ProtoDecoder.Decode(m_buffer);
            if (recvEvent != null)
            {
                recvEvent.from_server = true;
                if (recvEvent.s1cbody == null)
                {
                    break;
                }
                IChannel tmpchan = context.Channel;
                // The uid comes from the translator that owns this server TCP channel. Frames for
                // a channel with no translator are skipped, but the loop keeps decoding.
                Translator translator = AdapterSvrMgr.Instance.getTranslator_From_ChannelServerTcp(tmpchan);
                if (translator != null)
                {
                    recvEvent.uid = translator.m_data.m_uid;
                    AdapterSvr.CurrInstance.PostEvent(-1, recvEvent);
                }
            }
            else
            {
                break;
            }
        }
        
        ReferenceCountUtil.Release(message);
    }


    /// <summary>
    /// When this server connection closes, its buffer is released and a delete event is posted for
    /// its translator, if any.
    /// </summary>
    public override void ChannelInactive(IChannelHandlerContext context)
    {
        if (m_buffer != null)
        {
            m_buffer.Release();
            m_buffer = null;
        }
                
        var data = AdapterSvrMgr.Instance.getTranslator_From_ChannelServerTcp(context.Channel);
        if (data != null)
        {
            ToAdapterSvr_DelTranslatorEvent eventdet = new ToAdapterSvr_DelTranslatorEvent();
            eventdet.uid = data.m_data.m_uid;
            eventdet.context = context;
            AdapterSvr.CurrInstance.PostEvent(-1, eventdet);
            Logger.LogInfo($"[S0RobotToServerTCP] TCP Channel Inactive:  uid:{data.m_data.m_uid}");
        }
        base.ChannelInactive(context);
    }
    public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
    {
        AdapterSvrS0.Shell.LogInfo_Debug(LogType.Log_Other, 0, "S0S1RtoSTcpHandler Exception -_- {0}\n{1}", exception.Message, exception.StackTrace);
        base.ExceptionCaught(context, exception);
    }
}


/**
 * 本地转发用，适配服务器接受用户TCP数据
 * */
public class S1S1CtoSTcpHandler : MyChannelHandlerAdapter
{
   
    /// <summary>
    /// Same buffering and lifecycle as S0S1CtoSTcpHandler.
    /// </summary>
    IByteBuffer m_buffer;
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        m_buffer = DotNetty.Buffers.Unpooled.Buffer(1024*10);
    }
    public override void ChannelRead(IChannelHandlerContext context, Object message)
    {
        m_buffer.WriteBytes((IByteBuffer)message);
        while (true)
        {
            var recvEvent = S1ProtoDecoder.Decode(m_buffer);
            if (recvEvent != null)
            {
                recvEvent.from_server = true;
                if (recvEvent.s1cbody == null)
                {
                    break;
                }
                Object key = null;

                IChannel tmpchan = context.Channel;

                // It works like S0S1CtoSTcpHandler but looks keys up in the S1 client TCP table
                // first and then the UDP table.
                key = AdapterSvrMgr.Instance.GetKey_S1ClientTCP(tmpchan);
                if (key == null)
                {
                    key = AdapterSvrMgr.Instance.GetKey_S1ClientUDP(tmpchan);
                    if (key == null)
                    {
                        break;
                        //在RecvProto中cmdMgr会取得对应转换旁路生成cmd，在转换旁路生成时会识别没有Translator的状况，将cmd丢弃。
                    }
                }

                recvEvent.uid = key.GetHashCode();
                AdapterSvr.CurrInstance.PostEvent(-1, recvEvent);
            }
            else
            {
                break;
            }
        }

        ReferenceCountUtil.Release(message);
    }


    /// <summary>
    /// It releases the buffer and posts a delete event like the other handlers, but without an
    /// inactivity log line.
    /// </summary>
    public override void ChannelInactive(IChannelHandlerContext context)
    {
        
        if (m_buffer != null)
        {
            m_buffer.Release();
            m_buffer = null;
        }
                
        var data = AdapterSvrMgr.Instance.getTranslator_From_ChannelServerTcp(context.Channel);
        if (data != null)
        {
            ToAdapterSvr_DelTranslatorEvent eventdet = new ToAdapterSvr_DelTranslatorEvent();
            eventdet.uid = data.m_data.m_uid;
            eventdet.context = context;
            AdapterSvr.CurrInstance.PostEvent(-1, eventdet);

        }
        base.ChannelInactive(context);
    }
    public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
    {
        AdapterSvrS0.Shell.LogInfo_Debug(LogType.Log_Other, 0, "S1S1CtoSTcpHandler Exception -_- {0}\n{1}", exception.Message, exception.StackTrace);
        base.ExceptionCaught(context, exception);
    }

}
