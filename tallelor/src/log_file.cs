/*
 * Appends lines, optionally prefixed with a local timestamp, to a UTF-8 text file, creating its
 * directory if needed, and rotates the file once it grows past MaxFileSize. Every file operation
 * swallows its exceptions, so a failed open leaves sw null and Write then does nothing.
 */
using System;
using System.IO;
using System.Text;

namespace tallelor
{
  public class log_file : IDisposable
  {
    StreamWriter sw = null;
    string file_name;
    bool is_limit_file_size;
    bool is_append;

    public log_file(string file_name, bool is_limit_file_size = true, bool is_append = true)
    {
      this.file_name = file_name;
      this.is_limit_file_size = is_limit_file_size;
      this.is_append = is_append;
      OpenFile();
    }
    
    public void Dispose()
    {
      try
      {
        sw.Dispose();
      }
      catch {}
    }
    
    private void OpenFile()
    {
    	try
    	{
    		string directory_name = Path.GetDirectoryName(file_name);
    		if (!string.IsNullOrEmpty(directory_name))
    			if (!Directory.Exists(directory_name))
    				Directory.CreateDirectory(directory_name);
    		sw = new StreamWriter(file_name, is_append, Encoding.UTF8);
    		// Each line reaches the file at once, so BaseStream.Length in CheckFileSize counts it.
    		sw.AutoFlush = true;
    	}
    	catch {}
    }
    
    public void Write(string str, bool is_add_timestamp = true)
    {
      try
      {
        if (sw != null)
        {
          sw.WriteLine((is_add_timestamp ? "[" + System.DateTime.Now.ToString(@"yyyy.MM.dd HH:mm:ss.fff") + "] " : "") + str);
          if (is_limit_file_size)
            CheckFileSize();
        }
      }
      catch {}
    }
    
    public const int MaxFileSize = 10 * 1024 * 1024;
    public const int MaxFileCopyNumber = 5;
    private void CheckFileSize()
    {
      try
      {
        if (sw.BaseStream.Length > MaxFileSize)
        {
          sw.Dispose();
          // Shifts the copies up by one and drops the oldest: i = 5 deletes .5 and renames .4 to
          // .5, down to i = 2 moving .1 to .2, so at most MaxFileCopyNumber old copies remain.
          for (int i = MaxFileCopyNumber; i > 1; i--)
          {
            string src = file_name + "." + i.ToString();
            string dst = file_name + "." + (i - 1).ToString();
            if (File.Exists(src))
              File.Delete(src);
            if (File.Exists(dst))
              File.Move(dst, src);
          }
          File.Move(file_name, file_name + ".1");
          OpenFile();
        }
      }
      // A failed rotation leaves the writer closed: the file is opened again, so logging goes on.
      catch { OpenFile(); }
    }
  }
}
