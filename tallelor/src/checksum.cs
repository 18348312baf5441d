using System;

namespace tallelor
{
  class checksum
  {
    /// <summary>
    /// полином CRC32
    /// </summary>
    private const UInt32 CRC32_Poly = 0x04C11DB7;

    /// <summary>
    /// зеркальный полином CRC32
    /// </summary>
    private const UInt32 CRC32_Poly_r = 0xEDB88320;

    /// <summary>
    /// расчет контрольной суммы для updater
    /// </summary>
    /// <param name="data">данные</param>
    /// <returns></returns>
    public static uint updater_calc_crc(byte[] data)
    {
      // Starts from 0 and takes 32-bit little-endian words. Each word is shifted MSB-first with
      // the non-reflected polynomial, and no final XOR is applied. The length must be a multiple
      // of 4, or the word read runs past the end and throws. 65536 bytes (sectors 1..32) is 16384 words.
      uint crc_32b = 0;
      for (int i = 0; i < data.Length; i += 4)
      {
        var word = data[i] | ((UInt32)(data[i + 1]) << 8) | ((UInt32)(data[i + 2]) << 16) | ((UInt32)(data[i + 3]) << 24);
        crc_32b ^= word;

        for (int j = 0; j < 32; j++)
        {
          UInt32 tmp = (crc_32b >> 31) & 1;
          crc_32b = crc_32b << 1;
          crc_32b ^= tmp * CRC32_Poly;
        }
      }

      return crc_32b;
    }
  }
}
