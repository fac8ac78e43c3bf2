/*
 * Builds and checks Modbus RTU frames for a slave device over a serial line. Each Get...SendData
 * method lays out the slave address, a function code, a two-byte register address and a two-byte
 * count or value, then appends two CRC bytes from GetCRC. Replies go through ParseData, which runs
 * CheckCRC over the whole frame and then fills a ModbusReceiveDataEntity via ParseQueryData or
 * ParseDeviceInfo. GetSlaveId and SetAddress hand frames to the shared SerialPortHelper.Instance
 * to send them and collect the reply.
 */
using CRC;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using UpperComputer.Common.Entity;

namespace UpperComputer.BLL
{
    /// <summary>
    /// The register address lists are static and shared by every instance; their two bytes go into
    /// frames as register high byte then low byte.
    /// </summary>
    public class NModbusHelper
    {
        /// <summary>
        /// 从机ID地址为{0x00,0x64}
        /// </summary>
        public static IList<byte> SlaveIdAddress = new List<byte> { 0x00, 0x64 };

        /// <summary>
        /// 波特率地址为{0x00,0x65}
        /// </summary>
        public static IList<byte> BaudRateAddress = new List<byte> { 0x00, 0x65 };

        public object obj = new object();

        /// <summary>
        /// 查询数据起始地址
        /// </summary>
        public static IList<byte> QueryDataStartAddress = new List<byte> { 0x00, 0x00 };

        /// <summary>
        /// 获取查询modbus数据
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public IList<byte> GetQueryDataSendData(byte address)
        {

            // Read request (function 0x03) for registers from address 0x0000; for slave 1 the
            // frame is 01 03 00 00 00 08 followed by two CRC bytes, eight bytes in all.
            List<byte> resultData = new List<byte>();
            //添加从机地址
            resultData.Add(address);
            //功能码
            resultData.Add(0x03);
            //添加起始地址高低位
            resultData.AddRange(QueryDataStartAddress);
            //添加查询占用的数据个数高低位
            resultData.Add(0x00);
            // A count of 0x0008 asks for eight registers, so a matching reply carries 16 data
            // bytes, which ParseQueryData turns into eight values.
            resultData.Add(0x08);
            //获取CRC
            List<byte> crcData = GetCRC(resultData);
            //添加CRC
            resultData.AddRange(crcData);
            return resultData;
        }

        /// <summary>
        /// 获取查询Device数据
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public IList<byte> GetDeviceInfoSendData(byte address)
        {

            // Reads two registers starting at 0x0064, the slave-ID register followed by the
            // baud-rate register at 0x0065; ParseDeviceInfo reads the reply.
            List<byte> resultData = new List<byte>();
            //添加从机地址
            resultData.Add(address);
            //功能码
            resultData.Add(0x03);
            //添加起始地址高低位
            resultData.AddRange(SlaveIdAddress);
            //添加查询占用的数据个数高低位
            resultData.Add(0x00);
            resultData.Add(0x02);
            //获取CRC
            List<byte> crcData = GetCRC(resultData);
            //添加CRC
            resultData.AddRange(crcData);
            return resultData;
        }

        /// <summary>
        /// 设置查询返回id
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public byte GetSlaveId(byte address)
        {
            // Probes a slave by reading one register at 0x0000 and waiting for any reply; neither
            // the reply content nor its CRC is checked.
            List<byte> resultData = new List<byte>();
            //添加从机地址
            resultData.Add(address);
            //功能码
            resultData.Add(0x03);
            //添加起始地址高低位
            resultData.AddRange(QueryDataStartAddress);
            //添加查询占用的数据个数高低位
            resultData.Add(0x00);
            resultData.Add(0x01);
            //获取CRC
            List<byte> crcData = GetCRC(resultData);
            //添加CRC
            resultData.AddRange(crcData);
            //返回结果
            IList<byte> resultBytes = SerialPortHelper.Instance.FastSendAndReceiveData(resultData);
            if (resultBytes == null || !resultBytes.Any())
            {
                // No reply maps to 0 and any reply returns the probed address, so a result of 0
                // cannot tell an unanswered probe from a probe of address 0.
                return 0;
            }
            return address;
        }
        /// <summary>
        /// 获取CRC
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<byte> GetCRC(List<byte> data)
        {
            //CRC结果
            List<byte> resultData = new List<byte> { 0x00, 0x00 };
            // Null or empty input, a library result shorter than two bytes, or any exception all
            // yield the fallback {0x00, 0x00}.
            if (data == null || data.Count <= 0)
            {
                return resultData;
            }

            try
            {
                Crc crc = new Crc(CrcStdParams.StandartParameters[CrcAlgorithms.Crc16Modbus]);

                //第一次获取16位crc值
                byte[] crcData = crc.GetCrc(data.ToArray(), 0, data.Count);
                if (crcData == null || crcData.Length < 2)
                {
                    return resultData;
                }
                //获取最后两个值
                resultData = crcData.ToList();
                // Only the last two bytes of the CRC-16/MODBUS result are kept and their order is
                // reversed; CheckCRC compares a frame's trailing two bytes against this same
                // order.
                if (resultData.Count > 2)
                {
                    resultData.RemoveRange(0, resultData.Count - 2);
                }
                //倒序
                resultData.Reverse();
                return resultData;
            }
            catch
            {
                return resultData;
            }
        }

        /// <summary>
        /// 设置地址
        /// </summary>
        /// <param name="address"></param>
        /// <param name="newAddress"></param>
        /// <returns></returns>
        public IList<byte> GetSetAddressSendData(byte address, byte newAddress)
        {
            // Write-single-register (function 0x06) to register 0x0064; e.g. address 1 and
            // newAddress 5 give 01 06 00 64 00 05 plus CRC. The high byte is fixed at 0, so only
            // values 0–255 can be written.
            List<byte> resultData = new List<byte>();
            //添加从机地址
            resultData.Add(address);
            //功能码
            resultData.Add(0x06);
            resultData.AddRange(SlaveIdAddress);
            //添加新地址高低位
            resultData.Add(0x00);
            resultData.Add(newAddress);
            //获取CRC
            List<byte> crcData = GetCRC(resultData);
            //添加CRC
            resultData.AddRange(crcData);
            return resultData;
        }
        /// <summary>
        /// 设置波特率
        /// </summary>
        /// <param name="address"></param>
        /// <param name="baudRate"></param>
        /// <returns></returns>
        public IList<byte> GetSetBaudRateSendData(byte address, byte baudRate)
        {
            // Same layout as the address write but aimed at register 0x0065, with baudRate written
            // as the register's low byte.
            List<byte> resultData = new List<byte>();
            //添加从机地址
            resultData.Add(address);
            //功能码
            resultData.Add(0x06);
            resultData.AddRange(BaudRateAddress);
            //添加波特率高低位
            resultData.Add(0x00);
            resultData.Add(baudRate);
            //获取CRC
            List<byte> crcData = GetCRC(resultData);
            //添加CRC
            resultData.AddRange(crcData);
            return resultData;
        }
        /// <summary>
        /// 设置地址
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public IList<byte> SetAddress(IList<byte> data)
        {
            // Forwards whatever frame it is given through the shared serial helper and returns the
            // raw reply.
            return SerialPortHelper.Instance.SendAndReceiveData(data);
        }

        /// <summary>
        /// 解析返回的数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ModbusReceiveDataEntity ParseData(IList<byte> data, ModbusOperateType type)
        {
            // Null or empty input returns null rather than an entity, so callers must handle a
            // missing reply separately from a failed parse.
            if (data == null || !data.Any())
            {
                return null;
            }

            ModbusReceiveDataEntity resultData = new ModbusReceiveDataEntity();
            //效验CRC
            if (!CheckCRC(data))
            {
                // Code -1 marks a failed parse; on success Code keeps its default of 0.
                resultData.Code = -1;
                resultData.Msg = "效验失败";
                return resultData;
            }

            switch (type)
            {
                case ModbusOperateType.QueryData:
                    //查询数据
                    ParseQueryData(data, resultData);
                    break;
                case ModbusOperateType.QueryDeviceInfo:
                    ParseDeviceInfo(data, resultData);
                    break;
                // Write replies only get the CRC check; no fields are filled for them.
                case ModbusOperateType.SetID:
                    break;
                case ModbusOperateType.SetBaudRate:
                    break;
                default:
                    break;
            }


            return resultData;
        }
        /// <summary>
        /// 解析查询数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public void ParseQueryData(IList<byte> data, ModbusReceiveDataEntity resultData)
        {
            // Reply layout: slave address, function code, byte count at index 2, then that many
            // data bytes, then CRC.
            if (data.Count < 3)
            {
                resultData.Code = -1;
                resultData.Msg = "数据格式错误";
                return;
            }
            byte dataLength = data[2];

            //按每两个字节分组
            IList<IList<byte>> tempList = new List<IList<byte>>();
            //dataLength个字节之后为校验数据
            for (int i = 3; i < 3 + dataLength; i++)
            {
                //地址相差2位
                if (i % 2 == 1)
                {
                    // Data starts at odd index 3, so each odd index opens a new pair: bytes 3–4,
                    // 5–6 and so on. With an odd byte count the last pair holds one byte, which
                    // BytesConvertInt turns into 0.
                    tempList.Add(new List<byte>());
                }
                tempList.Last().Add(data[i]);
            }
            resultData.Data = new List<int>();
            //每2位转化成10进制数据
            for (int i = 0; i < tempList.Count; i++)
            {
                // E.g. byte count 4 with data 00 0A FF FE yields Data = [10, -2].
                resultData.Data.Add(BytesConvertInt(tempList[i]));
            }
        }

        /// <summary>
        /// 将高低位字节数据转化成10进制数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int BytesConvertInt(IList<byte> data)
        {
            // Fewer than two bytes returns 0; bytes past the second are ignored.
            if (data == null || data.Count < 2)
            {
                return 0;
            }

            //转化
            int sum = data[0] * 256 + data[1];

            // Reads the pair as a signed 16-bit two's-complement value: 0x01 0x2C gives 300, while
            // 0xFF 0xFE gives 65534, which becomes -2.
            if (sum >= 32768)
            {
                sum -= 65536;
            }
            return sum;
        }

        /// <summary>
        /// 解析设备信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public void ParseDeviceInfo(IList<byte> data, ModbusReceiveDataEntity resultData)
        {
            // For the two-register device query the reply holds the ID register at indexes 3–4 and
            // the baud register at 5–6; only each low byte is kept.
            if (data.Count < 7)
            {
                resultData.Code = -1;
                resultData.Msg = "数据格式错误";
                return;
            }
            resultData.Address = data[4];
            resultData.BaudRate = data[6];
        }


        /// <summary>
        /// 校验CRC校验
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool CheckCRC(IList<byte> data)
        {
            // Frames shorter than two bytes have no CRC and fail; a two-byte frame leaves nothing
            // to hash, so it is compared with GetCRC's {0x00, 0x00} fallback.
            if (data.Count < 2)
            {
                return false;
            }
            //复制前面的所有字段
            IList<byte> tempData = new List<byte>();
            IList<byte> checkData = new List<byte>();
            // Splits the frame into the payload and its trailing two CRC bytes, then recomputes
            // the CRC over the payload alone.
            for (int i = 0; i < data.Count; i++)
            {
                //将最后两位存入checkdata,其他存入tempdata
                if (i == data.Count - 1 || i == data.Count - 2)
                {
                    checkData.Add(data[i]);
                }
                else
                {
                    tempData.Add(data[i]);
                }
            }
            //复制计算CRC
            List<byte> crcData = GetCRC(tempData.ToList());
            //判断结果是否一致
            if (crcData[0] != checkData[0] || crcData[1] != checkData[1])
            {
                return false;
            }
            return true;
        }


    }
}
