/*
 * Pairs a display string with its byte value; the parameterless constructor leaves Character null
 * and Byte 0.
 */
namespace CalculatorLibrary
{
    public class ASCIIKey
    {
        public ASCIIKey(string character, byte _byte)
        {
            this.Character = character;
            this.Byte = _byte;
        }

        public ASCIIKey()
        {
            
        }

        public byte Byte { get; set; }

        public string Character { get; set; }
    }
}
