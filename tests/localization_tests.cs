/*
 * Tests that each localization class takes texts from its XML locale file in the working folder,
 * keeps built-in texts for entries the file omits, and that Save writes what Load reads back. Each
 * test deletes its file and reloads in finally, so later tests see the built-in texts again.
 */
using System;
using System.IO;
using tallelor;
using Xunit;
using program_localization = rendavel.localization;
using library_localization = tallelor.localization;

/// <summary>Both locale files lie in the working folder under their settings' default names.</summary>
public class localization_tests
{
  [Fact]
  public void the_program_s_locale_file_replaces_its_texts_and_save_writes_what_load_reads()
  {
    try
    {
      File.WriteAllText("rendavel.locale.xml", "<localization><main_form_start_button>Start</main_form_start_button></localization>");
      program_localization.Load();
      Assert.Equal("Start", program_localization.Instance().main_form_start_button);
      // The file names only the start button, so the stop button keeps its built-in text.
      Assert.Equal("Стоп", program_localization.Instance().main_form_stop_button);

      program_localization.Instance().main_form_stop_button = "Stop";
      program_localization.Save(program_localization.Instance());
      program_localization.Load();
      Assert.Equal("Stop", program_localization.Instance().main_form_stop_button);
    }
    finally
    {
      File.Delete("rendavel.locale.xml");
      program_localization.Load();
    }
    // Runs after the reload in finally, proving the built-in text returns once the file is gone.
    Assert.Equal("Пуск", program_localization.Instance().main_form_start_button);
  }

  [Fact]
  public void the_library_s_locale_file_replaces_the_texts_its_updaters_show_and_save_writes_what_load_reads()
  {
    // The user-scoped setting defaults to tallelor.locale.xml.
    string file_name = tallelor.Properties.Settings.Default.lib_locale_file_name;
    try
    {
      File.WriteAllText(file_name, "<localization><invalid_baudrate_error>Wrong baud rate</invalid_baudrate_error></localization>");
      library_localization.Load();
      // Expects a baud rate of 0 to make the constructor throw a plain Exception carrying the
      // loaded text.
      Assert.Equal("Wrong baud rate", Assert.Throws<Exception>(() => new ble_updater_manager("/dev/ttyUSB9", 0, "cpu.bin")).Message);

      library_localization.Instance().invalid_baudrate_error = "Bad baud rate";
      library_localization.Save(library_localization.Instance());
      library_localization.Load();
      Assert.Equal("Bad baud rate", library_localization.Instance().invalid_baudrate_error);
    }
    finally
    {
      File.Delete(file_name);
      library_localization.Load();
    }
    Assert.Equal("Неверное значение скорости последовательного порта!", library_localization.Instance().invalid_baudrate_error);
  }
}
