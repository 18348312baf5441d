using System;
using System.Collections.Generic;

namespace tallelor
{
  /// <summary>
  /// Parses a 64-byte table of 3-byte records: marker 0x02, register, value. Parsing stops at the
  /// first record without the marker. A repeated register makes Dictionary.Add throw.
  /// </summary>
  public class analog_table
  {
    #region константы
    /// <summary>
    /// размер данных
    /// </summary>
    public const int DataSize = 64;

    /// <summary>
    /// маркер записи
    /// </summary>
    public const byte RecordMarker = 0x02;

    public const byte StopMarker = 0x0;

    public const int RecordSize = 3;


    public const int MarkerOffset = 0;
    public const int RegisterOffset = 1;
    public const int ValueOffset = 2;

    #endregion

    #region поля
    /// <summary>
    /// сырые данные
    /// </summary>
    public readonly List<byte> raw_data;

    /// <summary>
    /// данные аналоговой таблицы
    /// </summary>
    public readonly Dictionary<byte, byte> analog_table_data = new Dictionary<byte, byte>();

    #endregion

    /// <summary>
    /// аналоговая таблица
    /// </summary>
    /// <param name="_raw_data">сырые данные</param>
    /// <exception cref="System.Exception">неверный размер сырых данных</exception>
    public analog_table(byte[] _raw_data)
    {
      // проверяем размер сырых данных
      if (_raw_data == null || _raw_data.Length != DataSize)
        throw new Exception("Неверный размер аналоговой таблицы IFR!");

      // копируем к себе
      raw_data = new List<byte>(_raw_data);

      // пробегаемся по всей таблице
      for (int i = 0; i + RecordSize <= DataSize; i += RecordSize)
      {
        // проверяем что это маркер
        if (raw_data[i] != RecordMarker)
          // выходим
          break;

        // парсим запись
        analog_table_data.Add(raw_data[i + RegisterOffset], raw_data[i + ValueOffset]);
      }
    }
  }
}
