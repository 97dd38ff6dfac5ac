/*
 * Drives the Settings form through its private handlers: clearing the box, toggling the unit, the
 * ID lookup that runs once eight characters are typed, and Done, which writes city.xml, deletes
 * cache.xml and launches iWeather.exe. The tests share those files in the program folder, so each
 * writes or deletes them first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static Tests.Forms;

namespace Tests
{
  public class SettingsTests
  {
    [Fact]
    public void ClearTapEmptiesTheBox()
    {
      global::Settings.Settings form = new global::Settings.Settings();
      ((TextBox)Get(form, "textBox1")).Text = "GMXX";
      Call(form, "Clear_Click", null, EventArgs.Empty);
      Assert.Equal("", Text(form, "textBox1"));
    }

    [Fact]
    public void UnitTapSwitchesBetweenCelsiusAndFahrenheit()
    {
      global::Settings.Settings form = new global::Settings.Settings();
      // A new form starts in Celsius, so one tap gives "f" and a second returns to "c".
      Call(form, "Degree_Click", null, EventArgs.Empty);
      Assert.Equal("f", Get(form, "Unit"));
      Assert.Equal("fahrenheit", Shown(form, "Degree", "celsius", "fahrenheit"));
      Call(form, "Degree_Click", null, EventArgs.Empty);
      Assert.Equal("c", Get(form, "Unit"));
      Assert.Equal("celsius", Shown(form, "Degree", "celsius", "fahrenheit"));
    }

    [Fact]
    public void DoneWithAnEmptyBoxWritesNoCityFileAndReopensTheWeatherScreen()
    {
      // Removed first so the check below proves Done wrote nothing.
      File.Delete(Path.Combine(Dir, "city.xml"));
      global::Settings.Settings form = new global::Settings.Settings();
      Call(form, "Done_Click", null, EventArgs.Empty);
      var weather = Started("iWeather.exe");
      // Stopped before asserting so a failing check does not leave the launched program running.
      Stop(weather);
      Assert.False(File.Exists(Path.Combine(Dir, "city.xml")));
      Assert.NotEmpty(weather);
    }

    [Fact]
    public void LookupOnTheEighthCharacterShowsTheCityOrAnError()
    {
      global::Settings.Settings form = new global::Settings.Settings();
      Type(form, "GMXX000");
      // Seven characters trigger no lookup, so City stays empty.
      Assert.Equal("", Text(form, "City"));
      Type(form, "GMXX0007");
      // GMXX0007 is answered by the feed as Berlin.
      Assert.Equal("Berlin", Text(form, "City"));
      Type(form, "XXXX0000");
      Assert.Equal("ERROR! Try again!", Text(form, "City"));
    }

    [Fact]
    public void DoneWithALookedUpIdWritesItAndTheUnitDropsTheCacheAndReopensTheWeatherScreen()
    {
      // A cache written first lets the check below prove Done deleted it.
      WriteCache();
      global::Settings.Settings form = new global::Settings.Settings();
      Type(form, "UKXX0085");
      Call(form, "Degree_Click", null, EventArgs.Empty);
      Call(form, "Done_Click", null, EventArgs.Empty);
      var weather = Started("iWeather.exe");
      Stop(weather);
      XmlDocument city = new XmlDocument();
      city.Load(Path.Combine(Dir, "city.xml"));
      Assert.Equal("UKXX0085", city.DocumentElement.GetAttribute("locid"));
      Assert.Equal("f", city.DocumentElement.GetAttribute("unit"));
      Assert.False(File.Exists(Path.Combine(Dir, "cache.xml")));
      Assert.NotEmpty(weather);
    }

    [Fact]
    public void DoneWithAShortenedOrNotFoundIdKeepsTheSavedCity()
    {
      // An ID cut short after a successful lookup and an ID the feed does not know must both leave
      // the saved USNY0996 in city.xml.
      foreach (string id in new[] { "UKXX00", "XXXX0000" })
      {
        WriteCity("USNY0996", "c");
        global::Settings.Settings form = new global::Settings.Settings();
        Type(form, "UKXX0085");
        Type(form, id);
        Call(form, "Done_Click", null, EventArgs.Empty);
        Stop(Started("iWeather.exe"));
        Assert.Contains("USNY0996", File.ReadAllText(Path.Combine(Dir, "city.xml")));
      }
    }

    static void Type(global::Settings.Settings form, string text)
    {
      ((TextBox)Get(form, "textBox1")).Text = text;
      // The text is set first and the key-up handler then fires with Keys.None, as if a key had
      // just been released.
      Call(form, "textBox1_KeyUp", null, new KeyEventArgs(Keys.None));
    }
  }
}
