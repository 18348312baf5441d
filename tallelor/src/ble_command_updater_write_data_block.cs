using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace tallelor

{
  /// <summary>
  /// команда updater write data block
  /// </summary>
  /// <remarks>
  /// 4 byte start address + 2 byte datalength + data
  /// </remarks>
  internal class ble_command_updater_write_data_block : ble_command
  {
    /// <summary>
    /// The body is a 4-byte address, a 2-byte length and the data.
    /// </summary>
    public const UInt16 CommandCode = 0xFC27;

    /// <summary>
    /// data for write
    /// </summary>
    private data_block data_to_write;

    /// <summary>
    /// инициализация
    /// </summary>
    /// <param name="_data_to_write">запись для команды</param>
    /// <exception cref="System.Exception">не заданы данные</exception>
    /// <exception cref="System.Exception">неверные параметры блока для записи</exception>
    public ble_command_updater_write_data_block(data_block _data_to_write) :
      base(CommandCode, _data_to_write?.body)
    {
      if (_data_to_write == null)
        throw new Exception(localization.Instance().bluetooth_updater_write_data_no_data_error);

      data_to_write = _data_to_write;
    }

    /// <summary>
    /// данные для записи
    /// </summary>
    public class data_block
    {
      public const UInt32 StartAddress = 0x10010800;

      public readonly UInt32 data_offset;
      public readonly byte[] data;

      public readonly byte[] body;

      /// <summary>
      /// инициализация
      /// </summary>
      /// <param name="_data_offset">смещение</param>
      /// <param name="_data">данные</param>
      /// <exception cref="System.Exception">данные не заданы</exception>
      public data_block(
        UInt32 _data_offset,
        byte[] _data)
      {
        // проверки
        if (_data == null)
          throw new Exception(localization.Instance().bluetooth_updater_write_data_no_data_block_error);
        // The offset plus the data length must stay within MaxDataSize, the same limit that
        // SendUpdaterWriteDataBlock loops to.
        if (_data_offset + _data.Length > ble_command.MaxDataSize)
          throw new Exception(localization.Instance().bluetooth_updater_write_data_max_size_error);

        data_offset = _data_offset;
        data = _data;

        var lst = new List<byte>();
        lst.AddRange(BitConverter.GetBytes(data_offset + StartAddress));
        // With 6 header bytes and a 1-byte frame length, a block must be at most 249 bytes to be
        // framed correctly.
        lst.AddRange(BitConverter.GetBytes((UInt16)data.Length));
        lst.AddRange(data);

        body = lst.ToArray();
      }
    }
  }
}
