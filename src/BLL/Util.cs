/*
 * Validates text typed in for device and Modbus fields, and converts between integers, byte lists
 * and hex text. Each Check method goes through the same steps: blank input, then parsing into a
 * fixed-width integer type, then a range test. On the first failure it writes a Chinese message
 * into errorStr and returns false. On success it returns true and leaves errorStr unchanged. The
 * multi-byte conversions put the most significant byte first in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ComponentModel;

namespace UpperComputer.BLL
{
    /// <summary>
    /// Holds only static members, so it is used without creating an instance.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// The byte parse limits input to 0..255, so "256" or "-1" fails with the format message.
        /// "0" parses and is then caught by the range test. Default parsing also accepts
        /// surrounding whitespace such as " 5 ".
        /// </summary>
        public static bool CheckSlaveId(string slaveId, ref string errorStr)
        {
            if (string.IsNullOrWhiteSpace(slaveId))
            {
                errorStr = "设备地址不能为空";
                return false;
            }
            byte tmpSlaveId = 0;
            if (!byte.TryParse(slaveId, out tmpSlaveId))
            {
                errorStr = "设备地址格式错误，值为1~255范围的整数";
                return false;
            }
            if (tmpSlaveId < 1 || tmpSlaveId > 255)
            {
                errorStr = "设备地址值错误，值为1~255范围的整数";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same rules as CheckSlaveId, but the messages name the new address.
        /// </summary>
        public static bool CheckNewSlaveId(string slaveId, ref string errorStr)
        {
            if (string.IsNullOrWhiteSpace(slaveId))
            {
                errorStr = "设备新地址不能为空";
                return false;
            }
            byte tmpSlaveId = 0;
            if (!byte.TryParse(slaveId, out tmpSlaveId))
            {
                errorStr = "设备新地址格式错误，值为1~255范围的整数";
                return false;
            }
            if (tmpSlaveId < 1 || tmpSlaveId > 255)
            {
                errorStr = "设备新地址值错误，值为1~255范围的整数";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Any text that parses as a ushort is accepted, so the parse itself gives the 0..65535
        /// range. "65536" fails with the format message.
        /// </summary>
        public static bool CheckSlaveAddress(string slaveAddress, ref string errorStr)
        {
            if (string.IsNullOrWhiteSpace(slaveAddress))
            {
                errorStr = "起始地址不能为空";
                return false;
            }
            ushort tmpSlaveAddress = 0;
            if (!ushort.TryParse(slaveAddress, out tmpSlaveAddress))
            {
                errorStr = "起始地址格式错误，起始地址值为整数";
                return false;
            }
            if (tmpSlaveAddress < 0 || tmpSlaveAddress > 65535)
            {
                errorStr = "起始地址值错误，起始地址值范围为0~65535";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Byte parsing first rejects text outside 0..255. The range test then allows only 1 to 18.
        /// For example, "19" and "0" get the range message, while "300" gets the format message.
        /// </summary>
        public static bool CheckQuantity(string quantity, ref string errorStr)
        {
            if (string.IsNullOrWhiteSpace(quantity))
            {
                errorStr = "寄存器数量不能为空";
                return false;
            }
            byte tmpQuantity = 0;
            if (!byte.TryParse(quantity, out tmpQuantity))
            {
                errorStr = "寄存器数量值格式错误，寄存器数量值为正整数";
                return false;
            }
            if (tmpQuantity <= 0 || tmpQuantity > 18)
            {
                errorStr = "寄存器数量值错误，寄存器数量值范围为1~18";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Values are given in decimal and must fit a ushort.
        /// </summary>
        public static bool CheckRegisterValue(string registerValue, ref string errorStr)
        {
            if (string.IsNullOrWhiteSpace(registerValue))
            {
                errorStr = "数据值不能为空，值范围为0~65535";
                return false;
            }

            // Rejects leading zeros such as "0123" before parsing, while still allowing a plain
            // "0".
            if (registerValue.StartsWith("0") && registerValue.Length > 1)
            {
                errorStr = "数据值格式错误，值范围为0~65535";
                return false;
            }

            ushort tmpregisterValue = 0;
            if (!ushort.TryParse(registerValue, out tmpregisterValue))
            {
                errorStr = "数据值格式错误，值范围为0~65535";
                return false;
            }
            if (tmpregisterValue < 0 || tmpregisterValue > 65535)
            {
                errorStr = "数据值错误，值范围为0~65535";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Accepts only the exact strings "0" and "1". "01" is stopped by the leading-zero test,
        /// and "2" by the final comparison.
        /// </summary>
        public static bool CheckCoilValue(string coilValue, ref string errorStr)
        {
            if (string.IsNullOrWhiteSpace(coilValue))
            {
                errorStr = "数据值不能为空，值为0或1";
                return false;
            }

            if (coilValue.StartsWith("0") && coilValue.Length > 1)
            {
                errorStr = "数据值格式错误，值为0或1";
                return false;
            }
            byte tmpcoilValue = 0;
            if (!byte.TryParse(coilValue, out tmpcoilValue))
            {
                errorStr = "数据值格式错误，值为0或1";
                return false;
            }
            if (tmpcoilValue != 0 && tmpcoilValue != 1)
            {
                errorStr = "数据值错误,值为0或1";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Selects which label CheckAddress puts into its messages.
        /// </summary>
        public enum AddressType
        {
            /// <summary>
            /// 目的地址
            /// </summary>
            DestinationAddress = 0x01,
            /// <summary>
            /// 新地址
            /// </summary>
            NewAddress = 0x02,
            /// <summary>
            /// 本机地址
            /// </summary>
            SourceAddress = 0x03,
        }
        /// <summary>
        /// A type value outside the three listed cases keeps the generic label 地址.
        /// </summary>
        public static bool CheckAddress(string address, ref string errorStr, AddressType type)
        {
            string strType = "地址";
            if (type == AddressType.DestinationAddress)
            {
                strType = "模块地址";
            }
            else if (type == AddressType.NewAddress)
            {
                strType = "模块新地址";
            }
            else if (type == AddressType.SourceAddress)
            {
                strType = "本机地址";
            }

            if (string.IsNullOrWhiteSpace(address))
            {
                errorStr = string.Format("请录入{0}，{0}不能为空。", strType);
                return false;
            }
            uint tmpAddress = 0;
            if (!uint.TryParse(address, out tmpAddress))
            {
                errorStr = string.Format("{0}格式错误，{0}值为正整数", strType);
                return false;
            }

            // Comparing the parsed value's text with the input rejects anything that does not
            // round-trip, such as "007", "+7" or padded input. The <= 0 test then rejects "0", so
            // the accepted range is 1..4294967295.
            if (tmpAddress.ToString() != address || tmpAddress <= 0 || tmpAddress > uint.MaxValue)
            {
                errorStr = string.Format("{0}格式错误，{0}值为正整数，{0}值范围为1~4294967295", strType);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Splits the value high byte first. For example, 0x1234 becomes [0x12, 0x34] whatever the
        /// machine's byte order.
        /// </summary>
        public static List<byte> UShortToHexByteList(ushort data)
        {
            return new List<byte>
            {
                (byte)((0xff00&data) >>8),
                (byte)(0xff&data)
            };
        }
        /// <summary>
        /// BitConverter uses the machine's byte order, so reversing it gives high byte first on a
        /// little-endian machine. For example, 0x01020304 becomes [01, 02, 03, 04].
        /// </summary>
        public static List<byte> UIntToByteList(uint data)
        {
            List<byte> tmp = BitConverter.GetBytes(data).ToList();
            tmp.Reverse();
            return tmp;
        }
        /// <summary>
        /// List.Reverse works in place, so the caller's list is left reversed after this call. The
        /// list must hold at least four bytes, given most significant first.
        /// </summary>
        public static uint ByteListToUInt(List<byte> data)
        {
            data.Reverse();
            return BitConverter.ToUInt32(data.ToArray(), 0);
        }
        /// <summary>
        /// Same in-place reversal and four-byte requirement as ByteListToUInt, but the bytes are
        /// read as a signed value.
        /// </summary>
        public static int ByteListToInt(List<byte> data)
        {
            data.Reverse();
            return BitConverter.ToInt32(data.ToArray(), 0);
        }
        /// <summary>
        /// Reads two bytes, most significant first, and also reverses the caller's list in place.
        /// </summary>
        public static ushort ByteListToUShort(List<byte> data)
        {
            data.Reverse();
            return BitConverter.ToUInt16(data.ToArray(), 0);
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of the enum member with the given value. For
        /// example, typeof(FrameType) with 3 gives "响应帧".
        /// </summary>
        public static string GetEnumDescription(Type enumType, int value)
        {
            //获取枚举常数名称。    
            string name = Enum.GetName(enumType, value);
            // A value that is not defined in the enum has no name, so the method returns an empty
            // string.
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            //获取枚举字段。    
            FieldInfo fieldInfo = enumType.GetField(name);
            if (fieldInfo == null)
            {
                return string.Empty;
            }
            //获取描述属性。    
            var attr = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute), false) as DescriptionAttribute;
            // Members without a Description attribute also return an empty string.
            if (attr == null)
            {
                return string.Empty;
            }
            //返回枚举值得描述。    
            return attr.Description;
        }
        /// <summary>
        /// Removes every "0x" and every space, then parses each pair of characters as base 16. For
        /// example, "0x01 0xA2" becomes "01A2", then [0x01, 0xA2].
        /// </summary>
        public static List<byte> HexStrToByteList(string hexString)
        {
            hexString = hexString.Replace("0x", "");
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
            {
                hexString += " ";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes.ToList();
        }
        /// <summary>
        /// Formats each byte as two uppercase hex digits joined by single spaces, so [0x0A, 0xFF]
        /// gives "0A FF". Null or empty input gives an empty string.
        /// </summary>
        public static string ByteListToHexStr(List<byte> byteList)
        {
            string returnStr = "";
            if (byteList != null && byteList.Any())
            {
                for (int i = 0; i < byteList.Count(); i++)
                {
                    returnStr += byteList[i].ToString("X2") + " ";
                }
            }
            if (string.IsNullOrWhiteSpace(returnStr))
            {
                return string.Empty;
            }
            return returnStr.Trim();
        }
        /// <summary>
        /// Same output as the List overload. A List&lt;byte&gt; argument binds to that overload,
        /// and arrays and other IList&lt;byte&gt; values come here.
        /// </summary>
        public static string ByteListToHexStr(IList<byte> byteList)
        {
            string returnStr = "";
            if (byteList != null && byteList.Any())
            {
                for (int i = 0; i < byteList.Count(); i++)
                {
                    returnStr += byteList[i].ToString("X2") + " ";
                }
            }
            if (string.IsNullOrWhiteSpace(returnStr))
            {
                return string.Empty;
            }
            return returnStr.Trim();
        }
        /// <summary>
        /// Parses as int so that values above the byte and ushort limits can reach the range test.
        /// Only 1 to 100000 is accepted.
        /// </summary>
        public static bool CheckTimingRate(string rate, ref string errorStr)
        {
            if (string.IsNullOrWhiteSpace(rate))
            {
                errorStr = "请录入定时读取的时间间隔";
                return false;
            }
            int tmpRate = 0;
            if (!int.TryParse(rate, out tmpRate))
            {
                errorStr = "录入的时间间隔格式错误，值为1~100000范围的整数";
                return false;
            }

            if (tmpRate < 1 || tmpRate > 100000)
            {
                errorStr = "录入的时间间隔错误，值为1~100000范围的整数";
                return false;
            }
            return true;
        }
    }
}
