/*
 * Turns a run of per-character float values into a text value. Each index from SenderIndexStart to
 * SenderIndexEnd supplies one byte. The start index clears the buffer and the end index publishes
 * the result, so a complete value needs the indices to arrive in that order. The text is cut at
 * the first zero byte and decoded as ASCII.
 */
using System.Linq;
using System.Text;

namespace Seltera.Pegasus.Simulator.XPlaneInterface
{
    class XPlaneDataRefString : IXPlaneDataRef
    {
        public string Name { get; }
        public int SenderIndexStart { get; }
        public int SenderIndexEnd { get; }
        public string Value { get; private set; }

        private readonly int length;
        private byte[] newValue;
        private bool isValid;

        public XPlaneDataRefString(string name, int length, int senderIndexStart, int senderIndexEnd)
        {
            Name = name;
            SenderIndexStart = senderIndexStart;
            SenderIndexEnd = senderIndexEnd;
            this.length = length;
            newValue = new byte[length];
            isValid = false;
        }

        public bool IsValid => isValid;

        public void SetValue(int index, float value)
        {
            // Indices outside this reference's range belong to other references and are ignored.
            if (index < SenderIndexStart || index > SenderIndexEnd)
            {
                return;
            }

            var offset = index - SenderIndexStart;
            if (index == SenderIndexStart)
            {
                newValue = new byte[length];
            }

            // The float is cast to a byte, so each value carries one character code.
            newValue[offset] = (byte) value;

            if (index == SenderIndexEnd)
            {
                var text = Encoding.ASCII.GetString(newValue.TakeWhile(b => !b.Equals((byte) 0)).ToArray());
                // If the last seven characters are all the same, that trailing run is trimmed in
                // full. For example, "N123AAAAAAA" becomes "N123".
                if (text.Length >= 7)
                {
                    var lastSevenDistinct = text.Substring(text.Length - 7, 7).Distinct().ToList();
                    if (lastSevenDistinct.Count == 1)
                    {
                        text = text.TrimEnd(lastSevenDistinct[0]);
                    }
                }

                Value = text;
                // IsValid stays false until the first end index has been processed.
                isValid = true;
            }
        }
    }
}
