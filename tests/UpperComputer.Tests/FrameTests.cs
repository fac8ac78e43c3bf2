using System.Collections.Generic;
using System.Linq;
using UpperComputer.BLL;
using UpperComputer.Common.Entity;
using Xunit;

namespace UpperComputer.Tests
{
    public class FrameTests
    {
        [Fact]
        public void ModbusReadRequestEndsWithModbusCrc()
        {
            // Slave 1, function 03, eight registers from register 0; the last two bytes are the
            // Modbus CRC, low byte first.
            Assert.Equal("01 03 00 00 00 08 44 0C", Util.ByteListToHexStr(new NModbusHelper().GetQueryDataSendData(1)));
        }

        [Fact]
        public void ModbusCheckCrcAcceptsABuiltFrameAndRefusesAChangedByte()
        {
            NModbusHelper helper = new NModbusHelper();
            List<byte> frame = helper.GetSetAddressSendData(1, 5).ToList();
            Assert.True(helper.CheckCRC(frame));

            // One byte is changed after the CRC was computed, so the same check must now fail.
            frame[5] = 6;
            Assert.False(helper.CheckCRC(frame));
        }

        [Fact]
        public void ProtocolSentFramesParseBackToTheirAddressesAndState()
        {
            ProtocolHelper helper = new ProtocolHelper();
            // Destination 70000 needs more than 16 bits, so a round trip only passes if addresses
            // are carried as 32-bit values.
            var sent = new (List<byte> Frame, string State)[]
            {
                (helper.SetIDSendFrame(15, 70000, 5), "设置新地址为5"),
                (helper.SetBaudRateSendFrame(15, 70000, 0x04, 0x0C, 0x0B), "设置RS485波特率为9600;RS232波特率为115200;CAN波特率为125 KBPS"),
                (helper.SetTimeSendFrame(15, 70000, 1), "设置开启定时上传"),
                (helper.QueryDataSendFrame(15, 70000), "数据查询"),
            };

            foreach (var (frame, state) in sent)
            {
                // OperateType.Sent parses a frame this program built itself, and the state text
                // describes the command.
                ReceiveDataEntity parsed = helper.ParseData(frame, OperateType.Sent);
                Assert.Equal(70000u, parsed.DestinationAddress);
                Assert.Equal(15u, parsed.SourceAddress);
                Assert.Equal(state, parsed.State);
            }
        }

        [Fact]
        public void ProtocolModuleRepliesParseToTheirValues()
        {
            ProtocolHelper helper = new ProtocolHelper();

            ReceiveDataEntity response = helper.ParseData(Reply(FrameType.Response, 0x01, 0x00), OperateType.Receive);
            Assert.Equal(100, response.Code);
            Assert.Equal("新地址设置成功", response.State);
            Assert.Equal("响应帧", response.FrameType);

            // Negative values, values past 16 bits and int.MaxValue show that each channel is read
            // as a signed 32-bit value, low byte first. The two leading domain bytes come before
            // the eight channels.
            int[] channels = { 1, -2, 300, -70000, 0, 5, 6, int.MaxValue };
            List<byte> domain = new List<byte> { 0x04, 0x00 };
            foreach (int channel in channels)
            {
                domain.AddRange(System.BitConverter.GetBytes(channel));
            }
            ReceiveDataEntity collected = helper.ParseData(Reply(FrameType.Query, domain.ToArray()), OperateType.Receive);
            Assert.Equal(100, collected.Code);
            Assert.Equal("接收采集数据", collected.State);
            Assert.Equal(channels.Select(c => c.ToString()), new[] { collected.CH0, collected.CH1, collected.CH2, collected.CH3, collected.CH4, collected.CH5, collected.CH6, collected.CH7 });

            // The codes 0x04, 0x0C and 0x0B give 9600, 115200 and 125 KBPS in both frames. The set
            // frame lists them RS485, RS232, CAN, while the heartbeat lists them CAN, RS232, RS485
            // after a leading 0x00.
            List<byte> heartBeat = Reply(FrameType.HeartBeat, 0x00, 0x0B, 0x0C, 0x04);
            ReceiveDataEntity beat = helper.ParseData(heartBeat, OperateType.Receive);
            Assert.Equal(100, beat.Code);
            Assert.Equal(("9600", "115200", "125 KBPS"), (beat.RS485BaudRate, beat.RS232BaudRate, beat.CanBaudRate));
            Assert.True(helper.IsHeartBeatFrame(heartBeat));
            Assert.False(helper.IsHeartBeatFrame(Reply(FrameType.Response, 0x01, 0x00)));
        }

        [Fact]
        public void ProtocolRefusesABrokenCrcAndBytesWithoutTheHeader()
        {
            ProtocolHelper helper = new ProtocolHelper();
            List<byte> broken = Reply(FrameType.Response, 0x01, 0x00);
            // Bytes 0 to 15 are the fixed header fields, so byte 16 is the first CRC byte.
            broken[16] ^= 0xFF;
            Assert.Equal("解析数据失败,效验错误", helper.ParseData(broken, OperateType.Receive).State);

            // A Modbus request lacks the 33 FF F0 0F header and is refused before any CRC check.
            Assert.Equal("非协议数据", helper.ParseData(new List<byte> { 0x01, 0x03, 0x00, 0x00, 0x00, 0x08 }, OperateType.Receive).State);
        }

        /// <summary>
        /// A module's frame as the parser reads it: header, destination 15, source 3, type, domain
        /// length, CRC of the domain, domain; numbers low byte first.
        /// </summary>
        private static List<byte> Reply(FrameType type, params byte[] domain)
        {
            // Only the low length byte is set, so this builder handles domains shorter than 256
            // bytes.
            List<byte> frame = new List<byte> { 0x33, 0xFF, 0xF0, 0x0F, 15, 0, 0, 0, 3, 0, 0, 0, (byte)type, 0, (byte)domain.Length, 0 };
            frame.AddRange(new ProtocolHelper().GetCRC(domain.ToList()));
            frame.AddRange(domain);
            return frame;
        }
    }
}
