/*
 * Holds one-byte baud-rate codes for the RS-485, RS-232 and CAN interfaces.
 */
namespace UpperComputer.Common.Entity
{
    public class BaudRateEntity
    {
        public byte Rs485BaudRate { get; set; }
        public byte Rs232BaudRate { get; set; }
        public byte CANBaudRate { get; set; }
    }
}
