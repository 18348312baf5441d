using System;
using System.Text;

namespace tallelor
{
  /// <summary>
  /// команда updater erase sector
  /// </summary>
  /// <remarks>
  /// 4 byte sector addr (0x10010000 + 2048 * sector number)
  /// </remarks>
  internal class ble_command_updater_erase_sector : ble_command
  {
    public const UInt16 CommandCode = 0xFC26;

    /// <summary>
    /// номер сектора
    /// </summary>
    public readonly UInt32 sector_number;

    /// <summary>
    /// The address is worked out before the range check runs. Sector 32 gives 0x10020000 and sector
    /// 1 gives 0x10010800.
    /// </summary>
    public ble_command_updater_erase_sector(UInt32 _sector_number) :
      base(CommandCode, BitConverter.GetBytes(BaseAddress + PageSize * _sector_number))
    {
      if (_sector_number < MinValidSectorNumber || _sector_number > MaxValidSectorNumber)
        throw new Exception(localization.Instance().bluetooth_updater_erase_sector_invalid_number_error);

      sector_number = _sector_number;
    }
  }
}
