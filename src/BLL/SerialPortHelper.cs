/*
 * Wraps one shared SerialPort behind a lazily created singleton and offers blocking write, read
 * and write-then-read operations on it. Open must configure and open the port before any transfer,
 * because the transfer methods call the port directly. Every transfer method locks the same
 * object, so a pending ReceiveData, which can wait up to three seconds, holds off all sends. The
 * send-and-receive methods write the request, spin for up to 100 ms waiting for the first reply
 * byte, then keep reading until an expected length derived from the request is reached or 200 ms
 * have passed.
 */
#pragma warning disable 1591

namespace UpperComputer.BLL
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// 串口帮助类
    /// </summary>
    public class SerialPortHelper
    {
        #region 私有字段

        /// <summary>
        /// Guards only the lazy creation in Instance.
        /// </summary>
        private static object Obj = new object();

        private static SerialPortHelper serialPortHelper;

        private SerialPort serialPort;

        /// <summary>
        /// One lock under three names: SendData, ReceiveData and the send-and-receive methods
        /// serialise against one another on the shared port.
        /// </summary>
        private static object _sendLock = new object();
        private static object _receiveLock = _sendLock;
        private static object _sendAndRecLock = _sendLock;

        #endregion 私有字段

        #region 私有构造方法

        private SerialPortHelper()
        {
            // The port is created without settings; Open supplies them before opening it.
            this.serialPort = new SerialPort();
        }

        #endregion 私有构造方法

        #region 公共属性

        /// <summary>
        /// Gets a value indicating whether 是否开启了
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.serialPort.IsOpen;
            }
        }

        /// <summary>
        /// Gets 实例
        /// </summary>
        public static SerialPortHelper Instance
        {
            get
            {
                // The null check and the creation run under the lock, so concurrent first calls
                // share one instance. The lock is still taken on every later access.
                lock (Obj)
                {
                    if (serialPortHelper == null)
                    {
                        serialPortHelper = new SerialPortHelper();
                    }
                }

                return serialPortHelper;
            }
        }

        #endregion 公共属性

        #region 公共方法

        /// <summary>
        /// 开启串口
        /// </summary>
        /// <param name="portName">端口名称</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="dataBits">数据位,通常值为8</param>
        /// <param name="stopBits">停止位</param>
        /// <param name="parity">效验方式</param>
        public void Open(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity)
        {
            // Settings are applied before opening. Exceptions from SerialPort.Open, for example
            // for a missing or busy port, reach the caller.
            this.serialPort.PortName = portName;
            this.serialPort.BaudRate = baudRate;
            this.serialPort.DataBits = dataBits;
            this.serialPort.StopBits = stopBits;
            this.serialPort.Parity = parity;
            this.serialPort.Open();
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public void Close()
        {
            this.serialPort.Close();
        }

        /// <summary>
        /// 获得该串口对象
        /// </summary>
        /// <returns>该串口对象</returns>
        public SerialPort GetSerialPort()
        {
            // Reads or writes made directly on the returned object do not take the lock that the
            // helper methods share.
            return this.serialPort;
        }

        /// <summary>
        /// 发送数据并接收数据
        /// </summary>
        /// <param name="sendData">发送的数据内容</param>
        /// <returns>接收数据</returns>
        public IList<byte> FastSendAndReceiveData(IList<byte> sendData)
        {
            lock (_sendAndRecLock)
            {
                try
                {
                    var sendDataArr = sendData.ToArray();

                    this.serialPort.Write(sendDataArr, 0, sendDataArr.Length);

                    DateTime startTime = DateTime.Now;

                    // Spins without sleeping for up to 100 ms after the write, keeping a CPU core
                    // busy while it waits for the first reply byte.
                    while (this.serialPort.BytesToRead == 0)
                    {
                        if (DateTime.Now.Subtract(startTime).TotalMilliseconds > 100)
                        {
                            break;
                        }
                    }

                    if (serialPort.BytesToRead == 0)
                    {
                        // Null here means nothing arrived within that window.
                        return null;
                    }

                    List<byte> recData = new List<byte>();

                    byte[] buffer = new byte[this.serialPort.BytesToRead];
                    this.serialPort.Read(buffer, 0, buffer.Length);

                    if (buffer != null && buffer.Any())
                    {
                        recData.AddRange(buffer.ToList());
                    }

                    // The expected reply length depends on byte 1 of the request. For 6 the reply
                    // is as long as the request; for 3 it is 5 plus twice the 16-bit value in
                    // bytes 4 and 5, so a value of 10 gives 25 bytes. Any other byte keeps the
                    // length at 0, so only the first chunk is returned.
                    int length = 0;
                    // 查询命令
                    if (sendData[1] == 6)
                    {
                        length = sendData.Count;
                    }
                    // 查询下位机的数据
                    else if (sendData[1] == 3)
                    {
                        length = Util.ByteListToUShort(new List<byte> { sendData[4], sendData[5] }) * 2 + 5;
                    }

                    // Collects further chunks until the length is reached or 200 ms have passed
                    // since the write. A short reply is returned as it is, so callers must check
                    // its length.
                    while (recData.Count < length)
                    {
                        if (this.serialPort.BytesToRead != 0)
                        {
                            byte[] buffer2 = new byte[this.serialPort.BytesToRead];
                            this.serialPort.Read(buffer2, 0, buffer2.Length);

                            if (buffer2 != null && buffer2.Any())
                            {
                                recData.AddRange(buffer2.ToList());
                            }
                        }

                        if (DateTime.Now.Subtract(startTime).TotalMilliseconds > 200)
                        {
                            break;
                        }
                    }

                    return recData;
                }
                catch
                {
                    // Any exception is turned into null, such as a closed port or a request too
                    // short for the bytes indexed above. By that point the request may already
                    // have been written.
                    return null;
                }
            }
        }

        /// <summary>
        /// 发送数据并接收数据
        /// </summary>
        /// <param name="sendData">发送的数据内容</param>
        /// <returns>接收数据</returns>
        public IList<byte> SendAndReceiveData(IList<byte> sendData)
        {
            // Performs the same steps with the same timeouts as FastSendAndReceiveData. The
            // ProtocolHelper receive methods use this one.
            lock (_sendAndRecLock)
            {
                try
                {
                    var sendDataArr = sendData.ToArray();

                    this.serialPort.Write(sendDataArr, 0, sendDataArr.Length);
                    DateTime startTime = DateTime.Now;

                    while (this.serialPort.BytesToRead == 0)
                    {
                        if (DateTime.Now.Subtract(startTime).TotalMilliseconds > 100)
                        {
                            break;
                        }
                    }

                    if (serialPort.BytesToRead == 0)
                    {
                        return null;
                    }

                    List<byte> recData = new List<byte>();

                    byte[] buffer = new byte[this.serialPort.BytesToRead];
                    this.serialPort.Read(buffer, 0, buffer.Length);
                    if (buffer != null && buffer.Any())
                    {
                        recData.AddRange(buffer.ToList());
                    }   

                    int length = 0;
                    // 查询命令
                    if (sendData[1] == 6)
                    {
                        length = sendData.Count;
                    }
                    // 查询下位机的数据
                    else if (sendData[1] == 3)
                    {
                        length = Util.ByteListToUShort(new List<byte> { sendData[4], sendData[5] }) * 2 + 5;
                    }

                    while (recData.Count < length)
                    {
                        if (this.serialPort.BytesToRead != 0)
                        {
                            byte[] buffer2 = new byte[this.serialPort.BytesToRead];
                            this.serialPort.Read(buffer2, 0, buffer2.Length);

                            if (buffer2 != null && buffer2.Any())
                            {
                                recData.AddRange(buffer2.ToList());
                            }
                        }

                        if (DateTime.Now.Subtract(startTime).TotalMilliseconds > 200)
                        {
                            break;
                        }
                    }

                    return recData;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="sendData">指令数据</param>
        public void SendData(List<byte> sendData)
        {
            // Takes the shared lock, so a write cannot interleave with a send-and-receive
            // exchange. Exceptions from Write are not caught.
            lock (_sendLock)
            {
                var sendDataArr = sendData.ToArray();
                this.serialPort.Write(sendDataArr, 0, sendDataArr.Length);
            }
        }

        /// <summary>
        /// 接受数据，设定超时时间
        /// </summary>
        /// <returns>接收数据</returns>
        public List<byte> ReceiveData()
        {
            lock (_receiveLock)
            {
                DateTime startTime = DateTime.Now;

                // Polls every millisecond for the first byte and throws after 3 s, so callers get
                // an exception rather than null on silence.
                while (this.serialPort.BytesToRead == 0)
                {
                    // 0.001s;
                    Thread.Sleep(1);

                    if (DateTime.Now.Subtract(startTime).TotalMilliseconds > 3000)
                    {
                        throw new Exception("无响应");
                    }
                }

                // 0.05s;
                Thread.Sleep(50);

                // After the 50 ms pause, reads everything buffered at that moment. Bytes that
                // arrive later stay for the next call, so a long reply may come back in pieces.
                byte[] recDataByteArr = new byte[this.serialPort.BytesToRead];
                this.serialPort.Read(recDataByteArr, 0, recDataByteArr.Length);

                if (recDataByteArr == null || !recDataByteArr.Any())
                {
                    return null;
                }

                return recDataByteArr.ToList();
            }
        }

        #endregion 公共方法
    }
}

#pragma warning restore 1591
