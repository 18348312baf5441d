/*
 * Checks blue_nrg_firmware_file against a synthetic 0x10800-byte image written as hex-word lines.
 * The image must split into a 0x800-byte boot sector, 0xF800 bytes of firmware sectors and a
 * 0x800-byte IFR sector at 0x10000, with the IFR's analog tables and config block parsed out.
 * Edits must survive a save and reload, and files of the wrong length or without the .img name are
 * refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using tallelor;
using Xunit;

public class blue_nrg_firmware_file_tests
{
  readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

  public blue_nrg_firmware_file_tests()
  {
    Directory.CreateDirectory(folder);
  }

  /// <summary>A whole image: random sectors, an IFR with two cold and one hot analog record.</summary>
  static byte[] MakeImage()
  {
    byte[] image = new byte[0x10800];
    new Random(2).NextBytes(image);
    // Zeroing 0x10740 up to 0x107C0 covers both analog tables, so only the records copied in below
    // can appear in the parsed dictionaries, while the config block from 0x107C0 stays random.
    Array.Clear(image, 0x10740, 0x80);
    // Each three-byte record leads with 0x02, then a key and a value: 0x10 maps to 0x20 and 0x11
    // to 0x21 in the cold table, and 0x30 maps to 0x40 in the hot one at 0x10780.
    new byte[] { 0x02, 0x10, 0x20, 0x02, 0x11, 0x21 }.CopyTo(image, 0x10740);
    new byte[] { 0x02, 0x30, 0x40 }.CopyTo(image, 0x10780);
    return image;
  }

  string WriteImage(string name, byte[] image, int words)
  {
    string file_name = Path.Combine(folder, name);
    File.WriteAllLines(file_name, Enumerable.Range(0, words).Select(i => BitConverter.ToUInt32(image, i * 4).ToString("X8")));
    return file_name;
  }

  [Fact]
  public void reads_an_image_and_splits_it_into_boot_sector_firmware_sectors_and_ifr()
  {
    byte[] image = MakeImage();

    blue_nrg_firmware_file file = new blue_nrg_firmware_file(WriteImage("ble.img", image, 16896));

    Assert.Equal(image.Take(0x800), file.boot_sector);
    Assert.Equal(image.Skip(0x800).Take(0xF800), file.firmware_sectors);
    Assert.Equal(image.Skip(0x10000), file.ifr_sector.RawData);
    Assert.Equal(new Dictionary<byte, byte> { { 0x10, 0x20 }, { 0x11, 0x21 } }, file.ifr_sector.cold_analog_table.analog_table_data);
    Assert.Equal(new Dictionary<byte, byte> { { 0x30, 0x40 } }, file.ifr_sector.hot_analog_table.analog_table_data);
    Assert.Equal(image.Skip(0x107C0), file.ifr_sector.config_data.raw_data);
  }

  [Fact]
  public void an_edited_config_field_saved_reads_back_the_same()
  {
    blue_nrg_firmware_file file = new blue_nrg_firmware_file(WriteImage("ble.img", MakeImage(), 16896));
    file.ifr_sector.config_data.uid = 0xABCDEF;
    file.ifr_sector.config_data.ls_source = ifr_data_config.LS_SOURCE.crystal_32khz;

    file.Save(Path.Combine(folder, "edited.img"));
    blue_nrg_firmware_file saved = new blue_nrg_firmware_file(Path.Combine(folder, "edited.img"));

    Assert.Equal(0xABCDEFu, saved.ifr_sector.config_data.uid);
    Assert.Equal(ifr_data_config.LS_SOURCE.crystal_32khz, saved.ifr_sector.config_data.ls_source);
    Assert.Equal(file.firmware_sectors, saved.firmware_sectors);
    Assert.Equal(file.ifr_sector.RawData, saved.ifr_sector.RawData);
  }

  [Fact]
  public void a_save_into_a_missing_folder_throws()
  {
    blue_nrg_firmware_file file = new blue_nrg_firmware_file(WriteImage("ble.img", MakeImage(), 16896));

    Assert.ThrowsAny<IOException>(() => file.Save(Path.Combine(folder, "missing", "edited.img")));
  }

  [Fact]
  public void a_wrong_size_or_a_name_without_img_is_refused()
  {
    // 16895 words is one short of the 16896 words that a 0x10800-byte image needs.
    Assert.Throws<Exception>(() => new blue_nrg_firmware_file(WriteImage("short.img", MakeImage(), 16895)));
    Assert.Throws<Exception>(() => new blue_nrg_firmware_file(WriteImage("ble.txt", MakeImage(), 16896)));
  }
}
