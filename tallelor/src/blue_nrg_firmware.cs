/*
 * Loads a firmware image stored as text with one hexadecimal 32-bit word per line. It converts the
 * image to bytes, requires exactly 0x10800 of them, and splits them into a boot sector, a firmware
 * area and an IFR block. ifr splits that block again into reserved bytes, two analog_table parts
 * and an ifr_data_config, whose properties read and write bit fields directly in its raw_data
 * list. Save concatenates those same byte lists and writes them back. Property edits made after
 * construction therefore reach the file when Save runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace tallelor
{
    public class blue_nrg_firmware_file
    {
        /// <summary>
        /// All offsets and sizes are in bytes, not words: each text line of the file yields four
        /// bytes.
        /// </summary>
        public const int BootSectorOffset = 0x0000;
        public const int BootSectorSize = 0x0800;
        public const int FirmwareFirstSectorOffset = 0x0800;
        public const int FirmwareSectorSize = 0xF800;
        public const int IFRSectorOffset = 0x10000;

        public readonly string file_name;
        /// <summary>
        /// Holds the whole decoded file; GetRange gives the three public parts their own copies, so
        /// later edits to them never touch this list.
        /// </summary>
        private List<byte> firmware = new List<byte>();
        public readonly List<byte> boot_sector = new List<byte>();
        public readonly List<byte> firmware_sectors = new List<byte>();
        public ifr ifr_sector;
        
        public blue_nrg_firmware_file(string _file_name)
        {
            if (String.IsNullOrEmpty(_file_name) == true)
            {
                throw new Exception("No BlueNRG firmware file name!");
            }

            // The text is searched anywhere in the name, so a name such as "a.img.txt" also
            // passes.
            if (_file_name.Contains(".img") == false)
            {
                throw new Exception("Invalid BlueNRG firmware file extention!");
            }

            file_name = _file_name;
            
            using (StreamReader sr = new StreamReader(file_name))
            {
                while (sr.EndOfStream == false)
                {
                    // A line holds up to eight hex digits with no prefix; an empty or non-hex line
                    // throws FormatException and a longer value throws OverflowException. GetBytes
                    // uses machine byte order, so on a little-endian machine the line "AABBCCDD"
                    // adds bytes DD CC BB AA.
                    uint word_value = UInt32.Parse(sr.ReadLine(), System.Globalization.NumberStyles.HexNumber);
                    firmware.AddRange(BitConverter.GetBytes(word_value));
                }
            }

            // 0x10000 + 0x0800 = 0x10800 bytes, which is exactly 0x4200 lines; any other count is
            // rejected before slicing, so every GetRange below stays in bounds.
            if (firmware.Count != IFRSectorOffset + ifr.IFRSize)
            {
                throw new Exception("Invalid BlueNRG firmware size!");
            }

            // The boot sector and firmware sectors are contiguous: 0x0000 + 0x0800 = 0x0800 and
            // 0x0800 + 0xF800 = 0x10000 = IFRSectorOffset.
            boot_sector = firmware.GetRange(BootSectorOffset, BootSectorSize);
            firmware_sectors = firmware.GetRange(FirmwareFirstSectorOffset, FirmwareSectorSize);
            ifr_sector = new ifr(firmware.GetRange(IFRSectorOffset, ifr.IFRSize).ToArray());
        }

        /// <summary>
        /// Writes the three parts back in file order as "X8" hex lines. An I/O error, such as a
        /// missing folder, is passed on to the caller.
        /// </summary>
        public void Save(string file_name)
        {
            // RawData is rebuilt on each access, so current edits to the IFR parts are included;
            // an unchanged image gives 0x800 + 0xF800 + 0x800 bytes.
            byte[] raw_data = new byte[boot_sector.Count + firmware_sectors.Count + ifr_sector.RawData.Count];
            boot_sector.CopyTo(raw_data, 0);
            firmware_sectors.CopyTo(raw_data, boot_sector.Count);
            ifr_sector.RawData.CopyTo(raw_data, boot_sector.Count + firmware_sectors.Count);

            using (StreamWriter sw = new StreamWriter(file_name))
            {
                // Reverses the load's conversion four bytes at a time, so an unchanged image
                // writes back the same hex words. The total must stay a multiple of four or
                // ToUInt32 throws on the tail.
                for (int ind = 0; ind < raw_data.Length; ind += 4)
                {
                    UInt32 word_data = BitConverter.ToUInt32(raw_data, ind);
                    sw.WriteLine(word_data.ToString("X8"));
                }
            }
        }
    }

    public class ifr
    {
        public const int IFRSize = 0x0800;
        public const int IFRReservedDataOffset = 0x0000;          //size: 0x0740
        public const int IFRReservedDataSize = 0x0740;            //size: 0x0740
        public const int IFRColdAnalogTableOffset = 0x0740;       //size: 0x0040
        public const int IFRHotAnalogTableOffset = 0x0780;        //size: 0x0040
        public const int IFRDataConfigOffset = 0x07C0;            //size: 0x0040

        /// <summary>
        /// Kept only so RawData can put the first 0x740 bytes back unchanged; no member exposes it.
        /// </summary>
        private List<byte> reserved_data;                   // offset: 0x0000 size: 0x0740
        public analog_table cold_analog_table;              // offset: 0x0740 size: 0x0040
        public analog_table hot_analog_table;               // offset: 0x0780 size: 0x0040
        public ifr_data_config config_data;                 // offset: 0x07C0 size: 0x0040

        /// <summary>
        /// Returns a fresh concatenation in offset order; AddRange copies the bytes, so editing the
        /// returned list changes nothing here. Edits must go through the part objects.
        /// </summary>
        public List<byte> RawData
        {
            get
            {
                List<byte> raw_data = new List<byte>();
                raw_data.AddRange(reserved_data);
                raw_data.AddRange(cold_analog_table.raw_data);
                raw_data.AddRange(hot_analog_table.raw_data);
                raw_data.AddRange(config_data.raw_data);

                return raw_data;
            }
        }

        public ifr(byte[] _raw_data)
        {
            // Checking the length first guarantees each Skip/Take below yields full-length slices,
            // because every offset plus its size ends within 0x800.
            if ((_raw_data == null) || (_raw_data.Length != ifr.IFRSize))
            {
                throw new Exception("Неверный размер блока IFR!");
            }

            // Skip takes an absolute offset into the block, so each part is cut independently of
            // the others.
            reserved_data = new List<byte>(_raw_data.Skip(ifr.IFRReservedDataOffset).Take(ifr.IFRReservedDataSize));
            cold_analog_table = new analog_table(_raw_data.Skip(ifr.IFRColdAnalogTableOffset).Take(analog_table.DataSize).ToArray());
            hot_analog_table = new analog_table(_raw_data.Skip(ifr.IFRHotAnalogTableOffset).Take(analog_table.DataSize).ToArray());
            config_data = new ifr_data_config(_raw_data.Skip(ifr.IFRDataConfigOffset).Take(ifr_data_config.DataSize).ToArray());
        }
    }

    public class ifr_data_config
    {
        public enum LS_SOURCE
        {
            divided_from_hs_crystal = 1,
            crystal_32khz = 2,
            internal_rc = 3
        }

        public enum HS_CRYSTAL
        {
            crystal_16mhz = 2,
            crystal_32mhz = 3
        }

        public enum MasterClockAccuracy
        {
            ppm500 = 0,
            ppm250 = 1,
            ppm150 = 2,
            ppm100 = 3,
            ppm75 = 4,
            ppm50 = 5,
            ppm30 = 6,
            ppm20 = 7
        }

        public enum STACK_MODE
        {
            slave_ram1 = 0x01,
            slave_ram1_ram2 = 0x02,
            master_ram1_ram2 = 0x03
        }

        /// <summary>
        /// The block is 0x40 bytes with fields stored from the end downward; crc32 occupies the
        /// last four bytes.
        /// </summary>
        public const int DataSize = 0x0040;
        public const UInt32 LSCrystalAutodetectValue = 0xFFFFFFFF;
        public const UInt16 SlaveSCAOnAutodetectValue = 500; //500 ppm

        /// <summary>
        /// Read-only: it returns whatever word is stored at 0x3C.
        /// </summary>
        public uint crc32 { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x003C); } }
        public List<byte> raw_data;        //offset: 0x000000 size: 0x0040
        /// <summary>
        /// The four prog_data words are read-only and sit at descending offsets 0x38, 0x34, 0x30
        /// and 0x2C.
        /// </summary>
        public UInt32 prog_data_0 { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x38); } }                           //offset: 0x000038 size: 0x0004
        public UInt32 prog_data_1 { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x34); } }                           //offset: 0x000034 size: 0x0004
        public UInt32 prog_data_2 { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x30); } }                           //offset: 0x000030 size: 0x0004
        public UInt32 prog_data_3 { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x2C); } }                           //offset: 0x00002C size: 0x0004
        public byte day { get { return raw_data[0x2B]; } set { raw_data[0x2B] = value; } }                                     //offset: 0x00002B size: 0x0001
        public byte month { get { return raw_data[0x2A]; } set { raw_data[0x2A] = value; } }                                   //offset: 0x00002A size: 0x0001
        public byte year { get { return raw_data[0x29]; } set { raw_data[0x29] = value; } }                                    //offset: 0x000029 size: 0x0001
        public byte id { get { return raw_data[0x28]; } set { raw_data[0x28] = value; } }                                      //offset: 0x000028 size: 0x0001
        /// <summary>
        /// A 24-bit little-endian value in bytes 0x24–0x26; byte 0x27 is left alone. Setting
        /// 0x01ABCDEF stores EF CD AB and reads back 0xABCDEF.
        /// </summary>
        public UInt32 uid
        {
            get
            {
                UInt32 value = raw_data[0x24];
                value += (UInt32)(raw_data[0x25] << 8);
                value += (UInt32)(raw_data[0x26] << 16);

                return value;
            }
            set
            {
                raw_data[0x24] = (byte)value;
                raw_data[0x25] = (byte)(value >> 8);
                raw_data[0x26] = (byte)(value >> 16);
            }
        }                                                           //offset: 0x000024 size: 0x0003       uint24
        /// <summary>
        /// The getter tests both top bits (0xC0), but the setter clears both and sets only 0x40. A
        /// stored 0x80 therefore reads true and becomes 0x40 once written with true.
        /// </summary>
        public bool cold_table { get { return (raw_data[0x23] & 0xC0) != 0; } set { raw_data[0x23] &= 0x3F; if (value == true) raw_data[0x23] |= 0x40; } }                 //offset: 0x000023 size: 0x0001
        /// <summary>
        /// Same pattern on bits 0x30, with 0x10 set for true. The masks 0x3F and 0xCF keep each
        /// flag from disturbing the other's bits.
        /// </summary>
        public bool hot_table { get { return (raw_data[0x23] & 0x30) != 0; } set { raw_data[0x23] &= 0xCF; if (value == true) raw_data[0x23] |= 0x10; } }                   //offset: 0x000023 size: 0x0001
        /// <summary>
        /// ls_source is the high nibble and hs_crystal the low nibble of byte 0x22. internal_rc (3)
        /// with crystal_32mhz (3) gives 0x33. The casts do not validate, so a stored 0 reads as an
        /// undefined LS_SOURCE value.
        /// </summary>
        public LS_SOURCE ls_source { get { return (LS_SOURCE)(raw_data[0x22] >> 4); } set { raw_data[0x22] &= 0x0F; raw_data[0x22] |= (byte)((byte)value << 4); } }                    //offset: 0x000022 size: 0x0001
        public HS_CRYSTAL hs_crystal { get { return (HS_CRYSTAL)(raw_data[0x22] & 0x0F); } set { raw_data[0x22] &= 0xF0; raw_data[0x22] |= (byte)value; } }                      //offset: 0x000022 size: 0x0001
        /// <summary>
        /// Multi-byte getters use BitConverter, which follows machine byte order, while setters
        /// always write little-endian bytes. The two agree on little-endian machines. Each getter
        /// copies the whole list with ToArray.
        /// </summary>
        public UInt16 hs_startup_time { get { return BitConverter.ToUInt16(raw_data.ToArray(), 0x20); } set { raw_data[0x20] = (byte)value; raw_data[0x21] = (byte)(value >> 8); } }                 //offset: 0x000020 size: 0x0002
        /// <summary>
        /// Only byte 0x1E is used; byte 0x1F is exposed by no member.
        /// </summary>
        public MasterClockAccuracy master_sca { get { return (MasterClockAccuracy)raw_data[0x1E]; } set { raw_data[0x1E] = (byte)value; } }                  //offset: 0x00001E size: 0x0001
        public UInt16 slave_sca { get{ return BitConverter.ToUInt16(raw_data.ToArray(), 0x1C); } set { raw_data[0x1C] = (byte)value; raw_data[0x1D] = (byte)(value >> 8); } }                          //offset: 0x00001C size: 0x0002
        public UInt32 ls_crystal_freq { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x18); } set { raw_data[0x18] = (byte)value; raw_data[0x19] = (byte)(value >> 8); raw_data[0x1A] = (byte)(value >> 16); raw_data[0x1B] = (byte)(value >> 24); } }                         //offset: 0x000018 size: 0x0004       FFFFFFFF - auto detection
        public UInt32 ls_crystal_period { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x14); } set { raw_data[0x14] = (byte)value; raw_data[0x15] = (byte)(value >> 8); raw_data[0x16] = (byte)(value >> 16); raw_data[0x17] = (byte)(value >> 24); } }                       //offset: 0x000014 size: 0x0004
        public UInt32 max_con_event_time { get { return BitConverter.ToUInt32(raw_data.ToArray(), 0x10); } set { raw_data[0x10] = (byte)value; raw_data[0x11] = (byte)(value >> 8); raw_data[0x12] = (byte)(value >> 16); raw_data[0x13] = (byte)(value >> 24); } }                  //offset: 0x000010 size: 0x0004
        /// <summary>
        /// Only the first byte is exposed; bytes 0x01–0x0F are kept as they are.
        /// </summary>
        public STACK_MODE stack_mode { get { return (STACK_MODE)raw_data[0x00]; } set { raw_data[0x00] = (byte)value; } }                                   //offset: 0x000000 size: 0x0001

        public ifr_data_config(byte[] _raw_data)
        {
            if ((_raw_data == null) || (_raw_data.Length != ifr_data_config.DataSize))
            {
                throw new Exception("Неверный размер области данных IFR!");
            }

            // Copies the array so later changes by the caller do not affect this object; the
            // length was checked, so every fixed offset above is in range.
            raw_data = new List<byte>(_raw_data);

        }
    }
}
