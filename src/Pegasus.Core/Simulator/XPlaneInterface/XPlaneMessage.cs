/*
 * Builds an outgoing byte payload by appending values in call order. Strings become
 * null-terminated ASCII, optionally zero-padded to a fixed width. Integers are appended with
 * BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Seltera.Pegasus.Simulator.XPlaneInterface
{
    class XPlaneMessage
    {
        private readonly List<byte> data;

        public XPlaneMessage()
        {
            data = new List<byte>();
        }

        public void Add(string value)
        {
            data.AddRange(Encoding.ASCII.GetBytes(value));
            data.Add(0);
        }

        public void Add(string value, int length)
        {
            var stringData = Encoding.ASCII.GetBytes(value);

            data.AddRange(stringData);
            data.Add(0);

            // For example, "ABC" with length 8 gives 3 bytes, a terminator and 4 pad bytes, 8 in
            // all. A string of length 8 or more gets no padding, so the field grows past length.
            var padBytes = length - stringData.Length - 1;
            if (padBytes > 0)
            {
                for (var i = 0; i < padBytes; i++)
                {
                    data.Add(0);
                }
            }
        }

        public void Add(int value)
        {
            data.AddRange(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes()
        {
            return data.ToArray();
        }
    }
}
