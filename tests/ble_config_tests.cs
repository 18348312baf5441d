/*
 * Round-trips ble_config through its XML file: Load is expected to fill each element into the
 * field of the same name, with baudrate read as an integer. Save over the same path must keep the
 * fields it did not change.
 */
using System.IO;
using rendavel;
using Xunit;

public class ble_config_tests
{
  [Fact]
  public void load_reads_the_file_names_and_baudrate_main_form_uses()
  {
    string file_name = Path.GetTempFileName();
    File.WriteAllText(file_name,
      "<?xml version=\"1.0\"?><ble_config>" +
      "<cpu_firmware_file_name>cpu.bin</cpu_firmware_file_name>" +
      "<bluetooth_firmware_file_name>ble.img</bluetooth_firmware_file_name>" +
      "<cpu_translator_firmware_file_name>translator.bin</cpu_translator_firmware_file_name>" +
      "<baudrate>115200</baudrate></ble_config>");

    ble_config cfg = ble_config.Load(file_name);

    Assert.Equal("cpu.bin", cfg.cpu_firmware_file_name);
    Assert.Equal("ble.img", cfg.bluetooth_firmware_file_name);
    Assert.Equal("translator.bin", cfg.cpu_translator_firmware_file_name);
    Assert.Equal(115200, cfg.baudrate);
  }

  [Fact]
  public void a_loaded_config_saved_over_its_file_reads_back_changed()
  {
    string file_name = Path.GetTempFileName();
    // Only two elements are given, so Load must accept a file with the Bluetooth and translator
    // names left out.
    File.WriteAllText(file_name, "<?xml version=\"1.0\"?><ble_config><cpu_firmware_file_name>cpu.bin</cpu_firmware_file_name><baudrate>115200</baudrate></ble_config>");

    ble_config cfg = ble_config.Load(file_name);
    cfg.baudrate = 57600;
    cfg.Save(file_name);

    Assert.Equal(57600, ble_config.Load(file_name).baudrate);
    // Reloading shows that Save wrote the untouched cpu name as well as the new baudrate.
    Assert.Equal("cpu.bin", ble_config.Load(file_name).cpu_firmware_file_name);
  }
}
