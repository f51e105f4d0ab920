// Stand-in: the stick's side of a firmware image upload (XMODEM with 128-byte blocks and an
// additive checksum, as the library sends it in raw mode). The stick keeps the image and hands
// it on to a plug; an image's time stamp is the big-endian count of seconds since 1970 in its
// first four bytes.
using System;
using System.Collections.Generic;

namespace StickStandIn
{
    public class ImageReceiver
    {
        public const byte Soh = 0x01;
        public const byte Eot = 0x04;
        public const byte Ack = 0x06;
        public const byte Nak = 0x15;
        public const byte Can = 0x18;

        private readonly List<byte> _pending = new List<byte>();
        private readonly List<byte> _image = new List<byte>();
        private byte _expected = 1;

        /// <summary>True once a block arrived (the receiver stops asking for the first one).</summary>
        public bool Started { get; private set; }

        /// <summary>The received image once the sender ended with EOT, else null.</summary>
        public byte[] Image { get; private set; }

        /// <summary>True when the sender cancelled.</summary>
        public bool Cancelled { get; private set; }

        /// <summary>
        /// Takes received bytes; returns the bytes to answer (ACK or NAK per block, ACK to EOT).
        /// </summary>
        public byte[] Receive(byte[] pvData)
        {
            _pending.AddRange(pvData);
            List<byte> answer = new List<byte>();
            while (_pending.Count > 0)
            {
                byte first = _pending[0];
                if (first == Eot)
                {
                    _pending.RemoveAt(0);
                    Image = _image.ToArray();
                    answer.Add(Ack);
                }
                else if (first == Can)
                {
                    _pending.Clear();
                    Cancelled = true;
                }
                else if (first == Soh)
                {
                    if (_pending.Count < 132) break;
                    byte number = _pending[1];
                    byte sum = 0;
                    for (int i = 3; i < 131; i++) sum += _pending[i];
                    bool good = (byte)(255 - number) == _pending[2] && sum == _pending[131];
                    if (good && number == _expected)
                    {
                        _image.AddRange(_pending.GetRange(3, 128));
                        _expected = (byte)(_expected == 254 ? 1 : _expected + 1);
                    }
                    Started = true;
                    _pending.RemoveRange(0, 132);
                    answer.Add(good ? Ack : Nak);
                }
                else
                {
                    _pending.RemoveAt(0);
                }
            }
            return answer.ToArray();
        }

        public static DateTime? TimeStamp(byte[] pvImage)
        {
            if (pvImage == null || pvImage.Length < 4) return null;
            uint seconds = ((uint)pvImage[0] << 24) | ((uint)pvImage[1] << 16) | ((uint)pvImage[2] << 8) | pvImage[3];
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
        }
    }
}
