using System.ComponentModel;
using System.IO.Ports;

namespace UpperComputer.Common.Entity
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperateType
    {
        /// <summary>
        /// 主机发送
        /// </summary>
        Sent = 0x01,
        /// <summary>
        /// 主机接收
        /// </summary>
        Receive = 0x02,
    }

    /// <summary>
    /// The Description text here is what GetEnumDescription returns, so each member needs its
    /// attribute to get a display name.
    /// </summary>
    public enum FrameType
    {
        /// <summary>
        /// 设置帧
        /// </summary>
        [Description("设置帧")]
        Set = 0x01,
        /// <summary>
        /// 查询帧
        /// </summary>
        [Description("查询帧")]
        Query = 0x02,
        /// <summary>
        /// 响应帧
        /// </summary>
        [Description("响应帧")]
        Response = 0x03,
        /// <summary>
        /// 心跳帧
        /// </summary>
        [Description("心跳帧")]
        HeartBeat = 0x04,
        /// <summary>
        /// 无响应帧
        /// </summary>
        [Description("无响应帧")]
        NoResponse = 0x05,
        /// <summary>
        /// 错误帧
        /// </summary>
        [Description("错误帧")]
        Error = 0x06,
    }
    /// <summary>
    /// Identifies which serial interface a baud-rate setting applies to.
    /// </summary>
    public enum BaudRateEnum
    {
        /// <summary>
        /// RS485波特率
        /// </summary>
        RS485BaudRate = 0x01,
        /// <summary>
        /// RS232波特率
        /// </summary>
        RS232BaudRate = 0x02,
        /// <summary>
        /// CAN波特率
        /// </summary>
        CANBaudRate = 0x03,
    }

    /// <summary>
    /// Numeric codes for each command kind.
    /// </summary>
    public enum CommandCode
    {
        /// <summary>
        /// 设置ID
        /// </summary>
        SetID = 0x01,
        /// <summary>
        /// 设置波特率
        /// </summary>
        SetBaudRate = 0x02,
        /// <summary>
        /// 定时发送
        /// </summary>
        TimeSend = 0x03,
        /// <summary>
        /// 数据读取
        /// </summary>
        CollectionData = 0x04,

    }
}
