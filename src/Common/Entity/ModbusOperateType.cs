using System.IO.Ports;

namespace UpperComputer.Common.Entity
{
    /// <summary>
    /// Values start at 1 and are independent of CommandCode, so SetID is 3 here but 1 in
    /// CommandCode.
    /// </summary>
    public enum ModbusOperateType
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        QueryData =1,
        /// <summary>
        /// 查询设备信息
        /// </summary>
        QueryDeviceInfo =2,
        /// <summary>
        /// 设置设备ID
        /// </summary>
        SetID =3,
        /// <summary>
        /// 设置波特率
        /// </summary>
        SetBaudRate =4,
    }
}
