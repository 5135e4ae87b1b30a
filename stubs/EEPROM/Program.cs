// Stand-in for SYS/EEPROM.exe, the EtherCAT helper that the EEPROM Write Tool runs for every bus
// action. It is no EtherCAT master and touches no bus: it simulates a small bus whose slaves each
// hold an SII EEPROM image, kept as files in bus/ beside this program (slave1.bin, slave2.bin, ...),
// so that what one run writes, the next run reads. It answers the command lines that MainWindow
// builds:
//   (no arguments)            two lines per network adapter: its name, then its address
//   ADDR SLAVE -s             the number of slaves
//   ADDR SLAVE -r ""          nine pairs of lines, name then value, of the slave's EEPROM
//   ADDR SLAVE -w "FILE"      writes the file over the start of the slave's image
//   ADDR SLAVE -walias N      writes the config alias N (decimal) and its checksum
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace EEPROM
{
    internal static class Program
    {
        private static readonly string BusFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bus");

        private static int Main(string[] args)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            if (args.Length == 0)
            {
                StringBuilder list = new StringBuilder();
                foreach (NetworkInterface adapter in adapters)
                {
                    list.Append(adapter.Name + "\r\n" + adapter.Id + "\r\n");
                }
                Reply(list.ToString());
                return 0;
            }
            if (!adapters.Any(adapter => adapter.Id == args[0]))
            {
                return Fail("Unknown network adapter: " + args[0]);
            }

            int count = CountSlaves();
            int slave;
            if (args.Length < 2 || !int.TryParse(args[1], out slave) || slave < 1 || slave > count)
            {
                return Fail("Unknown slave: " + (args.Length < 2 ? "(none)" : args[1]));
            }
            string command = args.Length > 2 ? args[2] : "";
            string imagePath = SlavePath(slave);

            if (command == "-s" && args.Length == 3)
            {
                Reply(count + "\r\n");
                return 0;
            }
            if (command == "-r" && args.Length == 4 && args[3] == "")
            {
                Reply(Describe(slave, File.ReadAllBytes(imagePath)));
                return 0;
            }
            if (command == "-w" && args.Length == 4)
            {
                if (!File.Exists(args[3]))
                {
                    return Fail("No such file: " + args[3]);
                }
                byte[] file = File.ReadAllBytes(args[3]);
                byte[] image = File.ReadAllBytes(imagePath);
                if (file.Length > image.Length)
                {
                    Array.Resize(ref image, file.Length);
                }
                Array.Copy(file, image, file.Length);
                File.WriteAllBytes(imagePath, image);
                Reply("Wrote " + file.Length + " bytes of " + args[3] + " to the EEPROM of slave " + slave + ".\r\n");
                return 0;
            }
            long alias;
            if (command == "-walias" && args.Length == 4 && long.TryParse(args[3], out alias))
            {
                // The tool sends the user's hex as a signed int, so a value of 0x80000000 or more
                // arrives negative.
                if (alias < 0 || alias > 0xFFFF)
                {
                    Reply("Alias " + args[3] + " is out of range (0 to 0xFFFF): nothing was written to slave " + slave + ".\r\n");
                    return 1;
                }
                byte[] image = File.ReadAllBytes(imagePath);
                SetWord(image, 4, (int)alias);
                image[14] = Checksum(image);
                File.WriteAllBytes(imagePath, image);
                Reply("Slave " + slave + ": config alias set to 0x" + alias.ToString("X4") + ", checksum 0x" + Word(image, 7).ToString("X4") + ".\r\n");
                return 0;
            }
            return Fail("Unknown command line: " + string.Join(" ", args));
        }

        /// <summary>
        /// Counts slave1.bin, slave2.bin, ... in the bus folder; where there is none yet, makes a
        /// Solvevik drive and a drive of another vendor.
        /// </summary>
        private static int CountSlaves()
        {
            if (!File.Exists(SlavePath(1)))
            {
                Directory.CreateDirectory(BusFolder);
                File.WriteAllBytes(SlavePath(1), MakeImage(0x0C08, 0x0EE0, 0x0000AAAA, 0x00010001, 0x00000002, 0x00001001));
                File.WriteAllBytes(SlavePath(2), MakeImage(0x0C08, 0x0E80, 0x0000BBBB, 0x00000200, 0x00010000, 0x00002002));
            }
            int count = 0;
            while (File.Exists(SlavePath(count + 1)))
            {
                count++;
            }
            return count;
        }

        private static string SlavePath(int slave)
        {
            return Path.Combine(BusFolder, "slave" + slave + ".bin");
        }

        /// <summary>
        /// The first 16 words of an SII image: PDI control (word 0), PDI configuration (1), config
        /// alias (4), checksum (7), vendor ID (8-9), product code (10-11), revision (12-13) and
        /// serial number (14-15).
        /// </summary>
        private static byte[] MakeImage(int pdiControl, int pdiConfig, uint vendor, uint product, uint revision, uint serial)
        {
            byte[] image = new byte[32];
            SetWord(image, 0, pdiControl);
            SetWord(image, 1, pdiConfig);
            uint[] identity = { vendor, product, revision, serial };
            for (int i = 0; i < identity.Length; i++)
            {
                SetWord(image, 8 + 2 * i, (int)(identity[i] & 0xFFFF));
                SetWord(image, 9 + 2 * i, (int)(identity[i] >> 16));
            }
            image[14] = Checksum(image);
            return image;
        }

        private static string Describe(int slave, byte[] image)
        {
            return "Slave\r\n" + slave + "\r\n"
                + "PDI Control\r\n" + Word(image, 0).ToString("X4") + "\r\n"
                + "PDI Config\r\n" + Word(image, 1).ToString("X4") + "\r\n"
                + "Config Alias\r\n" + Word(image, 4).ToString("X4") + "\r\n"
                + "Checksum\r\n" + Word(image, 7).ToString("X4") + "\r\n"
                + "Vendor ID\r\n" + DoubleWord(image, 8).ToString("X8") + "\r\n"
                + "Product Code\r\n" + DoubleWord(image, 10).ToString("X8") + "\r\n"
                + "Revision Number\r\n" + DoubleWord(image, 12).ToString("X8") + "\r\n"
                + "Serial Number\r\n" + DoubleWord(image, 14).ToString("X8") + "\r\n";
        }

        /// <summary>
        /// CRC-8 over bytes 0-13 (polynomial 0x07, initial value 0xFF), kept in the low byte of word 7.
        /// </summary>
        private static byte Checksum(byte[] image)
        {
            int crc = 0xFF;
            for (int i = 0; i < 14; i++)
            {
                crc ^= image[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? ((crc << 1) ^ 0x07) & 0xFF : (crc << 1) & 0xFF;
                }
            }
            return (byte)crc;
        }

        private static int Word(byte[] image, int word)
        {
            return image[2 * word] | (image[2 * word + 1] << 8);
        }

        private static uint DoubleWord(byte[] image, int word)
        {
            return (uint)Word(image, word) | ((uint)Word(image, word + 1) << 16);
        }

        private static void SetWord(byte[] image, int word, int value)
        {
            image[2 * word] = (byte)value;
            image[2 * word + 1] = (byte)(value >> 8);
        }

        /// <summary>
        /// The tool reads with StreamReader.Peek, which stops at the first gap in the pipe, so the
        /// whole reply goes out in one write.
        /// </summary>
        private static void Reply(string text)
        {
            byte[] bytes = Console.OutputEncoding.GetBytes(text);
            using (Stream output = Console.OpenStandardOutput())
            {
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
