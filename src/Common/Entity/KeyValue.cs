/*
 * Generic key/value pair; CoreBll fills it with serial port names.
 */
namespace UpperComputer.Common.Entity
{
    public class KeyValue<TKey,TValue>
    {
        public TKey PKey { get; set; }
        public TValue PValue { get; set; }
    }
}
