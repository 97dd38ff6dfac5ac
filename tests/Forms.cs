/*
 * Lets tests drive the forms from outside: reflection reads and sets private instance fields and
 * invokes private handlers, file helpers prepare city.xml and cache.xml beside the programs, Shown
 * tells artwork apart by one pixel, and Started and Stop find and end launched programs through
 * /proc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
  /// <summary>
  /// Reaches the forms' own private fields, handlers and methods, and the files and processes
  /// they use in the folder that holds both programs.
  /// </summary>
  static class Forms
  {
    public static readonly string Dir = Path.GetDirectoryName(typeof(iWeather.MainForm).Assembly.Location);
    /// <summary>
    /// Only instance members that are not public are found; a wrong name makes GetField or
    /// GetMethod return null, so the call fails with a NullReferenceException.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    public static object Get(object form, string field) { return form.GetType().GetField(field, Private).GetValue(form); }
    public static void Set(object form, string field, object value) { form.GetType().GetField(field, Private).SetValue(form, value); }
    public static string Text(object form, string control) { return ((Control)Get(form, control)).Text; }
    public static object Call(object form, string method, params object[] args) { return form.GetType().GetMethod(method, Private).Invoke(form, args); }

    public static void Tap(object form, int x, int y)
    {
      // A left-button press at (x, y) with a null sender; the form decides by the coordinates
      // which area was tapped.
      Call(form, "BGImage_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    public static void WriteCity(string locid, string unit)
    {
      File.WriteAllText(Path.Combine(Dir, "city.xml"), "<city locid=\"" + locid + "\" unit=\"" + unit + "\" />");
    }

    /// <summary>A complete cache with values the feed never sends.</summary>
    public static void WriteCache()
    {
      // Every attribute the form reads is set, so it starts without fetching, and Cachetown marks
      // a screen filled from here.
      File.WriteAllText(Path.Combine(Dir, "cache.xml"), "<cache city=\"Cachetown\" tempnow=\"-4\" wcode=\"26\""
        + " h0=\"H: 1°\" h1=\"2°\" h2=\"3°\" h3=\"4°\" h4=\"5°\" l0=\"L: -6°\" l1=\"-7°\" l2=\"-8°\" l3=\"-9°\" l4=\"-10°\""
        + " wcode1=\"28\" wcode2=\"30\" wcode3=\"32\" wcode4=\"3200\" day1=\"DAY1\" day2=\"DAY2\" day3=\"DAY3\" day4=\"DAY4\""
        + " updated=\"Updated 01.02.03 04:05\" sunset=\"3:53 pm\" sunrise=\"8:12 am\" time=\"2026-12-13T14:05:00\" />");
    }

    /// <summary>Which of the artwork files the picture box shows.</summary>
    public static string Shown(object form, string box, params string[] art)
    {
      // Compares only the top-left pixel, so the candidate PNGs must differ there; the first match
      // wins and "none" means no candidate matched.
      Color shown = ((Bitmap)((PictureBox)Get(form, box)).Image).GetPixel(0, 0);
      foreach (string name in art)
      {
        using (Bitmap image = new Bitmap(Path.Combine(Dir, "gfx/" + name + ".png")))
        {
          if (image.GetPixel(0, 0) == shown) return name;
        }
      }
      return "none";
    }

    public static void DeleteCache() { File.Delete(Path.Combine(Dir, "cache.xml")); }

    /// <summary>Ids of the running processes that were started from exe in this folder.</summary>
    public static List<int> Started(string exe)
    {
      List<int> ids = new List<int>();
      // Polls up to 50 rounds 100 ms apart, about five seconds, and stops after the first round
      // that finds a match.
      for (int i = 0; i < 50 && ids.Count == 0; i++)
      {
        foreach (string proc in Directory.GetDirectories("/proc"))
        {
          try
          {
            // Entries whose name is not a number or whose cmdline can't be read throw and are
            // skipped by the catch.
            if (File.ReadAllText(proc + "/cmdline").Contains(Path.Combine(Dir, exe))) ids.Add(Int32.Parse(Path.GetFileName(proc)));
          }
          catch (Exception) { }
        }
        if (ids.Count == 0) Thread.Sleep(100);
      }
      return ids;
    }

    public static void Stop(List<int> ids)
    {
      foreach (int id in ids)
      {
        // A process that has already exited is ignored.
        try { System.Diagnostics.Process.GetProcessById(id).Kill(); } catch (Exception) { }
      }
    }
  }
}
