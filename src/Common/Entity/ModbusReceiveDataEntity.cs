/*
 * Result of NModbusHelper.ParseData: Code -1 with Msg on failure, Data for register reads, and
 * Address and BaudRate for device queries.
 */
using System;
using System.Collections.Generic;

namespace UpperComputer.Common.Entity
{
    public class ModbusReceiveDataEntity
    {
        /// <summary>
        /// 操作方式
        /// </summary>
        public OperateType Type { get; set; }
        public int Code { get; set; }
        public string Msg { get; set; }
        public string CH1 { get; set; }
        public string CH2 { get; set; }
        public string CH3 { get; set; }
        public string CH4 { get; set; }
        public string CH5 { get; set; }
        public string CH6 { get; set; }
        public string CH7 { get; set; }
        public string CH8 { get; set; }
        public byte Address { get; set; }
        public byte BaudRate { get; set; }

        public string CanBaudRate { get; set; }

        /// <summary>
        /// One signed value per register pair, filled only for QueryData replies.
        /// </summary>
        public IList<int> Data { get; set; }
    }
}
