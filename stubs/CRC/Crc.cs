// Stand-in for the outside CRC library that `using CRC;` names, which no package registry
// serves. It holds only what the program calls: CrcAlgorithms, CrcStdParams.StandartParameters
// and Crc.GetCrc, which computes the CRC for real from a parameter set.
// Crc16Modbus is CRC-16/MODBUS: polynomial 0x8005 reflected in and out, initial value 0xFFFF,
// no final xor. SQL_GPS, the CRC of ProtocolHelper's framed protocol, is no catalogued algorithm
// and its parameters are not given anywhere, so it takes the same 16-bit parameters as Crc16Modbus.
using System.Collections.Generic;

namespace CRC
{
    /// <summary>
    /// CRC algorithms the program asks for by name.
    /// </summary>
    internal enum CrcAlgorithms
    {
        Crc16Modbus,
        SQL_GPS,
    }

    /// <summary>
    /// A CRC parameter set: width in bits, polynomial, initial value, input and output reflection,
    /// final xor.
    /// </summary>
    internal class Parameters
    {
        public Parameters(int hashSize, ulong poly, ulong init, bool refIn, bool refOut, ulong xorOut)
        {
            this.HashSize = hashSize;
            this.Poly = poly;
            this.Init = init;
            this.RefIn = refIn;
            this.RefOut = refOut;
            this.XorOut = xorOut;
        }

        public int HashSize { get; }
        public ulong Poly { get; }
        public ulong Init { get; }
        public bool RefIn { get; }
        public bool RefOut { get; }
        public ulong XorOut { get; }
    }

    /// <summary>
    /// Parameter sets by algorithm.
    /// </summary>
    internal static class CrcStdParams
    {
        public static readonly Dictionary<CrcAlgorithms, Parameters> StandartParameters = new Dictionary<CrcAlgorithms, Parameters>
        {
            { CrcAlgorithms.Crc16Modbus, new Parameters(16, 0x8005, 0xFFFF, true, true, 0x0000) },
            { CrcAlgorithms.SQL_GPS, new Parameters(16, 0x8005, 0xFFFF, true, true, 0x0000) },
        };
    }

    /// <summary>
    /// Computes a CRC bit by bit from a parameter set.
    /// </summary>
    internal class Crc
    {
        private readonly Parameters parameters;

        public Crc(Parameters parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// The CRC of count bytes from offset, high byte first, HashSize / 8 bytes long.
        /// </summary>
        public byte[] GetCrc(byte[] data, int offset, int count)
        {
            int width = this.parameters.HashSize;
            ulong topBit = 1UL << (width - 1);
            ulong mask = topBit | (topBit - 1);
            ulong crc = this.parameters.Init;
            for (int i = offset; i < offset + count; i++)
            {
                ulong value = this.parameters.RefIn ? Reflect(data[i], 8) : data[i];
                crc ^= value << (width - 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & topBit) != 0 ? (crc << 1) ^ this.parameters.Poly : crc << 1;
                }
                crc &= mask;
            }
            if (this.parameters.RefOut)
            {
                crc = Reflect(crc, width);
            }
            crc ^= this.parameters.XorOut;

            byte[] result = new byte[width / 8];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(crc >> (8 * (result.Length - 1 - i)));
            }
            return result;
        }

        private static ulong Reflect(ulong value, int bits)
        {
            ulong reflected = 0;
            for (int i = 0; i < bits; i++)
            {
                if ((value & (1UL << i)) != 0)
                {
                    reflected |= 1UL << (bits - 1 - i);
                }
            }
            return reflected;
        }
    }
}
