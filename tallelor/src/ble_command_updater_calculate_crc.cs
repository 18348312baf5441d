using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace tallelor

{
  /// <summary>
  /// команда updater calculate crc
  /// </summary>
  /// <remarks>
  /// 4 byte start addr (0x10010000 + 2048 * start sector)
  /// 1 byte sector number
  /// </remarks>
  internal class ble_command_updater_calculate_crc : ble_command
  {
    public const UInt16 CommandCode = 0xFC29;

    /// <summary>
    /// data for crc
    /// </summary>
    public readonly data_block data_to_crc;

    /// <summary>
    /// инициализация
    /// </summary>
    /// <param name="_data_to_crc">запись для команды</param>
    /// <exception cref="System.Exception">не заданы данные</exception>
    /// <exception cref="System.Exception">неверные параметры блока данных</exception>
    public ble_command_updater_calculate_crc(data_block _data_to_crc) :
      base(CommandCode, _data_to_crc?.body)
    {
      // Holds the checked CRC range. Its body becomes the command parameters.
      if (_data_to_crc == null)
        throw new Exception(localization.Instance().bluetooth_updater_calculate_crc_no_data_error);

      data_to_crc = _data_to_crc;
    }

    /// <summary>
    /// данные для расчета crc
    /// </summary>
    public class data_block
    {
      private UInt32 start_sector;
      private int sector_number;


      public readonly byte[] body;

      /// <summary>
      /// инициализация
      /// </summary>
      public data_block(UInt32 _start_sector,
          int _sector_number)
      {
        // проверки
        if (_start_sector < MinValidSectorNumber || _start_sector > MaxValidSectorNumber)
          throw new Exception(localization.Instance().bluetooth_updater_calculate_crc_invalid_start_sector_error);
        if (_sector_number < 1)
          throw new Exception(localization.Instance().bluetooth_updater_calculate_crc_invalid_sector_number_error);

        // The start sector plus the count must not exceed 33. For example, 1 + 32 = 33 is accepted
        // and 2 + 32 is rejected.
        if (_start_sector + (uint)_sector_number > MaxValidSectorNumber + 1)
          throw new Exception(localization.Instance().bluetooth_updater_calculate_crc_max_sector_number_error);

        start_sector = _start_sector;
        sector_number = _sector_number;

        var lst = new List<byte>();
        // The parameters are a 4-byte little-endian address followed by a 1-byte count, 5 bytes in
        // total. Sector 1 gives 0x10010800.
        lst.AddRange(BitConverter.GetBytes(BaseAddress + PageSize * start_sector));
        lst.Add((byte)sector_number);

        body = lst.ToArray();
      }
    }
  }
}
