/*
 * Record of a received frame, holding the operation type, destination and source addresses, frame
 * type, return and state codes, per-channel values and baud rates. All of these are plain settable
 * properties with no logic.
 */
using System;

namespace UpperComputer.Common.Entity
{
    public class ReceiveDataEntity
    {
        /// <summary>
        /// 操作方式
        /// </summary>
        public OperateType Type { get; set; }
        /// <summary>
        /// 目标地址
        /// </summary>
        public uint DestinationAddress { get; set; }

        /// <summary>
        /// 源地址
        /// </summary>
        public uint SourceAddress { get; set; }

        /// <summary>
        /// 帧类型
        /// </summary>
        public string FrameType { get; set; }
        /// <summary>
        /// 返回码
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 状态码
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 故障
        /// </summary>
        public string CH0 { get; set; }
        /// <summary>
        /// CH0 through CH7 give eight channel fields numbered from zero, unlike CH1–CH8 in
        /// ModbusReceiveDataEntity.
        /// </summary>
        public string CH1 { get; set; }
        public string CH2 { get; set; }
        public string CH3 { get; set; }
        public string CH4 { get; set; }
        public string CH5 { get; set; }
        public string CH6 { get; set; }
        public string CH7 { get; set; }

        /// <summary>
        /// Baud rates are kept as text here, while BaudRateEntity holds them as byte codes.
        /// </summary>
        public string RS485BaudRate { get; set; }

        public string RS232BaudRate { get; set; }

        public string CanBaudRate { get; set; }

    }
}
