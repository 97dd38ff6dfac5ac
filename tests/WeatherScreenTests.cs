/*
 * Builds MainForm over a prepared city.xml and either a complete cache or none, then reads its
 * private labels and fields. Without a cache the form fetches from the feed, whose answer for
 * GMXX0007 is Berlin at 3 °C; taps at fixed coordinates trigger refresh and settings, and the
 * background test paints the form into a bitmap.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using iWeather;
using Xunit;
using static Tests.Forms;

namespace Tests
{
  public class WeatherScreenTests
  {
    /// <summary>
    /// Every label the battery test compares between the form that wrote the cache and the one that
    /// read it.
    /// </summary>
    static readonly string[] Labels = { "City", "TempNow", "High0", "High1", "High2", "High3", "High4",
      "Low0", "Low1", "Low2", "Low3", "Low4", "Day1", "Day2", "Day3", "Day4", "Updated" };

    [Fact]
    public void StartsFromACompleteCacheWithoutFetching()
    {
      WriteCity("GMXX0007", "c");
      WriteCache();
      MainForm form = new MainForm();
      // These values come only from the cache, so no fetch took place.
      Assert.Equal("Cachetown", Text(form, "City"));
      Assert.Equal("-4", Text(form, "TempNow"));
      Assert.Equal("H: 1°", Text(form, "High0"));
      Assert.Equal("-10°", Text(form, "Low4"));
      Assert.Equal("DAY4", Text(form, "Day4"));
      Assert.Equal("Updated 01.02.03 04:05", Text(form, "Updated"));
    }

    [Fact]
    public void StartsWithoutACacheFromTheFeed()
    {
      WriteCity("GMXX0007", "c");
      DeleteCache();
      MainForm form = new MainForm();
      Assert.Equal("Berlin", Text(form, "City"));
      Assert.Equal("3", Text(form, "TempNow"));
      Assert.Equal("H: 4°", Text(form, "High0"));
      Assert.Equal("L: 0°", Text(form, "Low0"));
      string[] highs = { "5°", "6°", "7°", "8°" };
      string[] lows = { "1°", "2°", "-1°", "-2°" };
      for (int i = 1; i <= 4; i++)
      {
        Assert.Equal(highs[i - 1], Text(form, "High" + i));
        Assert.Equal(lows[i - 1], Text(form, "Low" + i));
        // Day i is expected as the uppercased full English weekday name, i days after today.
        Assert.Equal(DateTime.Today.AddDays(i).ToString("dddd", CultureInfo.InvariantCulture).ToUpper(), Text(form, "Day" + i));
      }
      Assert.StartsWith("Updated ", Text(form, "Updated"));
    }

    [Fact]
    public void RefreshTapFetchesAgain()
    {
      WriteCity("GMXX0007", "c");
      WriteCache();
      MainForm form = new MainForm();
      // (100, 50) lies in the refresh area.
      Tap(form, 100, 50);
      Assert.Equal("Berlin", Text(form, "City"));
      Assert.Equal("3", Text(form, "TempNow"));
      // An ID the feed does not know leaves the cached forecast on the screen.
      WriteCity("XXXX0000", "c");
      // The new form starts again from the Cachetown cache, so the fetch above left cache.xml as
      // written.
      form = new MainForm();
      Tap(form, 100, 50);
      Assert.Equal("Cachetown", Text(form, "City"));
    }

    [Fact]
    public void FahrenheitUnitBringsTemperaturesInFahrenheit()
    {
      WriteCity("GMXX0007", "f");
      DeleteCache();
      MainForm form = new MainForm();
      // 3 °C times 9/5 plus 32 is 37.4, rounded to 37; 4 °C gives 39.2, so 39, and 0 °C gives 32.
      Assert.Equal("37", Text(form, "TempNow"));
      Assert.Equal("H: 39°", Text(form, "High0"));
      Assert.Equal("L: 32°", Text(form, "Low0"));
    }

    [Fact]
    public void BatteryTapWritesTheCacheThatTheNextStartReads()
    {
      WriteCity("GMXX0007", "c");
      WriteCache();
      MainForm first = new MainForm();
      // Deleted so the file the next form reads can only come from Battery_Click.
      DeleteCache();
      Call(first, "Battery_Click", null, EventArgs.Empty);
      MainForm next = new MainForm();
      foreach (string label in Labels) Assert.Equal(Text(first, label), Text(next, label));
      // The feed time in lTime also survives the round trip.
      Assert.Equal(Get(first, "lTime"), Get(next, "lTime"));
    }

    [Fact]
    public void SettingsTapWritesTheCacheAndStartsSettings()
    {
      WriteCity("GMXX0007", "c");
      WriteCache();
      MainForm form = new MainForm();
      DeleteCache();
      // (210, 280) lies in the settings area; the cache deleted above must exist again afterwards.
      Tap(form, 210, 280);
      var settings = Started("Settings.exe");
      Stop(settings);
      Assert.True(File.Exists(Path.Combine(Dir, "cache.xml")));
      Assert.NotEmpty(settings);
    }

    [Fact]
    public void NightArtworkAtOrBeforeSunriseAndAtOrAfterSunsetDayArtworkBetween()
    {
      WriteCity("GMXX0007", "c");
      WriteCache();
      MainForm form = new MainForm();
      DateTime sunrise = (DateTime)Get(form, "lSunrise");
      DateTime sunset = (DateTime)Get(form, "lSunset");
      // Sunrise and sunset themselves count as night; one minute inside them is day.
      Assert.Equal("BG_night", Background(form, sunrise));
      Assert.Equal("BG_day", Background(form, sunrise.AddMinutes(1)));
      Assert.Equal("BG_day", Background(form, sunset.AddMinutes(-1)));
      Assert.Equal("BG_night", Background(form, sunset));
    }

    /// <summary>Loads the artwork for the feed time and tells which background the screen paints.</summary>
    static string Background(MainForm form, DateTime time)
    {
      Set(form, "lTime", time);
      // Reloads the artwork for the time just set before painting.
      Call(form, "LadePNG");
      using (Bitmap screen = new Bitmap(240, 320))
      using (Graphics g = Graphics.FromImage(screen))
      {
        Call(form, "BGImage_Paint", null, new PaintEventArgs(g, new Rectangle(0, 0, 240, 320)));
        foreach (string name in new[] { "BG_day", "BG_night" })
        {
          using (Bitmap art = new Bitmap(Path.Combine(Dir, "gfx/" + name + ".png")))
          {
            // Only ARGB values are compared at one pixel, so the two backgrounds must differ
            // there; "neither" means the paint matched none.
            if (art.GetPixel(5, 5).ToArgb() == screen.GetPixel(5, 5).ToArgb()) return name;
          }
        }
      }
      return "neither";
    }
  }
}
