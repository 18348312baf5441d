/*
 * Drives ble_updater_manager end to end against a Python module script that serves a port path in
 * a fresh temporary folder and, once stopped, dumps what its chips hold to files. Each test builds
 * firmware from a seeded generator, calls Process until the manager stops working, then compares
 * the dumps with the input. The error tests start no script: bad name pairs are refused by the
 * constructor, and a missing port surfaces from Process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using tallelor;
using Xunit;

/// <summary>
/// Runs the update through ble_updater_manager as main_Form drives it, against the module stand-in
/// stubs/ble_module.py on a port of its own. Needs stubs/pty_lines.so preloaded: bash stubs/run dotnet test.
/// </summary>
public class ble_updater_manager_tests : IDisposable
{
  readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
  readonly string port;
  readonly Process module;
  readonly Random random = new Random(1);

  public ble_updater_manager_tests()
  {
    Directory.CreateDirectory(folder);
    port = Path.Combine(folder, "ttyUSB0");
    string root = AppDomain.CurrentDomain.BaseDirectory;
    // Climbs parent folders from the build output until one holds stubs/ble_module.py.
    while (!File.Exists(Path.Combine(root, "stubs", "ble_module.py")))
      root = Path.GetDirectoryName(root.TrimEnd('/'));
    module = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\" \"{2}\"", Path.Combine(root, "stubs", "ble_module.py"), port, Path.Combine(folder, "module")))
      { UseShellExecute = false, RedirectStandardOutput = true });
    // Blocks until the script prints its first line, so no test opens the port before the script
    // is serving it.
    module.StandardOutput.ReadLine();
  }

  public void Dispose()
  {
    // Held calls this before xUnit does, so the second call finds the process gone and only waits.
    if (!module.HasExited)
      Process.Start("kill", module.Id.ToString()).WaitForExit();
    module.WaitForExit();
  }

  /// <summary>Stops the stand-in, which then writes what its chips hold.</summary>
  byte[] Held(string chip)
  {
    // The chip file is read only after WaitForExit has returned, once the process has written it.
    Dispose();
    return File.ReadAllBytes(Path.Combine(folder, "module", chip + ".bin"));
  }

  byte[] RandomBytes(int count)
  {
    byte[] data = new byte[count];
    random.NextBytes(data);
    return data;
  }

  string WriteFile(string name, byte[] data)
  {
    string file_name = Path.Combine(folder, name);
    // An .img is written as text, one line per four bytes holding BitConverter's uint32 as eight
    // hex digits. 0x10800 bytes give 16896 lines, and a tail under four bytes is dropped.
    if (name.EndsWith(".img"))
      File.WriteAllLines(file_name, Enumerable.Range(0, data.Length / 4).Select(i => BitConverter.ToUInt32(data, i * 4).ToString("X8")));
    else
      File.WriteAllBytes(file_name, data);
    return file_name;
  }

  static int Run(ble_updater_manager manager)
  {
    using (manager)
    {
      while (manager.IsWorking)
      {
        manager.Process();
        Thread.Sleep(1);
      }
    }
    // Progress is read after the using block has disposed the manager; the tests expect 100 for a
    // finished run.
    return manager.Progress;
  }

  [Fact]
  public void cpu_only_update_flashes_the_image()
  {
    byte[] cpu = RandomBytes(1000);

    Assert.Equal(100, Run(new ble_updater_manager(port, 115200, WriteFile("cpu.bin", cpu))));

    Assert.Equal(cpu, Held("cpu_flash"));
  }

  [Fact]
  public void empty_translator_and_bluetooth_names_select_the_cpu_only_update()
  {
    byte[] cpu = RandomBytes(300);

    Assert.Equal(100, Run(new ble_updater_manager(port, 115200, WriteFile("cpu.bin", cpu), "", "")));

    Assert.Equal(cpu, Held("cpu_flash"));
  }

  [Fact]
  public void full_update_from_files_flashes_bluetooth_sectors_then_the_main_cpu_image()
  {
    byte[] cpu = RandomBytes(1000), image = RandomBytes(0x10800);

    Assert.Equal(100, Run(new ble_updater_manager(port, 115200, WriteFile("cpu.bin", cpu), WriteFile("translator.bin", RandomBytes(600)), WriteFile("ble.img", image))));

    // Only the bytes from FirmwareFirstSectorOffset on reach the Bluetooth sector dump; the
    // translator file's contents are not checked.
    Assert.Equal(image.Skip(blue_nrg_firmware_file.FirmwareFirstSectorOffset), Held("bluetooth_sectors"));
    Assert.Equal(cpu, Held("cpu_flash"));
  }

  [Fact]
  public void full_update_from_arrays_flashes_the_same_bluetooth_sectors_as_from_files()
  {
    byte[] image = RandomBytes(0x10800);

    // The image goes in as raw bytes here, not as the hex-line text WriteFile makes, yet it must
    // flash the same sectors.
    Run(new ble_updater_manager(port, 115200, RandomBytes(400), RandomBytes(400), image));

    Assert.Equal(image.Skip(blue_nrg_firmware_file.FirmwareFirstSectorOffset), Held("bluetooth_sectors"));
  }
}

public class ble_updater_manager_error_tests
{
  [Fact]
  public void translator_and_bluetooth_images_are_refused_one_without_the_other()
  {
    Exception translator_only = Assert.Throws<Exception>(() => new ble_updater_manager("/dev/ttyUSB9", 115200, "cpu.bin", "translator.bin", null));
    Exception bluetooth_only = Assert.Throws<Exception>(() => new ble_updater_manager("/dev/ttyUSB9", 115200, "cpu.bin", null, "ble.img"));

    // Each message names the image that is missing: a translator alone draws the Bluetooth-name
    // error, and a Bluetooth image alone draws the translator one.
    Assert.Equal(localization.Instance().bluetooth_updater_no_firmware_file_name_error, translator_only.Message);
    Assert.Equal(localization.Instance().cpu_updater_no_translator_firmware_file_name_error, bluetooth_only.Message);
  }

  [Fact]
  public void a_port_that_does_not_exist_stops_the_run_with_an_exception()
  {
    string cpu = Path.GetTempFileName();
    File.WriteAllBytes(cpu, new byte[16]);

    // Construction succeeds on a path with no device; the failure is expected to come out of
    // Process.
    using (ble_updater_manager manager = new ble_updater_manager("/dev/no_such_port", 115200, cpu))
      Assert.ThrowsAny<Exception>(() => { while (manager.IsWorking) manager.Process(); });
  }
}
