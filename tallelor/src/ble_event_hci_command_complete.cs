using System;
using System.Linq;

namespace tallelor
{
  /// <summary>
  /// hci command complete event
  /// </summary>
  internal class ble_event_hci_command_complete : ble_event
  {
    #region константы
    /// <summary>
    /// код события
    /// </summary>
    public const byte EventCode = 0x0E;

    /// <summary>
    /// значения статуса
    /// </summary>
    public const byte StatusSuccess = 0x00;

    /// <summary>
    /// минимальный размер сообщения
    /// </summary>
    public const int DataMinSize = 4;

    /// <summary>
    /// индекс номера подтверждения
    /// </summary>
    public const int RecordNumberDataIndex = 0;

    /// <summary>
    /// индекс кода выполняемой команды
    /// </summary>
    public const int CommandCodeDataIndex = 1;

    /// <summary>
    /// индекс статуса
    /// </summary>
    public const int StatusDataIndex = 3;
    #endregion

    #region поля
    /// <summary>
    /// номер события подтверждения
    /// </summary>
    public readonly byte record_number;

    /// <summary>
    /// код выполняемой команды
    /// </summary>
    public readonly UInt16 command_code;

    /// <summary>
    /// статус
    /// </summary>
    public readonly byte status;

    /// <summary>
    /// дополнительные данные
    /// </summary>
    public readonly byte[] other_data;
    #endregion

    /// <summary>
    /// инициализация
    /// </summary>
    /// <param name="raw_data">сырые данные</param>
    public ble_event_hci_command_complete(byte[] raw_data) :
      base(raw_data)
    {
      // проверяем код события
      if (body[EventCodeIndex] != EventCode)
        throw new Exception("Неверный код сообщения подтверждения выполнения команды!");

      // проверяем длину
      if (data == null || data.Length < DataMinSize)
        throw new Exception("Неверный размер сообщения подтверждения выполнения команды!");

      // The data layout is byte 0 for the record number, bytes 1 to 2 for the opcode
      // (little-endian), byte 3 for the status, and the rest for return values.
      record_number = data[RecordNumberDataIndex];
      command_code = BitConverter.ToUInt16(data, CommandCodeDataIndex);
      status = data[StatusDataIndex];
      // other_data is empty when the reply has no return values.
      other_data = data.Skip(DataMinSize).ToArray();
    }
  }
}
