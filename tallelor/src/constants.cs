/*
 * Builds the byte frames of a serial bootloader's commands and reads the data part of some
 * replies. The base class keeps the command byte with its check byte in command_raw and a list of
 * check-summed blocks in data_raw. Each subclass fills data_raw in its constructor, either through
 * AddData, which also records the plain block in data, or by adding a finished block itself, which
 * leaves data shorter than data_raw. The get commands override ParseDataResponse: they cut the
 * reply at the first ACK byte and check its length before building their response object.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace tallelor.usart_bootloader.commands
{
  class usart_bootloader_command
  {
    public const byte Start = 0x7f;
    public const byte ACK   = 0x79;
    public const byte NACK  = 0x1f;
    
    public readonly byte command;
    public readonly byte[] command_raw;
    public readonly List<byte[]> data = new List<byte[]>();
    public readonly List<byte[]> data_raw = new List<byte[]>();
    public usart_bootloader_command(byte _command, List<byte[]> _data = null)
    {
      command = _command;
      // Checksum seeded with 0xff makes the check byte the complement of the command, e.g. command
      // 0x43 gives {0x43, 0xBC}.
      command_raw = new byte[2] {command, Checksum(command)};
      if (_data != null)
        foreach (var i in _data)
          AddData(i);
    }
    public usart_bootloader_command(byte _command, byte[] _data) : this(_command, new List<byte[]>{_data}) { }
    protected void AddData(byte[] _data)
    {
      // Null or empty blocks are dropped without an error, so no frame is built for them. A single
      // byte is sent with its complement; several bytes (count and pages or sectors) with the
      // plain XOR of their bytes.
      if ((_data != null) && (_data.Length > 0))
      {
        data.Add(_data);
        List<byte> l = new List<byte>(_data);
        l.Add(Checksum(_data, (byte)((_data.Length == 1) ? 0xff : 0)));
        data_raw.Add(l.ToArray());
      }
    }
    /// <summary>
    /// The base returns null for commands whose reply carries no data; the get commands override it
    /// and return their response class, or null when the reply holds no ACK.
    /// </summary>
    public virtual object ParseDataResponse(byte[] data)
    {
      return null;
    }
    /// <summary>
    /// Returns the bytes before the first ACK, or null when no ACK is present; a null reply makes
    /// Contains throw, which is caught, so null comes back unchanged.
    /// </summary>
    protected byte[] GetDataResponse(byte[] data)
    {
      try
      {
        if (data.Contains(ACK))
          data = data.TakeWhile(t => t != ACK).ToArray();
        else data = null;
      }
      catch {}
      return data;
    }
    /// <summary>
    /// XOR of every byte, seeded with start_value: the default 0xff yields the complement of a
    /// single byte, while a seed of 0 gives the plain XOR, e.g. {1, 2, 5} gives 6.
    /// </summary>
    public static byte Checksum(byte[] data, byte start_value = 0xff)
    {
      byte c = start_value;
      foreach (var i in data)
        c ^= i;
      return c;
    }
    public static byte Checksum(byte data) { return Checksum(new byte[] {data}); }
  }


  class usart_bootloader_command_erase_memory : usart_bootloader_command
  {
    public const byte EraseAllPages = 0xff;
    public const byte MaxPageNumber = 254;
    public const byte CommandCode = 0x43;
    public usart_bootloader_command_erase_memory(byte[] page_numbers = null) : base(CommandCode)
    {
      // The limit is on how many page numbers are given, not on their values.
      if ((page_numbers != null) && (page_numbers.Length > MaxPageNumber))
        throw new Exception(localization.Instance().cpu_updater_erase_page_number_error);

      // A null list, or any page equal to EraseAllPages, replaces the whole list by the single
      // byte 0xff, which AddData turns into {0xff, 0x00}.
      if ((page_numbers == null) || page_numbers.Contains(EraseAllPages))
        AddData(new byte[] {EraseAllPages});
      else
      {
        // The block is the count minus one followed by the pages, e.g. pages {2, 5} become {1, 2,
        // 5, 6} once AddData appends their XOR.
        List<byte> l = new List<byte>();
        l.Add((byte)(page_numbers.Length - 1));
        l.AddRange(page_numbers);
        AddData(l.ToArray());
      }
    }
  }
  
  class usart_bootloader_command_extended_erase_memory : usart_bootloader_command
  {
    public const byte CommandCode = 0x44;
    /// <summary>
    /// The MassEraseType codes all lie above this limit.
    /// </summary>
    public const ushort MaxPageNumber = 65535 - 16;
    public enum MassEraseType
    {
      global = 65535,
      bank1 = 65535 - 1,
      bank2 = 65535 - 2,
    }
    public usart_bootloader_command_extended_erase_memory(ushort[] page_numbers = null) : base(CommandCode)
    {
      if ((page_numbers != null) && (page_numbers.Length > MaxPageNumber))
        throw new Exception(localization.Instance().cpu_updater_erase_page_number_error);

      // Any page above MaxPageNumber turns the whole request into a global mass erase instead of a
      // page list.
      if ((page_numbers == null) || page_numbers.Any(p => p > MaxPageNumber))
        AddMassErase(MassEraseType.global);
      else
      {
        List<byte> l = new List<byte>();
        // Reversing the BitConverter bytes sends each number high byte first on a little-endian
        // host; the count minus one and each page take two bytes, and AddData appends the XOR of
        // them all.
        l.AddRange(BitConverter.GetBytes((ushort)(page_numbers.Length - 1)).Reverse());
        foreach (var p in page_numbers)
          l.AddRange(BitConverter.GetBytes(p).Reverse());
        AddData(l.ToArray());
      }
    }
    public usart_bootloader_command_extended_erase_memory(MassEraseType erase_type) : base(CommandCode)
    {
      AddMassErase(erase_type);
    }
    private void AddMassErase(MassEraseType erase_type)
    {
      List<byte> l = new List<byte>();
      l.AddRange(BitConverter.GetBytes((ushort)erase_type).Reverse());
      // The code goes high byte first, then 65535 minus the code, which for the three enum values
      // equals the XOR of its two bytes: global gives {0xFF, 0xFF, 0x00}, bank1 {0xFF, 0xFE,
      // 0x01}. The block goes straight into data_raw, so data stays empty.
      l.Add((byte)(65535 - (ushort)erase_type));

      data_raw.Add(l.ToArray());
    }
  }
  
  class usart_bootloader_command_get : usart_bootloader_command
  {
    public const byte CommandCode = 0x00;

    public usart_bootloader_command_get() : base(CommandCode)
    {
    }
    
    public class response
    {
      public byte version;
      public byte sub_version;
      public byte[] supported_commands;
      
      public response(byte[] data)
      {
        // The first byte holds version in its high nibble and sub_version in its low one, e.g.
        // 0x22 gives 2 and 2; the remaining bytes are command codes.
        version = (byte)(data[0] >> 4);
        sub_version = (byte)(data[0] & 0xf);
        supported_commands = data.Skip(1).ToArray();
      }
    }
    
    public override object ParseDataResponse(byte[] data)
    {
      object r = null;
      byte[] l = GetDataResponse(data);
      if (l != null)
      {
        // l[0] is the number of bytes that follow minus one, so l[0] = 3 requires five bytes: the
        // count, the version byte and three command codes.
        if (l[0] + 2 != l.Length)
          throw new Exception(localization.Instance().cpu_updater_get_response_length_error);

        r = new response(l.Skip(1).ToArray());
      }
      return r;
    }
  }
  
  class usart_bootloader_command_get_id : usart_bootloader_command
  {
    public const byte CommandCode = 0x02;
    public const int ResponseSize = 3;
    
    public usart_bootloader_command_get_id() : base(CommandCode)
    {
    }
    
    // Ответ: undoc.
    public class response
    {
      public byte[] pid;
      public response(byte[] data)
      {
        pid = data;
      }
    }
    
    public override object ParseDataResponse(byte[] data)
    {
      object r = null;
      byte[] l = GetDataResponse(data);
      if (l != null)
      {
        // With ResponseSize 3 both tests pass only when the count byte is 1, which leaves two
        // bytes for pid.
        if ((l[0] + 2 != l.Length) || (l.Length != ResponseSize))
          throw new Exception(localization.Instance().cpu_updater_get_id_response_length_error);
        r = new response(l.Skip(1).ToArray());
      }
      return r;
    }
  }
  
  class usart_bootloader_command_get_version : usart_bootloader_command
  {
    public const byte CommandCode = 0x01;
    public const int ResponseSize = 3;
    
    public usart_bootloader_command_get_version() : base(CommandCode)
    {
    }

    /*
    Ответ:
    Data[0]: protocol version (e.g. 0x10=’1.0’, 0x31=’3.1’)
    Data[1]: Option byte1, currently unused (always 0x00).
    Data[2]: Option byte2, currently unused (always 0x00).
    */
    public class response
    {
      public byte version;
      public byte sub_version;
      public byte[] options;
      
      public response(byte[] data)
      {
        version = (byte)(data[0] >> 4);
        sub_version = (byte)(data[0] & 0xf);
        options = data.Skip(1).ToArray();
      }
    }
    
    public override object ParseDataResponse(byte[] data)
    {
      object r = null;
      byte[] l = GetDataResponse(data);
      if (l != null)
      {
        // This reply has no count byte: exactly three bytes must come before the ACK, and all of
        // them go to response.
        if (l.Length != ResponseSize)
          throw new Exception(localization.Instance().cpu_updater_get_version_response_length_error);
        r = new response(l);
      }
      return r;
    }
  }
  
  class usart_bootloader_command_go : usart_bootloader_command
  {
    public const byte CommandCode = 0x21;
    
    public usart_bootloader_command_go(uint address) : base(CommandCode)
    {
      // The address goes high byte first, then the XOR of its four bytes, seeded with the first
      // one; e.g. 0x12345678 gives {0x12, 0x34, 0x56, 0x78, 0x08}.
      List<byte> l = new List<byte>(BitConverter.GetBytes(address).Reverse());
      l.Add(Checksum(l.GetRange(1, l.Count - 1).ToArray(), l[0]));
      data_raw.Add(l.ToArray());
    }
  }
  
  class usart_bootloader_command_readout_protect : usart_bootloader_command
  {
    public const byte CommandCode = 0x82;
    
    /// <summary>
    /// Only the command frame is sent; this command and the other unprotect commands add no data
    /// blocks.
    /// </summary>
    public usart_bootloader_command_readout_protect() : base(CommandCode)
    {
    }
  }
  
  class usart_bootloader_command_readout_unprotect : usart_bootloader_command
  {
    public const byte CommandCode = 0x92;
    
    public usart_bootloader_command_readout_unprotect() : base(CommandCode)
    {
    }
  }
  
  class usart_bootloader_command_read_memory : usart_bootloader_command
  {
    public const byte CommandCode = 0x11;
    public const int MinDataSize = 1;
    public const int MaxDataSize = 256;
    
    public usart_bootloader_command_read_memory(uint address, int size) : base(CommandCode)
    {
      if ((size < MinDataSize)  || (size > MaxDataSize))
        throw new Exception(localization.Instance().cpu_updater_read_memory_invalid_read_length_error);

      // Same address frame as the go command.
      List<byte> l = new List<byte>(BitConverter.GetBytes(address).Reverse());
      l.Add(Checksum(l.GetRange(1, l.Count - 1).ToArray(), l[0]));
      data_raw.Add(l.ToArray());
      
      // The length goes as size minus one with its complement, so 256 bytes become {0xFF, 0x00}.
      AddData(new byte[] {(byte)(size - 1)});
    }
  }
  
  class usart_bootloader_command_write_memory : usart_bootloader_command
  {
    public const byte CommandCode = 0x31;
    public const int MaxDataSize = 256;
    
    public usart_bootloader_command_write_memory(uint address, byte[] data) : base(CommandCode)
    {
      if ((data == null) || (data.Length > MaxDataSize))
        throw new Exception(localization.Instance().cpu_updater_write_memory_invalid_write_length_error);

      List<byte> l = new List<byte>(BitConverter.GetBytes(address).Reverse());
      l.Add(Checksum(l.GetRange(1, l.Count - 1).ToArray(), l[0]));
      data_raw.Add(l.ToArray());

      // The data block is the count minus one, the bytes, then the XOR of all of them, e.g. {0xAA,
      // 0x55} becomes {0x01, 0xAA, 0x55, 0xFE}; it is added to data_raw directly, so data stays
      // empty.
      List<byte> l1 = new List<byte>();
      l1.Add((byte)(data.Length - 1));
      l1.AddRange(data);
      l1.Add(Checksum(l1.GetRange(1, l1.Count - 1).ToArray(), l1[0]));
      data_raw.Add(l1.ToArray());
    }
  }
  
  class usart_bootloader_command_write_protect : usart_bootloader_command
  {
    public const byte CommandCode = 0x63;
    public const int MaxSectorCodeNumber = 256;
    
    public usart_bootloader_command_write_protect(byte[] sector_codes) : base(CommandCode)
    {
      if ((sector_codes == null) || (sector_codes.Length > MaxSectorCodeNumber))
        throw new Exception(localization.Instance().cpu_updater_write_protect_invalid_sector_number_error);

      // The sector codes follow their count minus one, and AddData appends the XOR of the whole
      // block.
      List<byte> l = new List<byte>();
      l.Add((byte)(sector_codes.Length - 1));
      l.AddRange(sector_codes);
      AddData(l.ToArray());
    }
  }
  
  class usart_bootloader_command_write_unprotect : usart_bootloader_command
  {
    public const byte CommandCode = 0x73;
    
    public usart_bootloader_command_write_unprotect() : base(CommandCode)
    {
    }
  }
}
