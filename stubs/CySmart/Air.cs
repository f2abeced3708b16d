// Stand-in for the beacons in range of the dongle: the peers file that the user writes (its path in the
// environment variable DONGLE_PEERS_FILE; stubs/peers.txt is the example and describes the format), each
// peer's attribute tables, and the bootloader a peer restarts into. No real beacon can be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CySmart.DongleCommunicator.API
{
    internal class Attribute
    {
        public ushort Handle;
        public CyUUID UUID;
        public byte[] Value;
        public bool Locked;
    }

    internal class AttributeTable
    {
        public readonly List<CyGattService> Services = new List<CyGattService>();
        public readonly SortedDictionary<ushort, Attribute> Attributes = new SortedDictionary<ushort, Attribute>();

        public Attribute Find(ushort handle)
        {
            Attribute attribute;
            return Attributes.TryGetValue(handle, out attribute) ? attribute : null;
        }

        public IEnumerable<Attribute> InRange(ushort startHandle, ushort endHandle)
        {
            return Attributes.Values.Where(a => a.Handle >= startHandle && a.Handle <= endHandle);
        }

        /// <summary>The services, each with the attributes in its range that have a UUID as characteristics.</summary>
        public List<CyGattService> Discover()
        {
            return Services.Select(s => new CyGattService
            {
                UUID = s.UUID,
                StartHandle = s.StartHandle,
                EndHandle = s.EndHandle,
                Characteristics = InRange(s.StartHandle, s.EndHandle).Where(a => a.UUID != null)
                                  .Select(a => new CyGattCharacteristic()).ToList()
            }).ToList();
        }
    }

    internal class Peer
    {
        const byte
            START_OF_PACKET = 0x01, END_OF_PACKET = 0x17,
            CMD_ENTER = 0x38, CMD_PROGRAM_ROW = 0x39, CMD_EXIT = 0x3B,
            SUCCESS = 0x00, ERR_KEY = 0x01, ERR_LENGTH = 0x03, ERR_DATA = 0x04, ERR_CMD = 0x05, ERR_CHECKSUM = 0x08, ERR_ACTIVE = 0x0D;
        const ushort SOFTWARE_REVISION_UUID = 0x2A28;

        public ulong Address;
        public sbyte Rssi;
        public byte[] Advertisement = new byte[0];
        public AttributeTable Application = new AttributeTable();
        public AttributeTable Bootloader;
        public int BootModeHandle = -1;
        public byte[] SiliconId = new byte[4];
        public byte SiliconRevision;
        public byte[] BootloaderVersion = new byte[3];
        public byte[] Key;

        public bool Connected;
        private bool m_InBootloader, m_RestartIntoBootloader, m_Entered;
        private readonly List<byte[]> m_Rows = new List<byte[]>();

        public AttributeTable Table { get { return m_InBootloader ? Bootloader : Application; } }
        public bool InBootloader { get { return m_InBootloader; } }

        /// <summary>The application's boot-mode setting: "2" asks for the bootloader at the next link drop.</summary>
        public void WriteBootMode(byte[] value)
        {
            m_RestartIntoBootloader = Bootloader != null && Encoding.UTF8.GetString(value).TrimEnd('\0') == "2";
        }

        public void LinkDropped()
        {
            Connected = false;
            // A bootloader left without EXIT goes back to the application it still holds.
            m_InBootloader = m_RestartIntoBootloader;
            m_RestartIntoBootloader = false;
            m_Entered = false;
            m_Rows.Clear();
        }

        /// <summary>
        /// One command packet written to the bootloader's command characteristic: start, command, length (LE),
        /// data, checksum (LE, two's complement of the byte sum), end. Returns the response packet, or null
        /// for EXIT, after which the link drops and the application restarts with the rows given.
        /// </summary>
        public byte[] BootloaderCommand(byte[] packet, out bool exit)
        {
            exit = false;
            if (packet == null || packet.Length < 7 || packet[0] != START_OF_PACKET || packet[packet.Length - 1] != END_OF_PACKET)
            {
                return Response(ERR_DATA, null);
            }
            int length = packet[2] + (packet[3] << 8);
            if (packet.Length != 7 + length)
            {
                return Response(ERR_LENGTH, null);
            }
            if (packet[4 + length] + (packet[5 + length] << 8) != Checksum(packet, 4 + length))
            {
                return Response(ERR_CHECKSUM, null);
            }
            byte[] data = packet.Skip(4).Take(length).ToArray();
            switch (packet[1])
            {
                case CMD_ENTER:
                    if (Key != null && !data.SequenceEqual(Key))
                    {
                        return Response(ERR_KEY, null);
                    }
                    m_Entered = true;
                    return Response(SUCCESS, SiliconId.Concat(new[] { SiliconRevision }).Concat(BootloaderVersion).ToArray());
                case CMD_PROGRAM_ROW:
                    if (!m_Entered)
                    {
                        return Response(ERR_ACTIVE, null);
                    }
                    if (data.Length < 3)
                    {
                        return Response(ERR_LENGTH, null);
                    }
                    // The first three data bytes (array ID and row number) are ignored and the
                    // rest is appended in arrival order, so a resent row is kept twice; a Cypress
                    // bootloader instead writes each row to flash at the row it names.
                    m_Rows.Add(data.Skip(3).ToArray());
                    return Response(SUCCESS, null);
                case CMD_EXIT:
                    exit = true;
                    RestartApplication();
                    return null;
                default:
                    return Response(ERR_CMD, null);
            }
        }

        private void RestartApplication()
        {
            // No programmed image runs here on EXIT: at most the sixth ';' field between <START>
            // and <END> in the joined row bytes becomes the application's software revision value,
            // whereas a beacon would boot the new firmware.
            string image = Encoding.UTF8.GetString(m_Rows.SelectMany(r => r).ToArray()).Replace("\0", "");
            int start = image.IndexOf("<START>", StringComparison.Ordinal);
            int end = start < 0 ? -1 : image.IndexOf("<END>", start, StringComparison.Ordinal);
            string[] fields = end < 0 ? new string[0] : image.Substring(start, end - start).Split(';');
            if (m_Entered && fields.Length > 5)
            {
                foreach (var attribute in Application.Attributes.Values.Where(a => new CyUUID(SOFTWARE_REVISION_UUID).Equals(a.UUID)))
                {
                    attribute.Value = Encoding.UTF8.GetBytes(fields[5]);
                }
            }
            m_RestartIntoBootloader = false;
            LinkDropped();
        }

        private static int Checksum(byte[] bytes, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += bytes[i];
            }
            return (ushort)-sum;
        }

        private static byte[] Response(byte status, byte[] data)
        {
            data = data ?? new byte[0];
            var packet = new List<byte> { START_OF_PACKET, status, (byte)data.Length, (byte)(data.Length >> 8) };
            packet.AddRange(data);
            int checksum = Checksum(packet.ToArray(), packet.Count);
            packet.AddRange(new[] { (byte)checksum, (byte)(checksum >> 8), END_OF_PACKET });
            return packet.ToArray();
        }
    }

    internal static class Air
    {
        public const string PEERS_FILE_VARIABLE = "DONGLE_PEERS_FILE";

        private static readonly Dictionary<string, List<Peer>> s_Loaded = new Dictionary<string, List<Peer>>();
        private static readonly Regex s_Attr = new Regex(@"^attr\s+(\S+)\s+(\S+)\s+(locked\s+)?(text|hex)\s?(.*)$");

        /// <summary>The peers of the file the variable names, read once per file: they keep their state.</summary>
        public static List<Peer> Peers()
        {
            string path = Environment.GetEnvironmentVariable(PEERS_FILE_VARIABLE);
            if (String.IsNullOrEmpty(path))
            {
                return new List<Peer>();
            }
            path = Path.GetFullPath(path);
            lock (s_Loaded)
            {
                if (!s_Loaded.ContainsKey(path))
                {
                    s_Loaded[path] = Parse(path);
                }
                return s_Loaded[path];
            }
        }

        private static List<Peer> Parse(string path)
        {
            var peers = new List<Peer>();
            Peer peer = null;
            AttributeTable table = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (peer == null && words[0] != "peer")
                {
                    throw new FormatException(path + ": a \"peer\" line must come first: " + raw);
                }
                switch (words[0])
                {
                    case "peer":
                        peer = new Peer { Address = UInt64.Parse(words[1].Replace(":", ""), NumberStyles.HexNumber) };
                        table = peer.Application;
                        peers.Add(peer);
                        break;
                    case "rssi":
                        peer.Rssi = SByte.Parse(words[1], CultureInfo.InvariantCulture);
                        break;
                    case "adv":
                        peer.Advertisement = Hex(words.Skip(1));
                        break;
                    case "service":
                        table.Services.Add(new CyGattService { UUID = Uuid(words[1]), StartHandle = Number(words[2]), EndHandle = Number(words[3]) });
                        break;
                    case "attr":
                        Match match = s_Attr.Match(line);
                        if (!match.Success)
                        {
                            throw new FormatException(path + ": bad attr line: " + raw);
                        }
                        ushort handle = Number(match.Groups[1].Value);
                        table.Attributes[handle] = new Attribute
                        {
                            Handle = handle,
                            UUID = match.Groups[2].Value == "-" ? null : Uuid(match.Groups[2].Value),
                            Locked = match.Groups[3].Success,
                            Value = match.Groups[4].Value == "text" ? Encoding.UTF8.GetBytes(match.Groups[5].Value)
                                                                    : Hex(match.Groups[5].Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                        };
                        break;
                    case "bootmode":
                        peer.BootModeHandle = Number(words[1]);
                        break;
                    case "silicon":
                        peer.SiliconId = Hex(Enumerable.Range(0, 4).Select(i => words[1].Substring(i * 2, 2))).Reverse().ToArray();
                        peer.SiliconRevision = Hex(words.Skip(2))[0];
                        break;
                    case "blversion":
                        peer.BootloaderVersion = Hex(words.Skip(1));
                        break;
                    case "key":
                        peer.Key = Hex(words.Skip(1));
                        break;
                    case "bootloader":
                        table = peer.Bootloader = new AttributeTable();
                        break;
                    default:
                        throw new FormatException(path + ": unknown line: " + raw);
                }
            }
            return peers;
        }

        private static ushort Number(string text)
        {
            return text.StartsWith("0x") ? UInt16.Parse(text.Substring(2), NumberStyles.HexNumber) : UInt16.Parse(text, CultureInfo.InvariantCulture);
        }

        private static byte[] Hex(IEnumerable<string> bytes)
        {
            return bytes.Select(b => Byte.Parse(b, NumberStyles.HexNumber)).ToArray();
        }

        /// <summary>4 hex digits, or a 128-bit UUID written with dashes (held least significant byte first).</summary>
        private static CyUUID Uuid(string text)
        {
            if (text.Length == 4)
            {
                return new CyUUID(UInt16.Parse(text, NumberStyles.HexNumber));
            }
            string digits = text.Replace("-", "");
            return new CyUUID(Hex(Enumerable.Range(0, 16).Select(i => digits.Substring(i * 2, 2))).Reverse().ToArray());
        }
    }
}
