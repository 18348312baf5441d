using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace tallelor

{
  /// <summary>
  /// команда updater read data block
  /// </summary>
  /// <remarks>
  /// 4 byte start address
  /// 2 byte data length
  /// </remarks>
  internal class ble_command_updater_read_data_block : ble_command
  {
    /// <summary>
    /// Sent with a 6-byte body made of a 4-byte address and a 2-byte length.
    /// </summary>
    public const UInt16 CommandCode = 0xFC28;

    /// <summary>
    /// data for read
    /// </summary>
    public readonly data_block data_to_read;

    /// <summary>
    /// инициализация
    /// </summary>
    /// <param name="_data_to_read">запись для команды</param>
    /// <exception cref="System.Exception">не заданы данные</exception>
    /// <exception cref="System.Exception">неверные параметры блока для чтения</exception>
    public ble_command_updater_read_data_block(data_block _data_to_read) :
      base(CommandCode, _data_to_read.body)
    {
      if (_data_to_read == null)
        throw new Exception(localization.Instance().bluetooth_updater_read_data_no_data_error);

      data_to_read = _data_to_read;
    }

    /// <summary>
    /// данные для чтения
    /// </summary>
    public class data_block
    {
      public const UInt32 StartAddress = 0x10020000;

      public readonly UInt32 data_offset;
      public readonly UInt16 data_length;

      public readonly byte[] body;

      /// <summary>
      /// инициализация
      /// </summary>
      public data_block(
        UInt32 _data_offset,
        UInt16 _data_length)
      {
        // проверки
        if (_data_offset + _data_length > ble_command.MaxDataSize)
          throw new Exception(localization.Instance().bluetooth_updater_read_data_max_size_error);

        data_offset = _data_offset;
        data_length = _data_length;

        var lst = new List<byte>();
        // Offsets are relative to 0x10020000, not to the write base.
        lst.AddRange(BitConverter.GetBytes(data_offset + StartAddress));
        lst.AddRange(BitConverter.GetBytes(data_length));

        body = lst.ToArray();
      }
    }
  }
}
