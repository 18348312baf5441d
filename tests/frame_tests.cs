/*
 * Checks the byte layout of frames built by the BLE updater and USART bootloader command classes
 * and the range checks their constructors make. It also covers how ble_event.FindEvent pulls
 * events from a receive buffer, how the get response is parsed, and the updater CRC. Expected
 * arrays are spelled out byte for byte, so any change to field order, endianness or checksums
 * shows up directly.
 */
using System;
using System.Collections.Generic;
using tallelor;
using tallelor.usart_bootloader.commands;
using Xunit;

public class ble_frame_tests
{
  [Fact]
  public void command_frames_carry_opcode_length_and_parameters_and_check_their_ranges()
  {
    // Opcode 0xFC26 travels low byte first as 0x26 0xFC, then a length byte of 4 for the four
    // parameter bytes; sectors 0 and 33 are refused.
    Assert.Equal(new byte[] { 0x01, 0x26, 0xFC, 0x04, 0x00, 0x08, 0x01, 0x10 }, new ble_command_updater_erase_sector(1).body);
    Assert.Throws<Exception>(() => new ble_command_updater_erase_sector(0));
    Assert.Throws<Exception>(() => new ble_command_updater_erase_sector(33));

    // The length 0x08 counts the four leading parameter bytes, the data length 0x0002 sent low
    // byte first, and the two data bytes.
    Assert.Equal(new byte[] { 0x01, 0x27, 0xFC, 0x08, 0x10, 0x08, 0x01, 0x10, 0x02, 0x00, 0xAA, 0xBB },
      new ble_command_updater_write_data_block(new ble_command_updater_write_data_block.data_block(0x10, new byte[] { 0xAA, 0xBB })).body);
    Assert.Throws<Exception>(() => new ble_command_updater_write_data_block.data_block(65535, new byte[2]));

    // The final 0x20 is the count 32, after the same four leading bytes as the erase frame; the
    // three blocks below are refused.
    Assert.Equal(new byte[] { 0x01, 0x29, 0xFC, 0x05, 0x00, 0x08, 0x01, 0x10, 0x20 },
      new ble_command_updater_calculate_crc(new ble_command_updater_calculate_crc.data_block(1, 32)).body);
    Assert.Throws<Exception>(() => new ble_command_updater_calculate_crc.data_block(0, 1));
    Assert.Throws<Exception>(() => new ble_command_updater_calculate_crc.data_block(1, 0));
    Assert.Throws<Exception>(() => new ble_command_updater_calculate_crc.data_block(2, 32));
  }

  [Fact]
  public void find_event_skips_junk_waits_for_a_whole_frame_and_parses_each_known_event()
  {
    // Two junk bytes precede a frame whose length byte 6 covers 01 23 FC 00 F8 00. After it comes
    // the start of a second frame whose length 3 is not yet met.
    List<byte> buffer = new List<byte> { 0x00, 0x13, 0x04, 0x0E, 0x06, 0x01, 0x23, 0xFC, 0x00, 0xF8, 0x00, 0x04, 0xFF, 0x03, 0x01 };

    ble_event_hci_command_complete complete = Assert.IsType<ble_event_hci_command_complete>(ble_event.FindEvent(buffer, true));
    Assert.Equal(0xFC23, complete.command_code);
    Assert.Equal(ble_event_hci_command_complete.StatusSuccess, complete.status);
    Assert.Equal(new byte[] { 0xF8, 0x00 }, complete.other_data);

    // An incomplete frame returns null and leaves its bytes in the buffer for the next call; the
    // two bytes added below complete it, and parsing it empties the buffer.
    Assert.Null(ble_event.FindEvent(buffer, true));
    Assert.Equal(new byte[] { 0x04, 0xFF, 0x03, 0x01 }, buffer);

    buffer.AddRange(new byte[] { 0x00, 0x03 });
    ble_event_evt_blue_initialized initialized = Assert.IsType<ble_event_evt_blue_initialized>(ble_event.FindEvent(buffer, true));
    Assert.Equal(ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_bad_ble_flag, initialized.reason);
    Assert.Empty(buffer);
  }

  [Fact]
  public void updater_crc_shifts_little_endian_words_through_the_crc32_polynomial()
  {
    // One word of value 1 leaves x^32 mod P: the polynomial's low 32 bits.
    Assert.Equal(0x04C11DB7u, checksum.updater_calc_crc(new byte[] { 0x01, 0x00, 0x00, 0x00 }));
    // Two zero words are expected to give 0, so no starting value or final XOR shows in the
    // result.
    Assert.Equal(0u, checksum.updater_calc_crc(new byte[8]));
  }
}

public class usart_bootloader_frame_tests
{
  [Fact]
  public void write_and_read_memory_frames_carry_the_address_count_and_checksums()
  {
    usart_bootloader_command write = new usart_bootloader_command_write_memory(0x08000100, new byte[] { 1, 2, 3, 4 });
    // 0xCE is 0x31 XOR 0xFF.
    Assert.Equal(new byte[] { 0x31, 0xCE }, write.command_raw);
    // Address frame: 0x08^0x00^0x01^0x00 = 0x09. Data frame: the count 3 is the length minus one,
    // and 3^1^2^3^4 = 0x07. A 257-byte payload is refused.
    Assert.Equal(new[] { new byte[] { 0x08, 0x00, 0x01, 0x00, 0x09 }, new byte[] { 0x03, 1, 2, 3, 4, 0x07 } }, write.data_raw);
    Assert.Throws<Exception>(() => new usart_bootloader_command_write_memory(0x08000000, new byte[257]));

    usart_bootloader_command read = new usart_bootloader_command_read_memory(0x08000000, 256);
    // A count of 256 is sent as 0xFF, followed by its complement 0x00; counts of 0 and 257 are
    // refused.
    Assert.Equal(new[] { new byte[] { 0x08, 0x00, 0x00, 0x00, 0x08 }, new byte[] { 0xFF, 0x00 } }, read.data_raw);
    Assert.Throws<Exception>(() => new usart_bootloader_command_read_memory(0x08000000, 0));
    Assert.Throws<Exception>(() => new usart_bootloader_command_read_memory(0x08000000, 257));
  }

  [Fact]
  public void mass_erase_frames_for_erase_and_extended_erase()
  {
    Assert.Equal(new[] { new byte[] { 0xFF, 0x00 } }, new usart_bootloader_command_erase_memory(null).data_raw);
    Assert.Equal(new[] { new byte[] { 0xFF, 0xFF, 0x00 } }, new usart_bootloader_command_extended_erase_memory((ushort[])null).data_raw);
  }

  [Fact]
  public void page_and_sector_lists_end_with_the_plain_xor_of_count_and_list()
  {
    // Counts are sent as length minus one, so 2^1^2^3 = 0x02. The extended form uses two-byte
    // big-endian fields, 0x0001 then 0x0001 and 0x0002, which XOR to 0x02. Write protect gives
    // 1^0^1 = 0x00.
    Assert.Equal(new[] { new byte[] { 0x02, 1, 2, 3, 0x02 } }, new usart_bootloader_command_erase_memory(new byte[] { 1, 2, 3 }).data_raw);
    Assert.Equal(new[] { new byte[] { 0x00, 0x01, 0x00, 0x01, 0x00, 0x02, 0x02 } }, new usart_bootloader_command_extended_erase_memory(new ushort[] { 1, 2 }).data_raw);
    Assert.Equal(new[] { new byte[] { 0x01, 0x00, 0x01, 0x00 } }, new usart_bootloader_command_write_protect(new byte[] { 0, 1 }).data_raw);
  }

  [Fact]
  public void get_response_is_parsed_up_to_the_ack_and_its_count_checked()
  {
    usart_bootloader_command get = new usart_bootloader_command_get();

    // The byte 0x31 splits into version 3 and sub version 1, and the leading 3 is the four bytes
    // before the trailing 0x79, minus one.
    usart_bootloader_command_get.response response = Assert.IsType<usart_bootloader_command_get.response>(
      get.ParseDataResponse(new byte[] { 0x03, 0x31, 0x00, 0x11, 0x44, 0x79 }));
    Assert.Equal(3, response.version);
    Assert.Equal(1, response.sub_version);
    Assert.Equal(new byte[] { 0x00, 0x11, 0x44 }, response.supported_commands);

    // Without the trailing 0x79 the response is incomplete and yields null; a count of 5 with only
    // two bytes before 0x79 throws.
    Assert.Null(get.ParseDataResponse(new byte[] { 0x03, 0x31, 0x00 }));
    Assert.Throws<Exception>(() => get.ParseDataResponse(new byte[] { 0x05, 0x31, 0x00, 0x79 }));
  }
}
