/*
 * Helpers that turn serial-port choices into values usable with System.IO.Ports. One method lists
 * the available port names for a picker, and two map text codes for stop bits and parity to their
 * enums. All methods are static and keep no state.
 */
using System.Collections.Generic;
using System.IO.Ports;
using UpperComputer.Common.Entity;
using System.Linq;

namespace UpperComputer.BLL
{
    public class CoreBll
    {
        /// <summary>
        /// 获取串口名称筛选
        /// </summary>
        /// <returns></returns>
        public static IList<KeyValue<string, string>> GetPortNameList()
        {
            IList<KeyValue<string, string>> list = new List<KeyValue<string, string>>();
            string[] portNames = SerialPort.GetPortNames();
            // With no ports found the method returns null, not an empty list, so callers must
            // check for null.
            if (portNames == null || !portNames.Any())
            {
                return null;
            }

            foreach (var portname in portNames)
            {
                // Each port name serves as both key and displayed value, e.g. COM3 becomes {PKey =
                // COM3, PValue = COM3}.
                KeyValue<string, string> keyValue = new KeyValue<string, string>
                {
                    PKey = portname,
                    PValue = portname
                };
                list.Add(keyValue);
            }

            return list;
        }

        /// <summary>
        /// 获取停止位枚举
        /// </summary>
        /// <param name="stopBits"></param>
        /// <returns></returns>
        public static StopBits GetStopBits(string stopBits)
        {
            // Any text other than "1", "1.5" or "2", including null, falls through and returns
            // StopBits.None.
            StopBits stopBitsEnum = StopBits.None;
            switch (stopBits)
            {
                case "1":
                    stopBitsEnum = StopBits.One;
                    break;
                case "1.5":
                    stopBitsEnum = StopBits.OnePointFive;
                    break;
                case "2":
                    stopBitsEnum = StopBits.Two;
                    break;
            }
            return stopBitsEnum;
        }
        /// <summary>
        /// 获取校验枚举
        /// </summary>
        /// <param name="parity"></param>
        /// <returns></returns>
        public static Parity GetParity(string parity)
        {
            // Codes map 0 to None, 1 to Odd and 2 to Even; any other text, including null, also
            // yields None.
            Parity parityEnum = Parity.None;
            switch (parity)
            {
                case "0":
                    parityEnum = Parity.None;
                    break;
                case "1":
                    parityEnum = Parity.Odd;
                    break;
                case "2":
                    parityEnum = Parity.Even;
                    break;
            }
            return parityEnum;
        }
    }
}
