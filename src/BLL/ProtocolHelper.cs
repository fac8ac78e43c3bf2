/*
 * Builds and parses the binary frames exchanged with a device over the serial port, and turns
 * received frames into ReceiveDataEntity results with readable status text. Every frame has a
 * fixed 18-byte prefix: a 4-byte header at offset 0, the destination address at 4, the source
 * address at 8, the frame type at 12, the data-domain length at 14 and a two-byte CRC at 16. The
 * data domain follows, and its first two bytes are the command code. The Get* helpers write each
 * multi-byte field and the Parse* helpers read it back, each reversing the list Util produces or
 * expects so that both sides handle byte order the same way. ParseData parses in a fixed order
 * (header, addresses and type, length, CRC) and then lets ParseDataDomain dispatch on frame type
 * and command code, while the *SendFrame builders assemble frames that the *ReceiveFrame methods
 * pass to the SerialPortHelper singleton.
 */
#pragma warning disable 1591

namespace UpperComputer.BLL
{
    using Common.Entity;
    using CRC;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 数据解析类
    /// </summary>
    public class ProtocolHelper
    {
        #region 私有字段

        /// <summary>
        /// The header bytes are stored in reverse of their wire order. GetFrameHeader and
        /// IsFrameHeader each copy the list and reverse the copy, so a frame starts 0x33, 0xFF,
        /// 0xF0, 0x0F and this shared list is never reordered in place.
        /// </summary>
        private static List<byte> Header = new List<byte> { 0x0F, 0xF0, 0xFF, 0x33 };
        /// <summary>
        /// Maps the one-byte RS485/RS232 rate codes 0x01 to 0x11 to display text. It is shared by
        /// all instances and read by ParseDataDomain and ParseHeartBeat, which skip any code that
        /// is not a key here.
        /// </summary>
        public static IDictionary<byte, string> DictionaryBaudRate = GetBaudRate();
        /// <summary>
        /// CAN rate codes run from 0x00 to 0x13, so a zero byte is a valid CAN code but not a valid
        /// serial one. 0xFF is in neither map, which is why the parsers use it as the default for a
        /// rate they could not read.
        /// </summary>
        public static IDictionary<byte, string> DictionaryCanBaudRate = GetCanBaudRate();
        /// <summary>
        /// Default source address. Only the parameterless GetSourceAddress overload reads it; the
        /// frame builders take the source address as an argument instead.
        /// </summary>
        private static uint localAddress = 15;
        public object _lock = new object();

        #endregion 私有字段

        public static bool IsTimeSend = false;
        public static int SendCycle = 1000;

        /// <summary>
        /// 判断是否是心跳帧
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>是否是心跳帧</returns>
        public bool IsHeartBeatFrame(List<byte> data)
        {
            // Only the header and the frame type are checked here. Length and CRC are not
            // verified, so a heartbeat with a bad checksum is still recognised here even though
            // ParseData would reject it.
            if (!this.IsFrameHeader(data))
            {
                return false;
            }

            // If the frame is shorter than 14 bytes, ParseFrameType leaves this at 0 and the
            // result is false.
            ushort frameTypeValue = 0;
            this.ParseFrameType(data, ref frameTypeValue);

            if (frameTypeValue == (ushort)FrameType.HeartBeat)
            {
                return true;
            }

            return false;
        }

        #region 解析相关方法

        /// <summary>
        /// 解析byte集合数据
        /// </summary>
        /// <param name="data">待解析的byte集合数据</param>
        /// <param name="operType">操作类型</param>
        /// <returns>解析后的实体类</returns>
        public ReceiveDataEntity ParseData(List<byte> data, OperateType operType)
        {
            // A new entity is returned on every path. Callers tell the outcomes apart by State,
            // and by Code, which is set to 100 only inside ParseDataDomain and the parsers it
            // calls.
            ReceiveDataEntity recData = new ReceiveDataEntity();
            if (!this.IsFrameHeader(data))
            {
                recData.State = "非协议数据";
                return recData;
            }

            // Addresses, direction and frame type are filled in before the CRC check, so a frame
            // that fails the check still shows who sent it and what kind it was.
            recData.DestinationAddress = this.ParseDestinationAddress(data);
            recData.SourceAddress = this.ParseSourceAddress(data);
            recData.Type = operType;

            // The numeric frame type comes back through the ref argument for the dispatch in
            // ParseDataDomain, while the returned description is stored in FrameType.
            ushort frameTypeValue = 0;
            recData.FrameType = this.ParseFrameType(data, ref frameTypeValue);
            ushort dataDomainLength = this.ParseDataDomainLength(data);

            // CheckCRC also fails when the list is shorter than 18 plus the declared length, so
            // truncated frames get the checksum error text as well.
            if (!this.CheckCRC(data, dataDomainLength))
            {
                recData.State = "解析数据失败,效验错误";
                return recData;
            }

            this.ParseDataDomain(data, dataDomainLength, frameTypeValue, recData);
            return recData;
        }

        /// <summary>
        /// 解析byte集合的数据域
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="dataDomainLength">数据域长度</param>
        /// <param name="frameType">帧类型</param>
        /// <param name="recData">接收数据</param>
        public void ParseDataDomain(List<byte> data, ushort dataDomainLength, ushort frameType, ReceiveDataEntity recData)
        {
            // Zero is the value a missing or too-short frame-type field leaves behind, so nothing
            // is parsed for it.
            if (frameType == 0)
            {
                return;
            }

            // The length is checked again here because this public method can be called without
            // CheckCRC. A truncated frame leaves recData unchanged.
            if (data.Count < 18 + dataDomainLength)
            {
                return;
            }

            // The domain is copied out of the frame. The RemoveRange in ParseCollectData therefore
            // changes only this copy and never the caller's data.
            List<byte> dataDomain = new List<byte>();
            for (int i = 18; i < 18 + dataDomainLength; i++)
            {
                dataDomain.Add(data[i]);
            }

            // ParseCommandCode returns 0 for a domain under two bytes. The inner switches have no
            // default branch, so a code that matches no case leaves State as it was.
            ushort commandCode = this.ParseCommandCode(dataDomain);

            switch ((FrameType)frameType)
            {
                // A Set frame is turned into a description of the requested change. Code is not
                // set on this path.
                case FrameType.Set:
                    {
                        switch ((CommandCode)commandCode)
                        {
                            case CommandCode.SetID:
                                {
                                    uint newAddress = this.ParseNewAddress(dataDomain);
                                    recData.State = string.Format("设置新地址为{0}", newAddress);
                                    break;
                                }

                            case CommandCode.SetBaudRate:
                                {
                                    // 0xFF is not a key in either rate map. A field that
                                    // ParseBaudRate could not read, because the domain had fewer
                                    // than 6 bytes, is therefore left out of the text.
                                    byte rs485BaudRateValue = 0xFF;
                                    byte rs232BaudRateValue = 0xFF;
                                    byte canBaudRateValue = 0xFF;
                                    this.ParseBaudRate(dataDomain, ref rs485BaudRateValue, ref rs232BaudRateValue, ref canBaudRateValue);

                                    // The parts are joined with ';' after the first part present.
                                    // Example: CAN 0x04, RS232 0x0C and RS485 0x04 give
                                    // "设置RS485波特率为9600;RS232波特率为115200;CAN波特率为25 KBPS".
                                    if (DictionaryBaudRate.ContainsKey(rs485BaudRateValue))
                                    {
                                        recData.State = string.Format("设置RS485波特率为{0}", DictionaryBaudRate[rs485BaudRateValue]);
                                    }

                                    if (DictionaryBaudRate.ContainsKey(rs232BaudRateValue))
                                    {
                                        recData.State += string.IsNullOrWhiteSpace(recData.State) ? string.Format("设置RS232波特率为{0}", DictionaryBaudRate[rs232BaudRateValue]) : string.Format(";RS232波特率为{0}", DictionaryBaudRate[rs232BaudRateValue]);
                                    }

                                    if (DictionaryCanBaudRate.ContainsKey(canBaudRateValue))
                                    {
                                        recData.State += string.IsNullOrWhiteSpace(recData.State) ? string.Format("设置CAN波特率为{0}", DictionaryCanBaudRate[canBaudRateValue]) : string.Format(";CAN波特率为{0}", DictionaryCanBaudRate[canBaudRateValue]);
                                    }

                                    break;
                                }

                            case CommandCode.TimeSend:
                                {
                                    ushort timeSendValue = this.ParseTimeSend(dataDomain);
                                    // ParseTimeSend returns 999 for a domain under 4 bytes. That
                                    // value lands in the error branch, together with any value
                                    // other than 0 or 1.
                                    if (timeSendValue == 0)
                                    {
                                        recData.State = "设置关闭定时上传";
                                    }
                                    else if (timeSendValue == 1)
                                    {
                                        recData.State = "设置开启定时上传";
                                    }
                                    else
                                    {
                                        recData.State = "错误的设置数据";
                                    }

                                    break;
                                }
                        }

                        break;
                    }

                case FrameType.Query:
                    {
                        // A Query frame is read differently depending on direction: a frame we
                        // sent only gets a label, while a received one carries channel data to
                        // decode.
                        if (recData.Type == OperateType.Sent)
                        {
                            switch ((CommandCode)commandCode)
                            {
                                case CommandCode.CollectionData:
                                    {
                                        recData.State = "数据查询";
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            switch ((CommandCode)commandCode)
                            {
                                case CommandCode.CollectionData:
                                    {
                                        this.ParseCollectData(dataDomain, recData);
                                        break;
                                    }
                            }
                        }

                        break;
                    }

                case FrameType.Response:
                    {
                        // Responses are treated as acknowledgements. Only the command code is
                        // checked, Code becomes 100, and no further domain bytes are read.
                        switch ((CommandCode)commandCode)
                        {
                            case CommandCode.SetID:
                                {
                                    recData.Code = 100;
                                    recData.State = "新地址设置成功";
                                    break;
                                }

                            case CommandCode.SetBaudRate:
                                {
                                    recData.Code = 100;
                                    recData.State = "波特率设置成功";
                                    break;
                                }

                            case CommandCode.TimeSend:
                                {
                                    recData.Code = 100;
                                    recData.State = "定时上传开启或关闭设置成功";
                                    break;
                                }
                        }

                        break;
                    }

                case FrameType.HeartBeat:
                    {
                        this.ParseHeartBeat(dataDomain, recData);
                        break;
                    }

                case FrameType.NoResponse:
                    {
                        // 推拉帧
                        if (recData.Type == OperateType.Receive && commandCode == (ushort)CommandCode.CollectionData)
                        {
                            // Pushed data is decoded only from received frames that carry the
                            // collection command; otherwise recData keeps only the prefix fields.
                            this.ParseCollectData(dataDomain, recData);
                        }

                        break;
                    }

                // Error frames are recognised but set neither State nor Code.
                case FrameType.Error:
                    {
                        // 看门狗
                        break;
                    }
            }
        }

        /// <summary>
        /// 解析心跳数据
        /// </summary>
        /// <param name="dataDomain">数据域</param>
        /// <param name="recData">接收数据</param>
        public void ParseHeartBeat(List<byte> dataDomain, ReceiveDataEntity recData)
        {
            // Domain bytes 1 to 3 are needed. A shorter domain leaves recData untouched, including
            // State and Code.
            if (dataDomain.Count < 4)
            {
                return;
            }

            // Byte 3 is read as the RS485 code, byte 2 as RS232 and byte 1 as CAN. Each is looked
            // up in its map, and a code missing from the map leaves that property unset.
            byte rs485BaudRateValue = dataDomain[3];
            if (DictionaryBaudRate.ContainsKey(rs485BaudRateValue))
            {
                recData.RS485BaudRate = DictionaryBaudRate[rs485BaudRateValue];
            }

            byte rs232BaudRateValue = dataDomain[2];
            if (DictionaryBaudRate.ContainsKey(rs232BaudRateValue))
            {
                recData.RS232BaudRate = DictionaryBaudRate[rs232BaudRateValue];
            }

            byte canBaudRateValue = dataDomain[1];
            if (DictionaryCanBaudRate.ContainsKey(canBaudRateValue))
            {
                recData.CanBaudRate = DictionaryCanBaudRate[canBaudRateValue];
            }

            // Code and State are set even when none of the three codes was recognised.
            recData.Code = 100;
            recData.State = "心跳帧信息上报";
        }

        /// <summary>
        /// 解析数据采集指令集合
        /// </summary>
        /// <param name="dataDomain">数据域</param>
        /// <param name="recData">接收数据</param>
        public void ParseCollectData(List<byte> dataDomain, ReceiveDataEntity recData)
        {
            // 34 bytes is the two-byte command code plus eight channels of four bytes each. A
            // shorter domain leaves recData unchanged.
            if (dataDomain.Count < 34)
            {
                return;
            }

            // Only the label depends on the command code. The channel values below are decoded
            // whatever the code is.
            if (this.ParseCommandCode(dataDomain) == (ushort)CommandCode.CollectionData)
            {
                recData.State = "接收采集数据";
            }

            // Drops the command code by changing the passed list in place; ParseDataDomain
            // supplies its own copy.
            dataDomain.RemoveRange(0, 2);

            List<List<byte>> ch = new List<List<byte>>();

            // Splits the rest into 4-byte groups, starting a new group at every index divisible by
            // 4. With 34 input bytes the remaining 32 make exactly eight groups. Groups past the
            // eighth are built but never read, and a trailing partial group holds fewer than 4
            // bytes.
            for (int i = 0; i < dataDomain.Count; i++)
            {
                if (i % 4 == 0)
                {
                    ch.Add(new List<byte>());
                    ch.Last().Add(dataDomain[i]);
                }
                else
                {
                    ch.Last().Add(dataDomain[i]);
                }
            }

            // Each group is reversed before conversion, in the same way as the other multi-byte
            // fields.
            for (int i = 0; i < ch.Count; i++)
            {
                ch[i].Reverse();
            }

            // The 34-byte check guarantees at least eight full groups, so indexes 0 to 7 always
            // exist.
            recData.CH0 = this.ParseCollectItemData(ch[0]);
            recData.CH1 = this.ParseCollectItemData(ch[1]);
            recData.CH2 = this.ParseCollectItemData(ch[2]);
            recData.CH3 = this.ParseCollectItemData(ch[3]);
            recData.CH4 = this.ParseCollectItemData(ch[4]);
            recData.CH5 = this.ParseCollectItemData(ch[5]);
            recData.CH6 = this.ParseCollectItemData(ch[6]);
            recData.CH7 = this.ParseCollectItemData(ch[7]);

            recData.Code = 100;
        }

        /// <summary>
        /// 解析data数据域
        /// </summary>
        /// <param name="data">数据域</param>
        /// <returns>ASCII码数据</returns>
        public string ParseCollectItemData(List<byte> data)
        {
            // Converts one channel's bytes to an integer with Util and returns it as decimal text.
            return Util.ByteListToInt(data).ToString();
        }

        /// <summary>
        /// 解析时间发送指令
        /// </summary>
        /// <param name="dataDomain">数据域</param>
        /// <returns>时间发送指令结果</returns>
        public ushort ParseTimeSend(List<byte> dataDomain)
        {
            // The value 999 lies outside the 0/1 range that ParseDataDomain accepts, so a short
            // domain is reported as bad data.
            if (dataDomain.Count < 4)
            {
                return 999;
            }

            List<byte> data = new List<byte>();

            // Reads domain bytes 2 and 3, where SetTimeSendFrame places the value after the
            // command code.
            for (int i = 2; i < 4; i++)
            {
                data.Add(dataDomain[i]);
            }

            data.Reverse();

            return Util.ByteListToUShort(data);
        }

        /// <summary>
        /// 解析波特率设置Byte集合
        /// </summary>
        /// <param name="dataDomain">数据域</param>
        /// <param name="Rs485BaudRate">485波特率</param>
        /// <param name="Rs232BaudRate">232波特率</param>
        /// <param name="CanBaudRate">can波特率</param>
        public void ParseBaudRate(List<byte> dataDomain, ref byte Rs485BaudRate, ref byte Rs232BaudRate, ref byte CanBaudRate)
        {
            // For a domain under 6 bytes, the ref arguments keep the values the caller set;
            // ParseDataDomain sets them to 0xFF.
            if (dataDomain.Count < 6)
            {
                return;
            }

            // The offsets match SetBaudRateSendFrame: bytes 0 and 1 hold the command code, byte 2
            // is reserved, then byte 3 is CAN, byte 4 is RS232 and byte 5 is RS485.
            Rs485BaudRate = dataDomain[5];
            Rs232BaudRate = dataDomain[4];
            CanBaudRate = dataDomain[3];
        }

        /// <summary>
        /// 解析数据域中的命令码
        /// </summary>
        /// <param name="dataDomain">数据域</param>
        /// <returns>指令码</returns>
        public ushort ParseCommandCode(List<byte> dataDomain)
        {
            // Returns 0 for a domain with fewer than two bytes, and then no command case matches.
            if (dataDomain.Count < 2)
            {
                return 0;
            }

            List<byte> data = new List<byte>();

            for (int i = 0; i < 2; i++)
            {
                data.Add(dataDomain[i]);
            }

            // The reversal mirrors the one GetCommandCode applies when building a frame.
            data.Reverse();

            return Util.ByteListToUShort(data);
        }

        /// <summary>
        /// 解析新地址
        /// </summary>
        /// <param name="dataDomain">数据域</param>
        /// <returns>新地址</returns>
        public uint ParseNewAddress(List<byte> dataDomain)
        {
            // Bytes 2 to 5 hold the new address that SetIDSendFrame places after the command code.
            // A domain under 6 bytes returns 0, which cannot be told apart from an address of 0.
            if (dataDomain.Count < 6)
            {
                return 0;
            }

            List<byte> data = new List<byte>();

            for (int i = 2; i < 6; i++)
            {
                data.Add(dataDomain[i]);
            }

            data.Reverse();

            return Util.ByteListToUInt(data);
        }

        /// <summary>
        /// 检查CRC校验码是否正确
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="dataDomainLength">数据域长度</param>
        /// <returns>CRC校验码是否正确</returns>
        public bool CheckCRC(List<byte> data, ushort dataDomainLength)
        {
            // 16 + length + 2 covers the 18-byte prefix plus the domain, so every index read below
            // exists.
            if (data.Count < 16 + dataDomainLength + 2)
            {
                return false;
            }

            List<byte> dataDomain = new List<byte>();
            for (int i = 18; i < 18 + dataDomainLength; i++)
            {
                dataDomain.Add(data[i]);
            }

            // The checksum is computed over the data domain only, so changes to the header,
            // addresses, type or length bytes do not change it.
            List<byte> check = this.GetCRC(dataDomain);

            // The stored CRC sits at offsets 16 and 17, in the order GetCRC returns. For a
            // zero-length domain GetCRC gives 00 00, so such a frame passes only if both bytes are
            // zero.
            if (data[16] == check[0] && data[17] == check[1])
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取校验CRC的两个字节
        /// </summary>
        /// <param name="data">创建CRC使用的数据</param>
        /// <returns>CRC容器</returns>
        public List<byte> GetCRC(List<byte> data)
        {
            // 防止内存Out of Range 异常
            List<byte> bCRC = new List<byte> { 0x00, 0x00 };
            // Null or empty input yields 00 00 without calling the CRC library.
            if (data == null || data.Count <= 0)
            {
                return bCRC;
            }

            try
            {
                // Uses the CRC library's predefined SQL_GPS parameter set. The same method serves
                // both frame building and CheckCRC, so changing it changes both sides together.
                byte[] buffer = new Crc(CrcStdParams.StandartParameters[CrcAlgorithms.SQL_GPS]).GetCrc(data.ToArray(), 0, data.Count);
                if (buffer == null || buffer.Length < 2)
                {
                    return bCRC;
                }

                bCRC = buffer.ToList();

                // 防止第二次内存Out of Range 错误
                if (bCRC.Count > 2)
                {
                    // A longer result is cut down to its last two bytes.
                    bCRC.RemoveRange(0, bCRC.Count - 2);
                }

                // The two bytes are reversed, so the frame carries them in the opposite order to
                // the library's output.
                bCRC.Reverse();

                return bCRC;
            }
            catch (Exception)
            {
                // Any exception from the library is caught and reported as 00 00, the same value
                // returned for empty input.
                return bCRC;
            }
        }

        /// <summary>
        /// 解析byte集合的数据域长度
        /// </summary>
        /// <param name="data">待解析的byte集合数据</param>
        /// <returns>数据域长度</returns>
        public ushort ParseDataDomainLength(List<byte> data)
        {
            // Returns 0 for frames under 16 bytes, which makes the rest of ParseData treat the
            // domain as empty.
            if (data.Count < 16)
            {
                return 0;
            }

            List<byte> lenByteList = new List<byte>();
            for (int i = 14; i < 16; i++)
            {
                lenByteList.Add(data[i]);
            }

            lenByteList.Reverse();

            return Util.ByteListToUShort(lenByteList);
        }

        /// <summary>
        /// 解析目标地址
        /// </summary>
        /// <param name="data">待解析的byte集合数据</param>
        /// <returns>目标地址</returns>
        public uint ParseDestinationAddress(List<byte> data)
        {
            // Reads offsets 4 to 7 and returns 0 for frames under 8 bytes. The reversal mirrors
            // GetDestinationAddress.
            if (data.Count < 8)
            {
                return 0;
            }

            List<byte> desByteList = new List<byte>();
            for (int i = 4; i < 8; i++)
            {
                desByteList.Add(data[i]);
            }

            desByteList.Reverse();

            return Util.ByteListToUInt(desByteList);
        }

        /// <summary>
        /// 解析源地址
        /// </summary>
        /// <param name="data">待解析的byte集合数据</param>
        /// <returns>源地址</returns>
        public uint ParseSourceAddress(List<byte> data)
        {
            // Reads offsets 8 to 11 and returns 0 for frames under 12 bytes.
            if (data.Count < 12)
            {
                return 0;
            }

            List<byte> sourceByteList = new List<byte>();
            for (int i = 8; i < 12; i++)
            {
                sourceByteList.Add(data[i]);
            }

            sourceByteList.Reverse();

            return Util.ByteListToUInt(sourceByteList);
        }

        /// <summary>
        /// 解析帧类型
        /// </summary>
        /// <param name="data">待解析的byte集合数据</param>
        /// <param name="frameTypeValue">帧类型的数值</param>
        /// <returns>帧类型的说明</returns>
        public string ParseFrameType(List<byte> data, ref ushort frameTypeValue)
        {
            // For frames under 14 bytes the ref value is left unchanged and an empty description
            // is returned.
            if (data.Count < 14)
            {
                return string.Empty;
            }

            List<byte> frameTypeByteList = new List<byte>();
            for (int i = 12; i < 14; i++)
            {
                frameTypeByteList.Add(data[i]);
            }

            // GetFrameType writes the low byte first; reversing here undoes that order before
            // conversion.
            frameTypeByteList.Reverse();

            frameTypeValue = Util.ByteListToUShort(frameTypeByteList);

            // The returned string is the enum's description, used for display. The numeric value
            // reaches the caller only through the ref parameter.
            return Util.GetEnumDescription(typeof(FrameType), frameTypeValue);
        }

        #endregion 解析相关方法

        #region 设置服务相关接口

        /// <summary>
        /// 获得波特率的列表
        /// </summary>
        /// <returns>波特率列表,第一项是指令值是byte,第二项是对应波特率</returns>
        public static IDictionary<byte, string> GetBaudRate()
        {
            // 提前设置好数据字典
            IDictionary<byte, string> dic = new Dictionary<byte, string>();
            // A code left out of this map is silently omitted from parsed status text.
            // Dictionary.Add throws on a duplicate key, and that would happen while the static
            // fields initialise, making the class unusable.
            dic.Add(0x01, "1200");
            dic.Add(0x02, "2400");
            dic.Add(0x03, "4800");
            dic.Add(0x04, "9600");
            dic.Add(0x05, "14400");
            dic.Add(0x06, "19200");
            dic.Add(0x07, "38400");
            dic.Add(0x08, "43000");
            dic.Add(0x09, "56000");
            dic.Add(0x0A, "57600");
            dic.Add(0x0B, "76800");
            dic.Add(0x0C, "115200");
            dic.Add(0x0D, "128000");
            dic.Add(0x0E, "230400");
            dic.Add(0x0F, "256000");
            dic.Add(0x10, "460800");
            dic.Add(0x11, "921600");

            return dic;
        }

        /// <summary>
        /// 获得Can波特率的列表
        /// </summary>
        /// <returns>Can波特率列表,第一项是指令值是byte,第二项是对应波特率</returns>
        public static IDictionary<byte, string> GetCanBaudRate()
        {
            // 提前设置好数据字典
            IDictionary<byte, string> dic = new Dictionary<byte, string>();
            // Keys start at 0x00, unlike the serial map. The labels include the unit because they
            // are shown as they are.
            dic.Add(0x00, "5 KBPS");
            dic.Add(0x01, "10 KBPS");
            dic.Add(0x02, "15 KBPS");
            dic.Add(0x03, "20 KBPS");
            dic.Add(0x04, "25 KBPS");
            dic.Add(0x05, "40 KBPS");
            dic.Add(0x06, "50 KBPS");
            dic.Add(0x07, "60 KBPS");
            dic.Add(0x08, "62.5 KBPS");
            dic.Add(0x09, "80 KBPS");
            dic.Add(0x0A, "100 KBPS");
            dic.Add(0x0B, "125 KBPS");
            dic.Add(0x0C, "150 KBPS");
            dic.Add(0x0D, "200 KBPS");
            dic.Add(0x0E, "250 KBPS");
            dic.Add(0x0F, "400 KBPS");
            dic.Add(0x10, "500 KBPS");
            dic.Add(0x11, "666.7 KBPS");
            dic.Add(0x12, "800 KBPS");
            dic.Add(0x13, "1000 KBPS");

            return dic;
        }

        /// <summary>
        /// ID设置发送框
        /// </summary>
        /// <param name="sourceAddress">源地址</param>
        /// <param name="desAddress">目标地址</param>
        /// <param name="newAddress">新地址</param>
        /// <returns>发送的set ID指令集合</returns>
        public List<byte> SetIDSendFrame(uint sourceAddress, uint desAddress, uint newAddress)
        {
            // Fields are appended in wire order: header, destination, source, frame type, length,
            // CRC, domain. The domain is built first because its length and CRC come before it in
            // the frame.
            List<byte> commandCollection = new List<byte>();

            // 添加帧头
            commandCollection.AddRange(this.GetFrameHeader());

            // 添加目标地址
            commandCollection.AddRange(this.GetDestinationAddress(desAddress));

            // 添加源地址
            commandCollection.AddRange(this.GetSourceAddress(sourceAddress));

            // 添加帧类型
            commandCollection.AddRange(this.GetFrameType(FrameType.Set));

            // 设置帧内容
            List<byte> dataDomain = new List<byte>();
            // The domain holds the command code, the new address and then the source address
            // again. ParseNewAddress expects the new address at domain bytes 2 to 5.
            dataDomain.AddRange(this.GetCommandCode(CommandCode.SetID));
            dataDomain.AddRange(this.GetDestinationAddress(newAddress));
            dataDomain.AddRange(this.GetSourceAddress(sourceAddress));

            // 添加帧内容值
            commandCollection.AddRange(this.GetDataDomainLength(dataDomain));

            // CRC 添加进去,WHAT''S CRC?
            commandCollection.AddRange(this.GetCRC(dataDomain));

            // 添加帧内容值
            commandCollection.AddRange(dataDomain);

            return commandCollection;
        }

        /// <summary>
        /// id下发爱你之后接收回执的数据内容
        /// 1、接受位回执帧的数据内容
        /// </summary>
        /// <param name="setIDSendFrame">set ID下发内容</param>
        /// <returns>接受的set ID指令内容</returns>
        public IList<byte> SetIDReceiveFrame(List<byte> setIDSendFrame)
        {
            // These frames start 0x33, 0xFF, so the length rule in SendAndReceiveData, which looks
            // for 3 or 6 in byte 1, does not apply. The reply is whatever arrived by its first
            // read, or null if nothing came within about 100 ms or the port call threw.
            return SerialPortHelper.Instance.SendAndReceiveData(setIDSendFrame);
        }

        /// <summary>
        /// 下发指令
        /// </summary>
        /// <param name="data">指令数据</param>
        public void SendData(List<byte> data)
        {
            // Write only, without waiting for a reply. Exceptions from the port are caught neither
            // here nor in SerialPortHelper.SendData.
            SerialPortHelper.Instance.SendData(data);
        }


        #region 波特率设置

        /// <summary>
        /// 波特率设置发送框
        /// </summary>
        /// <param name="sourceAddress">源地址</param>
        /// <param name="desAddress">目标地址</param>
        /// <param name="rs485BaudRateValue">设置的485波特率值</param>
        /// <param name="rs232BaudRateValue">设置的232波特率值</param>
        /// <param name="canBaudRateValue">设置的Can波特率值</param>
        /// <returns>发送波特率指令集合</returns>
        public List<byte> SetBaudRateSendFrame(uint sourceAddress, uint desAddress, byte rs485BaudRateValue, byte rs232BaudRateValue, byte canBaudRateValue)
        {
            // Assembled in the same order as SetIDSendFrame; only the frame type and the domain
            // differ.
            List<byte> commandCollection = new List<byte>();

            // 添加帧头
            commandCollection.AddRange(this.GetFrameHeader());

            // 添加目标地址
            commandCollection.AddRange(this.GetDestinationAddress(desAddress));

            // 添加源地址
            commandCollection.AddRange(this.GetSourceAddress(sourceAddress));

            // 添加帧类型
            commandCollection.AddRange(this.GetFrameType(FrameType.Set));

            // 设置帧内容
            List<byte> dataDomain = new List<byte>();

            // 添加指令码  0x02
            dataDomain.AddRange(this.GetCommandCode(CommandCode.SetBaudRate));

            // 添加预留位(1个字节)
            dataDomain.Add(0x00);
            // The rates go in reverse of the argument order: CAN at domain byte 3, RS232 at 4 and
            // RS485 at 5, which is where ParseBaudRate looks for them. The codes are not checked
            // against the rate maps.
            dataDomain.Add(canBaudRateValue);
            dataDomain.Add(rs232BaudRateValue);
            dataDomain.Add(rs485BaudRateValue);

            // 添加帧内容值
            commandCollection.AddRange(this.GetDataDomainLength(dataDomain));

            // CRC 添加进去,WHAT''S CRC? (用于检验数据传输的正确性)
            commandCollection.AddRange(this.GetCRC(dataDomain));

            // 添加帧内容值
            commandCollection.AddRange(dataDomain);
            return commandCollection;
        }

        /// <summary>
        /// 波特率设置发送后接受回执消息的数据内容
        /// 1、接受波特率的回执帧的数据内容
        /// </summary>
        /// <param name="setBaudRateSendFrame">波特率设置发送内容</param>
        /// <returns> 波特率设置接受回执内容</returns>
        public IList<byte> SetBaudRateReceiveFrame(List<byte> setBaudRateSendFrame)
        {
            // Uses the same send-and-wait path as SetIDReceiveFrame, with the same handling of
            // reply length.
            return SerialPortHelper.Instance.SendAndReceiveData(setBaudRateSendFrame);
        }
        #endregion

        #region 时间发送

        /// <summary>
        /// 时间发送框
        /// </summary>
        /// <param name="sourceAddress">源地址</param>
        /// <param name="desAddress">目标地址</param>
        /// <param name="timeSendValue">发送时间</param>
        /// <returns>发送时间指令集合</returns>
        public List<byte> SetTimeSendFrame(uint sourceAddress, uint desAddress, ushort timeSendValue)
        {
            List<byte> commandCollection = new List<byte>();

            // 添加帧头
            commandCollection.AddRange(this.GetFrameHeader());

            // 添加目标地址
            commandCollection.AddRange(this.GetDestinationAddress(desAddress));

            // 添加源地址
            commandCollection.AddRange(this.GetSourceAddress(sourceAddress));

            // 添加帧类型
            commandCollection.AddRange(this.GetFrameType(FrameType.Set));

            // 设置帧内容
            List<byte> dataDomain = new List<byte>();
            dataDomain.AddRange(this.GetCommandCode(CommandCode.TimeSend));
            // The value follows the command code. ParseDataDomain recognises only 0 (timed upload
            // off) and 1 (on) and reports any other value as an error.
            dataDomain.AddRange(SetTimeSendCommand(timeSendValue));

            // 添加帧内容值
            commandCollection.AddRange(this.GetDataDomainLength(dataDomain));

            // CRC 添加进去,WHAT''S CRC?
            commandCollection.AddRange(this.GetCRC(dataDomain));

            // 添加帧内容值
            commandCollection.AddRange(dataDomain);

            return commandCollection;
        }

        /// <summary>
        /// 时间发送帧设置发送后接受回执
        /// </summary>
        /// <param name="setTimeSendFrame">时间设置发送帧</param>
        /// <returns>时间设置接受回执</returns>
        public IList<byte> SetTimeReceiveFrame(List<byte> setTimeSendFrame)
        {
            return SerialPortHelper.Instance.SendAndReceiveData(setTimeSendFrame);
        }

        /// <summary>
        /// 将时间发送时间值转换成发送指令
        /// </summary>
        /// <param name="timeSendValue">时间发送时间的值</param>
        /// <returns>设置好的发送指令</returns>
        public List<byte> SetTimeSendCommand(ushort timeSendValue)
        {
            // Reversed like the other 16-bit fields; ParseTimeSend reverses again when reading it
            // back.
            List<byte> data = Util.UShortToHexByteList(timeSendValue);
            data.Reverse();

            return data;
        }
        #endregion

        #region 查询指令（用于查询采集软件的数据）

        /// <summary>
        /// 查询指令框
        /// </summary>
        /// <param name="sourceAddress">源地址</param>
        /// <param name="desAddress">目标地址</param>
        /// <returns>数据查询指令集合</returns>
        public List<byte> QueryDataSendFrame(uint sourceAddress, uint desAddress)
        {
            List<byte> commandCollection = new List<byte>();

            // 添加帧头
            commandCollection.AddRange(this.GetFrameHeader());

            // 添加目标地址
            commandCollection.AddRange(this.GetDestinationAddress(desAddress));

            // 添加源地址
            commandCollection.AddRange(this.GetSourceAddress(sourceAddress));

            // 添加帧类型
            commandCollection.AddRange(this.GetFrameType(FrameType.Query));

            // 设置帧内容
            List<byte> dataDomain = new List<byte>();
            // The domain is only the command code. When this frame is parsed as sent it just gets
            // a label, and channel data is decoded only from a received reply.
            dataDomain.AddRange(this.GetCommandCode(CommandCode.CollectionData));

            // 添加帧内容值
            commandCollection.AddRange(this.GetDataDomainLength(dataDomain));

            // CRC 添加进去,WHAT''S CRC?
            commandCollection.AddRange(this.GetCRC(dataDomain));

            // 添加帧内容值
            commandCollection.AddRange(dataDomain);
            return commandCollection;
        }

        /// <summary>
        /// 查询发送后接受回执消息的数据内容
        /// </summary>
        /// <param name="queryDataSendFrame">数据发送内容</param>
        /// <returns>数据查询接受回执内容</returns>
        public IList<byte> QueryDataReceiveFrame(List<byte> queryDataSendFrame)
        {
            // Uses the same send-and-wait path as the other receive methods, so a null return
            // means there was no reply or an I/O error.
            return SerialPortHelper.Instance.SendAndReceiveData(queryDataSendFrame);
        }

#endregion 查询指令（用于查询采集软件的数据）

        /// <summary>
        /// 时间发送，定时接受回执
        /// </summary>
        /// <returns>时间发送回执</returns>
        public List<byte> TimeReceiveFrame()
        {
            // Blocks until data arrives. SerialPortHelper.ReceiveData throws after 3 seconds
            // without data, and this method does not catch that exception.
            return SerialPortHelper.Instance.ReceiveData();
        }

        #endregion 设置服务相关接口

        /// <summary>
        /// 获得整个数据域的长度（xml，设置，协议解析）
        /// </summary>
        /// <param name="dataDomain">数据域</param>
        /// <returns>数据域的长度</returns>
        public List<byte> GetDataDomainLength(List<byte> dataDomain)
        {
            // The cast keeps only the low 16 bits, so a domain over 65535 bytes would write a
            // wrapped length. The list is reversed to match ParseDataDomainLength.
            List<byte> length = Util.UShortToHexByteList((ushort)dataDomain.Count());
            length.Reverse();

            return length;
        }

        #region 基础数据封装

        /// <summary>
        /// 获得数据域的帧头
        /// </summary>
        /// <returns>帧头byte容器</returns>
        public List<byte> GetFrameHeader()
        {
            // Works on a copy so the shared static Header keeps its stored order for later calls.
            List<byte> frameHeader = new List<byte>();
            for (int i = 0; i < ProtocolHelper.Header.Count; i++)
            {
                frameHeader.Add(ProtocolHelper.Header[i]);
            }

            frameHeader.Reverse();
            return frameHeader;
        }

        /// <summary>
        /// 判断是否为帧头
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>判断变量</returns>
        public bool IsFrameHeader(List<byte> data)
        {
            // Only the first four bytes are compared. Bytes in front of a header make the whole
            // buffer fail instead of being skipped.
            if (data.Count < 4)
            {
                return false;
            }

            List<byte> header = new List<byte>();
            for (int i = 0; i < ProtocolHelper.Header.Count; i++)
            {
                header.Add(ProtocolHelper.Header[i]);
            }

            header.Reverse();

            if (data[0] == header[0] && data[1] == header[1] && data[2] == header[2] && data[3] == header[3])
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获得byte集合的目标地址
        /// </summary>
        /// <param name="address">目标地址</param>
        /// <returns>目标地址</returns>
        public List<byte> GetDestinationAddress(uint address)
        {
            // Reversed to match ParseDestinationAddress. The same helper also encodes the new
            // address inside the SetID domain.
            List<byte> desAddress = Util.UIntToByteList(address);
            desAddress.Reverse();

            return desAddress;
        }

        /// <summary>
        /// 获得byte集合的源地址
        /// </summary>
        /// <returns>源地址</returns>
        public List<byte> GetSourceAddress()
        {
            // Encodes the fixed default address (15) in the same byte order as the other overload.
            List<byte> sourceAddress = Util.UIntToByteList(localAddress);
            sourceAddress.Reverse();

            return sourceAddress;
        }

        /// <summary>
        /// 获得byte集合的源地址
        /// </summary>
        /// <param name="sourceAddress">原地址</param>
        /// <returns>源地址</returns>
        public List<byte> GetSourceAddress(uint sourceAddress)
        {
            // The frame builders use this overload, both for the prefix field and for the copy in
            // the SetID domain.
            List<byte> sourceAddressList = Util.UIntToByteList(sourceAddress);
            sourceAddressList.Reverse();

            return sourceAddressList;
        }

        /// <summary>
        /// 获得byte集合的帧类型
        /// </summary>
        /// <param name="type">帧类型</param>
        /// <returns>帧类型</returns>
        public List<byte> GetFrameType(FrameType type)
        {
            List<byte> typeBytes = new List<byte>();
            var typeInt = (ushort)type;
            // Splits the value into its high and low byte, then reverses them, so the low byte
            // goes first. For example, a type value of 0x0102 is written as 0x02, 0x01.
            typeBytes.Add((byte)((typeInt & 0xFF00) >> 8));
            typeBytes.Add((byte)(typeInt & 0x00FF));
            typeBytes.Reverse();

            return typeBytes;
        }

        /// <summary>
        /// 获得byte集合的指令码
        /// </summary>
        /// <param name="commandCode">指令码</param>
        /// <returns>指定码存储容器</returns>
        public List<byte> GetCommandCode(CommandCode commandCode)
        {
            // Reversed like the other 16-bit fields, to match ParseCommandCode.
            List<byte> cCode = Util.UShortToHexByteList((ushort)commandCode);
            cCode.Reverse();

            return cCode;
        }

        #endregion 基础数据封装
    }
}

#pragma warning restore 1591
