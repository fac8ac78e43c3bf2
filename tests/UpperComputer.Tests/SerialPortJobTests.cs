using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using ModbusDevice;
using UpperComputer.BLL;
using UpperComputer.Common.Entity;
using Xunit;

namespace UpperComputer.Tests
{
    /// <summary>
    /// A socat virtual cable with the module stand-in on one end and SerialPortHelper.Instance
    /// open on the other.
    /// </summary>
    public sealed class SerialCableFixture : IDisposable
    {
        private readonly Process socat;
        private readonly SerialPort devicePort;
        private readonly Thread deviceThread;

        public SerialCableFixture()
        {
            this.Folder = Directory.CreateTempSubdirectory("cable").FullName;
            string deviceEnd = Path.Combine(this.Folder, "module");
            this.PortName = Path.Combine(this.Folder, "program");
            // socat links two raw pseudo-terminals. The module serves one end, and the program
            // opens the other by its link path.
            this.socat = Process.Start("socat", $"pty,raw,echo=0,link={deviceEnd} pty,raw,echo=0,link={this.PortName}");
            // This waits at most 100 × 50 ms = 5 s for both links, then goes on even if they are
            // missing.
            for (int i = 0; i < 100 && !(File.Exists(deviceEnd) && File.Exists(this.PortName)); i++)
            {
                Thread.Sleep(50);
            }

            this.Module = new Module(1, new short[8]);
            this.devicePort = new SerialPort(deviceEnd, 9600);
            this.devicePort.Open();
            // A background thread means a Serve loop that never returns cannot keep the test
            // process alive.
            this.deviceThread = new Thread(() => this.Module.Serve(this.devicePort)) { IsBackground = true };
            this.deviceThread.Start();
            // The shared singleton is opened last, so every test starts with the port open.
            this.Open();
        }

        public string Folder { get; }
        public string PortName { get; }
        public Module Module { get; }

        public void Open()
        {
            SerialPortHelper.Instance.Open(this.PortName, 9600, 8, StopBits.One, Parity.None);
        }

        /// <summary>
        /// Both port ends close first so Serve can end. The join is bounded to 1 s, and socat is
        /// killed before its folder is deleted.
        /// </summary>
        public void Dispose()
        {
            SerialPortHelper.Instance.Close();
            this.devicePort.Close();
            this.deviceThread.Join(1000);
            this.socat.Kill();
            this.socat.WaitForExit();
            Directory.Delete(this.Folder, true);
        }
    }

    /// <summary>
    /// All tests in the class share one cable, one module and the singleton port. Each test
    /// therefore sets the registers it relies on instead of assuming earlier state.
    /// </summary>
    public class SerialPortJobTests : IClassFixture<SerialCableFixture>
    {
        private readonly SerialCableFixture cable;
        private readonly NModbusHelper helper = new NModbusHelper();

        public SerialPortJobTests(SerialCableFixture cable)
        {
            this.cable = cable;
        }

        [Fact]
        public void OpenAndCloseFollowThePort()
        {
            SerialPortHelper.Instance.Close();
            Assert.False(SerialPortHelper.Instance.IsOpen);
            // A failed open must leave IsOpen false. The test reopens the cable at the end so
            // later tests find the port open.
            Assert.ThrowsAny<Exception>(() => SerialPortHelper.Instance.Open(Path.Combine(this.cable.Folder, "none"), 9600, 8, StopBits.One, Parity.None));
            Assert.False(SerialPortHelper.Instance.IsOpen);

            this.cable.Open();
            Assert.True(SerialPortHelper.Instance.IsOpen);
        }

        [Fact]
        public void ReadDataGivesTheChannelsInOrder()
        {
            // 32767 is short.MaxValue, and the negatives check that register bits read back as
            // signed values.
            short[] channels = { 120, -35, 0, 4000, 5, 6, 7, 32767 };
            this.SetChannels(channels);

            IList<byte> reply = SerialPortHelper.Instance.SendAndReceiveData(this.helper.GetQueryDataSendData(this.cable.Module.Address));

            ModbusReceiveDataEntity data = this.helper.ParseData(reply, ModbusOperateType.QueryData);
            Assert.Null(data.Msg);
            Assert.Equal(Array.ConvertAll(channels, c => (int)c), data.Data);
        }

        [Fact]
        public void DeviceInfoGivesTheAddressAndBaudRate()
        {
            // Code 4 is the same baud code that maps to 9600 in the framed protocol.
            this.cable.Module.Registers[Module.BaudRateRegister] = 4;

            ModbusReceiveDataEntity info = this.QueryDeviceInfo();

            Assert.Equal(this.cable.Module.Address, info.Address);
            Assert.Equal("9600", ProtocolHelper.DictionaryBaudRate[info.BaudRate]);
        }

        [Fact]
        public void SetAddressMovesTheModuleThatTheScanThenFinds()
        {
            // The module is reset to address 1, because the scan must then find it at 7 and give 0
            // for the old address.
            this.cable.Module.Registers[Module.AddressRegister] = 1;

            IList<byte> reply = this.helper.SetAddress(this.helper.GetSetAddressSendData(1, 7));

            ModbusReceiveDataEntity parsed = this.helper.ParseData(reply, ModbusOperateType.SetID);
            Assert.Equal((0, null), (parsed.Code, parsed.Msg));
            Assert.Equal(7, this.helper.GetSlaveId(7));
            Assert.Equal(0, this.helper.GetSlaveId(1));
        }

        [Fact]
        public void SetBaudRateIsReadBackByDeviceInfo()
        {
            this.cable.Module.Registers[Module.BaudRateRegister] = 4;

            IList<byte> reply = SerialPortHelper.Instance.SendAndReceiveData(this.helper.GetSetBaudRateSendData(this.cable.Module.Address, 6));

            Assert.Equal(0, this.helper.ParseData(reply, ModbusOperateType.SetBaudRate).Code);
            Assert.Equal(6, this.QueryDeviceInfo().BaudRate);
        }

        [Fact]
        public void FramedProtocolQueriesSetsTheAddressAndUploadsOnATimer()
        {
            ProtocolHelper protocol = new ProtocolHelper();
            ReceiveDataEntity Parse(IList<byte> reply) => protocol.ParseData(reply.ToList(), OperateType.Receive);
            short[] channels = { 9, -120, 0, 300, 4, 5, 6, 7 };
            this.SetChannels(channels);
            this.cable.Module.Registers[Module.AddressRegister] = 1;

            // The reply swaps the roles: the module at 1 is the source and the program at 15 is
            // the destination.
            ReceiveDataEntity data = Parse(protocol.QueryDataReceiveFrame(protocol.QueryDataSendFrame(15, 1)));
            Assert.Equal((100, "接收采集数据", 1u, 15u), (data.Code, data.State, data.SourceAddress, data.DestinationAddress));
            Assert.Equal(Array.ConvertAll(channels, c => c.ToString()), new[] { data.CH0, data.CH1, data.CH2, data.CH3, data.CH4, data.CH5, data.CH6, data.CH7 });

            Assert.Equal("新地址设置成功", Parse(protocol.SetIDReceiveFrame(protocol.SetIDSendFrame(15, 1, 9))).State);
            Assert.Equal(100, Parse(protocol.QueryDataReceiveFrame(protocol.QueryDataSendFrame(15, 9))).Code);

            Assert.Equal("定时上传开启或关闭设置成功", Parse(protocol.SetTimeReceiveFrame(protocol.SetTimeSendFrame(15, 9, 1))).State);
            // The pushed upload is read while the timer is still on.
            ReceiveDataEntity pushed = Parse(protocol.TimeReceiveFrame());
            Assert.Equal(100, Parse(protocol.SetTimeReceiveFrame(protocol.SetTimeSendFrame(15, 9, 0))).Code);
            // The address is reset before the asserts run, so a failing assert cannot leave the
            // module at 9 for other tests.
            this.cable.Module.Registers[Module.AddressRegister] = 1;
            Assert.Equal(("无响应帧", "接收采集数据", channels[1].ToString()), (pushed.FrameType, pushed.State, pushed.CH1));
        }

        [Fact]
        public void SendDataWaitsUntilAnExchangeOnAnotherThreadIsOver()
        {
            IList<byte> unanswered = new List<byte>();
            using ManualResetEventSlim started = new ManualResetEventSlim();
            Thread probe = new Thread(() =>
            {
                started.Set();
                // No module answers address 2, so this exchange holds the port until its receive
                // gives up and returns null.
                unanswered = SerialPortHelper.Instance.SendAndReceiveData(this.helper.GetQueryDataSendData(2));
            });
            probe.Start();
            started.Wait();
            // Sleeping gives the probe time to enter its exchange. SendData must then block until
            // that exchange is over, or the probe would take the module's reply.
            Thread.Sleep(40);

            SerialPortHelper.Instance.SendData(this.helper.GetQueryDataSendData(this.cable.Module.Address).ToList());
            List<byte> reply = SerialPortHelper.Instance.ReceiveData();
            probe.Join();

            Assert.Null(unanswered);
            Assert.Null(this.helper.ParseData(reply, ModbusOperateType.QueryData).Msg);
        }

        private void SetChannels(short[] channels)
        {
            for (int i = 0; i < channels.Length; i++)
            {
                // The ushort cast keeps the bit pattern; for example, -35 is stored as 65501.
                this.cable.Module.Registers[i] = (ushort)channels[i];
            }
        }

        private ModbusReceiveDataEntity QueryDeviceInfo()
        {
            IList<byte> reply = SerialPortHelper.Instance.SendAndReceiveData(this.helper.GetDeviceInfoSendData(this.cable.Module.Address));
            return this.helper.ParseData(reply, ModbusOperateType.QueryDeviceInfo);
        }
    }
}
