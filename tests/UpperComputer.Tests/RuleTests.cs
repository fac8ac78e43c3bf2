using System.Collections.Generic;
using System.IO.Ports;
using UpperComputer.BLL;
using UpperComputer.Common.Entity;
using Xunit;

namespace UpperComputer.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ModbusParseDataRefusesBadCrcShortAndEmptyReplies()
        {
            NModbusHelper helper = new NModbusHelper();
            List<byte> reply = new List<byte> { 0x01, 0x03, 0x04, 0x00, 0x01, 0x00, 0x04 };
            // The byte count and data are valid here and only the CRC is wrong, so this case
            // isolates the CRC check.
            reply.AddRange(helper.GetCRC(reply));
            reply[reply.Count - 1] ^= 0xFF;
            ModbusReceiveDataEntity badCrc = helper.ParseData(reply, ModbusOperateType.QueryDeviceInfo);
            Assert.Equal((-1, "效验失败"), (badCrc.Code, badCrc.Msg));

            // The CRC is correct but the declared two data bytes are missing, so the failure comes
            // from the length rule and not the CRC.
            List<byte> shortReply = new List<byte> { 0x01, 0x03, 0x02 };
            shortReply.AddRange(helper.GetCRC(shortReply));
            ModbusReceiveDataEntity tooShort = helper.ParseData(shortReply, ModbusOperateType.QueryDeviceInfo);
            Assert.Equal((-1, "数据格式错误"), (tooShort.Code, tooShort.Msg));

            // An empty reply gives null rather than an entity with Code -1.
            Assert.Null(helper.ParseData(new List<byte>(), ModbusOperateType.QueryData));
        }

        [Fact]
        public void AddressChecksRefuseEmptyNonNumberAndOutOfRangeText()
        {
            string msg = "";
            // Text of only whitespace counts as empty.
            Assert.False(Util.CheckSlaveId(" ", ref msg));
            Assert.Equal("设备地址不能为空", msg);
            Assert.False(Util.CheckSlaveId("abc", ref msg));
            Assert.Equal("设备地址格式错误，值为1~255范围的整数", msg);
            Assert.False(Util.CheckSlaveId("0", ref msg));
            Assert.Equal("设备地址值错误，值为1~255范围的整数", msg);
            Assert.True(Util.CheckSlaveId("255", ref msg));

            Assert.False(Util.CheckNewSlaveId("", ref msg));
            Assert.Equal("设备新地址不能为空", msg);
            // For the new address, 256 is reported as a format error, while 0 parses and fails
            // only the 1 to 255 range.
            Assert.False(Util.CheckNewSlaveId("256", ref msg));
            Assert.Equal("设备新地址格式错误，值为1~255范围的整数", msg);
            Assert.False(Util.CheckNewSlaveId("0", ref msg));
            Assert.Equal("设备新地址值错误，值为1~255范围的整数", msg);
            Assert.True(Util.CheckNewSlaveId("1", ref msg));
        }

        [Fact]
        public void TimingRateCheckRefusesEmptyNonNumberAndOutOfRangeText()
        {
            string msg = "";
            Assert.False(Util.CheckTimingRate("", ref msg));
            Assert.Equal("请录入定时读取的时间间隔", msg);
            Assert.False(Util.CheckTimingRate("1s", ref msg));
            Assert.Equal("录入的时间间隔格式错误，值为1~100000范围的整数", msg);
            // Both ends of 1 to 100000 are allowed, so 100001 is the smallest refused number.
            Assert.False(Util.CheckTimingRate("100001", ref msg));
            Assert.Equal("录入的时间间隔错误，值为1~100000范围的整数", msg);
            Assert.True(Util.CheckTimingRate("1000", ref msg));
        }

        [Fact]
        public void StopBitsAndParityMapTheirTextAndFallBackToNone()
        {
            Assert.Equal(StopBits.OnePointFive, CoreBll.GetStopBits("1.5"));
            Assert.Equal(StopBits.Two, CoreBll.GetStopBits("2"));
            // Unknown text falls back to StopBits.None, not StopBits.One.
            Assert.Equal(StopBits.None, CoreBll.GetStopBits("3"));

            Assert.Equal(Parity.Odd, CoreBll.GetParity("1"));
            Assert.Equal(Parity.Even, CoreBll.GetParity("2"));
            // Only the digit codes map; a word such as "odd" gives Parity.None.
            Assert.Equal(Parity.None, CoreBll.GetParity("odd"));
        }
    }
}
