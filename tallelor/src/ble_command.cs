using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace tallelor
{

  /// <summary>
  /// Builds a command frame: header 0x01, a 2-byte little-endian opcode, a 1-byte parameter length,
  /// then the parameters. For example, 0xFC23 with no parameters gives 01 23 FC 00.
  /// </summary>
  internal class ble_command
  {
    #region константы
    // base address для blue nrg
    public const uint BaseAddress = 0x10010000;

    // размер страницы
    public const uint PageSize = 2048;

    // марки сектора
    public const uint MinValidSectorNumber = 1;
    /// <summary>
    /// Valid sectors are 1 to 32. Sector 0 is never addressed by these commands.
    /// </summary>
    public const uint MaxValidSectorNumber = 32;
    public const uint IFRSectorNumber = 32;
    public const uint TotalSectorNumber = 32;
    public const uint MaxDataSize = 65536;

    public const byte CommandHeader = 0x01; // заголовок сообщения с командой

    #endregion

    #region свойства
    // код команды
    public readonly UInt16 command_code;

    // данные команды
    public readonly byte[] command_data;

    // тело всего сообщения
    public readonly byte[] body;

    #endregion

    #region инициализация и очистка

    /// <summary>
    /// инициализация базового класса
    /// </summary>
    /// <param name="cmd_code">код комнады</param>
    /// <param name="cmd_data">данные команды</param>
    public ble_command(UInt16 cmd_code, byte[] cmd_data = null)
    {
      command_code = cmd_code;
      command_data = cmd_data ?? new byte[0];

      var lst = new List<byte>();
      lst.Add(CommandHeader);                       // заголовок команды
      lst.AddRange(BitConverter.GetBytes(cmd_code));
      // The length is cast to a byte, so parameters over 255 bytes would wrap and break the frame.
      lst.Add((byte)command_data.Length);
      lst.AddRange(command_data);
      body = lst.ToArray();
    }
    #endregion
  }
}
