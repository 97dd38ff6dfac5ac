/*
 * Shows a full-screen weather forecast on a 240 by 320 form. The location id and unit come from
 * city.xml, and the forecast comes from a weather RSS feed or, at start, from cache.xml. Fetched
 * values land in label texts and string fields, which WriteCache saves and ReadCache restores
 * verbatim. LadePNG loads the icon files those fields name, and BGImage_Paint composes the images
 * and labels through a back buffer. Two timers keep the top-bar clock, operator name, signal and
 * battery icons current from the registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;

namespace iWeather
{
	/// <summary>
	/// Main Form.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Off-screen bitmap sized to the client area; LadePNG recreates it, and BGImage_Paint
		/// draws every image into it before copying it to the screen in one call.
		/// </summary>
		protected Bitmap backBuffer;
		/// <summary>
		/// Large icon for the current condition, chosen by wCode and by day or night;
		/// imagingResource holds the matching day or night background.
		/// </summary>
		protected IImage imagingImage;
		/// <summary>
		/// Small icons for forecast days one to four, loaded from file names built from wCode1 to
		/// wCode4.
		/// </summary>
		protected IImage wPic1;
		protected IImage wPic2;
		protected IImage wPic3;
		protected IImage wPic4;
		protected IImage infoPic;
		protected IImage yahooPic;
		protected IImage imagingResource;
		protected string LocID;
		protected string Unit;
		/// <summary>
		/// Condition codes are kept as text because they are only used as parts of icon file names;
		/// wCode is the current condition and wCode1 to wCode4 the next four days.
		/// </summary>
		protected string wCode = null;
		protected string localeDate;
		protected string sunrise;
		protected string sunset;
		protected string wCode1 = null;
		protected string wCode2 = null;
		protected string wCode3 = null;
		protected string wCode4 = null;
		/// <summary>
		/// The feed's observation time plus sunrise and sunset, all parsed from time-only strings;
		/// LadePNG compares them to choose day or night art.
		/// </summary>
		private DateTime lTime;
		private DateTime lSunset;
		private DateTime lSunrise;
		private System.Windows.Forms.Label City;
		private System.Windows.Forms.Label TempNow;
		private System.Windows.Forms.Label Updated;
		private System.Windows.Forms.Label Day1;
		private System.Windows.Forms.Label Day2;
		private System.Windows.Forms.Label Day3;
		private System.Windows.Forms.Label Day4;
		private System.Windows.Forms.Label Degree;
		private System.Windows.Forms.PictureBox Battery;
		private System.Windows.Forms.Label Zeit;
		private System.Windows.Forms.Label OpName;
		private System.Windows.Forms.Timer tmrMin;
		private System.Windows.Forms.PictureBox BGImage;
		private System.Windows.Forms.Label High1;
		private System.Windows.Forms.Label High2;
		private System.Windows.Forms.Label High3;
		private System.Windows.Forms.Label High4;
		private System.Windows.Forms.Label Low1;
		private System.Windows.Forms.Label Low2;
		private System.Windows.Forms.Label Low3;
		private System.Windows.Forms.Label Low4;
		private System.Windows.Forms.Label High0;
		private System.Windows.Forms.Label Low0;
		private System.Windows.Forms.Timer tmrTopBar;
		private System.Windows.Forms.PictureBox Signal;
		private System.Windows.Forms.PictureBox BattIns;
		private System.Windows.Forms.Label Copyright;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Order matters: ReadLoc must set LocID and Unit before any fetch, data must be loaded
		/// before LadePNG builds file names from codes and times, and Paint is hooked only after
		/// the buffer and images exist. If the cache cannot be read for any reason, a live fetch
		/// replaces it; if that fetch throws too, or city.xml cannot be read, the exception leaves
		/// the constructor.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ReadLoc();
			try
			{
				ReadCache();
			}
			catch (System.Exception)
			{
				GetWetter();
			}
			LadePNG();
			BGImage.Paint += new System.Windows.Forms.PaintEventHandler(this.BGImage_Paint);
			GetTime();
			GetOpName();
			GetSignal();
			GetBattery();
		}

		/// <summary>
		/// Hit tests use BGImage coordinates, which equal the form's since the box sits at 0,0. The
		/// areas are disjoint: the first spans x 202 to 223 and y 269 to 290, the second x 64 to
		/// 263 and y 17 to 160 around the large icon.
		/// </summary>
		private void BGImage_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Rectangle button = new Rectangle(202,269,22,22);
			Rectangle refresh = new Rectangle(64,17,200,144);
			if (button.Contains(e.X,e.Y))
			{
				// The cache is written before the form closes so the next start can show this
				// forecast without a fetch; both timers are stopped so no tick runs while closing.
				WriteCache();
				OpenSettings();
				tmrMin.Enabled = false;
				tmrTopBar.Enabled = false;
				this.Close();
			}
			if (refresh.Contains(e.X,e.Y))
			{
				// Offline, or when the feed lacks a node, the last forecast stays on the screen
				// with its old Updated time.
				try
				{
					// The steps go in this order because LadePNG needs the new codes and times,
					// and Refresh repaints with the new images. If GetWetter throws partway,
					// labels it already changed keep their new text, while the icons stay as
					// before.
					GetWetter();
					LadePNG();
					BGImage.Refresh();
				}
				catch (System.Exception)
				{
				}
			}
		}

		private void OpenSettings()
		{
			// Settings.exe is looked up beside this program's assembly; the started process is not
			// waited for.
			Process process = new Process();
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			process.StartInfo.FileName = path + "/Settings.exe";
			process.Start();
		}
		
		/// <summary>
		/// Layers are drawn in order, so later ones cover earlier ones: background, large icon,
		/// four forecast icons, then two small images at the bottom. Each image draws through its
		/// own device context, released before the next GetHdc, because the Graphics cannot be used
		/// while a handle is held.
		/// </summary>
		private void BGImage_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (backBuffer != null) 
			{
				System.Drawing.Graphics grx = System.Drawing.Graphics.FromImage(backBuffer);
				try 
				{
					grx.Clear(this.BackColor);
					System.IntPtr hdc = grx.GetHdc();
					Rectangle rect = new Rectangle(0, 0, 240, 320);
					imagingResource.Draw(hdc, ref rect, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc);

					IntPtr hdc1 = grx.GetHdc();
					Rectangle rect1 = new Rectangle(64,17,264,161);
					imagingImage.Draw(hdc1, ref rect1, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc1);

					IntPtr hdc2 = grx.GetHdc();
					Rectangle rect2 = new Rectangle(98,146,147,173);
					wPic1.Draw(hdc2, ref rect2, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc2); 

					IntPtr hdc3 = grx.GetHdc();
					Rectangle rect3 = new Rectangle(98,176,147,203);
					wPic2.Draw(hdc3, ref rect3, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc3); 

					IntPtr hdc4 = grx.GetHdc();
					Rectangle rect4 = new Rectangle(98,208,147,235);
					wPic3.Draw(hdc4, ref rect4, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc4); 

					IntPtr hdc5 = grx.GetHdc();
					Rectangle rect5 = new Rectangle(98,240,147,267);
					wPic4.Draw(hdc5, ref rect5, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc5); 

					IntPtr hdc8 = grx.GetHdc();
					Rectangle rect8 = new Rectangle(20,273,43,287);
					yahooPic.Draw(hdc8, ref rect8, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc8); 

					IntPtr hdc9 = grx.GetHdc();
					Rectangle rect9 = new Rectangle(206,273,220,287);
					infoPic.Draw(hdc9, ref rect9, System.IntPtr.Zero);
					grx.ReleaseHdc(hdc9); 
				} 
				finally 
				{
					if (grx != null) grx.Dispose();
				}
 				// The finished buffer goes to the screen in a single DrawImage, and the labels
 				// below are then drawn straight on top of it.
 				e.Graphics.DrawImage(backBuffer, 0, 0);
			} 
			else e.Graphics.Clear(this.BackColor);

			// Labels are painted by hand because DrawLabel hides each control, so the text sits
			// over the images instead of in its own box. Zeit and OpName are not drawn here and
			// stay visible as ordinary controls.
			DrawLabel(City, BGImage, e.Graphics);
			DrawLabel(TempNow, BGImage, e.Graphics);
			DrawLabel(Degree, BGImage, e.Graphics);
			DrawLabel(Updated, BGImage, e.Graphics);

			DrawLabel(Day1, BGImage, e.Graphics);
			DrawLabel(Day2, BGImage, e.Graphics);
			DrawLabel(Day3, BGImage, e.Graphics);
			DrawLabel(Day4, BGImage, e.Graphics);
		
			DrawLabel(High0, BGImage, e.Graphics);
			DrawLabel(High1, BGImage, e.Graphics);
			DrawLabel(High2, BGImage, e.Graphics);
			DrawLabel(High3, BGImage, e.Graphics);
			DrawLabel(High4, BGImage, e.Graphics);

			DrawLabel(Low0, BGImage, e.Graphics);
			DrawLabel(Low1, BGImage, e.Graphics);
			DrawLabel(Low2, BGImage, e.Graphics);
			DrawLabel(Low3, BGImage, e.Graphics);
			DrawLabel(Low4, BGImage, e.Graphics);

			DrawLabel(Copyright, BGImage, e.Graphics);
		}

		/// <summary>
		/// Draws a label's text on the picture box's Graphics at the label's place, shifted from
		/// form to box coordinates by the box's location. Only TopLeft, TopCenter and TopRight are
		/// handled; a label with any other alignment is hidden and nothing is drawn for it.
		/// </summary>
		void DrawLabel(System.Windows.Forms.Label label, System.Windows.Forms.PictureBox target, System.Drawing.Graphics grx)
		{
			label.Visible = false;
			System.Drawing.Rectangle bounds = label.Bounds;
			bounds.X -= target.Location.X;
			bounds.Y -= target.Location.Y;
			System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(label.ForeColor);

			if (label.TextAlign == System.Drawing.ContentAlignment.TopLeft)
			{
				grx.DrawString(label.Text, label.Font, brush, bounds);
			} 
			else if (label.TextAlign == System.Drawing.ContentAlignment.TopCenter) 
			{
				// Centre: label left plus half its width minus half the measured text width. For
				// Updated at x 64, width 111, and text 90 wide, the text starts at 64 + 55 - 45 =
				// 74.
				System.Drawing.SizeF size = grx.MeasureString(label.Text, label.Font);
				int txtLeft = bounds.X + label.Width / 2 - (int)size.Width / 2;
				System.Drawing.Rectangle stringBounds = new System.Drawing.Rectangle(txtLeft, 
					bounds.Top,
					(int)size.Width,
					(int)size.Height);
				grx.DrawString(label.Text, label.Font, brush, stringBounds);
			} 
			else if (label.TextAlign == System.Drawing.ContentAlignment.TopRight) 
			{
				// Right: the text ends at the label's right edge. TempNow spans x 162 to 210, so a
				// text 40 wide starts at 170.
				System.Drawing.SizeF size = grx.MeasureString(label.Text, label.Font);
				int txtLeft = bounds.Right - (int)size.Width;
				System.Drawing.Rectangle stringBounds = new System.Drawing.Rectangle(txtLeft, 
					bounds.Top,
					(int)size.Width,
					(int)size.Height);
				grx.DrawString(label.Text, label.Font, brush, stringBounds);
			}
			brush.Dispose();
		}

		/// <summary>
		/// Shared by the Battery and BattIns click events: saves the cache and closes the form
		/// without starting the settings program.
		/// </summary>
		private void Battery_Click(object sender, System.EventArgs e)
		{
			WriteCache();
			tmrMin.Enabled = false;
			this.Close();
		}


		/// <summary>
		/// Fetches the feed for LocID in Unit and fills labels, sunrise, sunset, the wCode fields
		/// and lTime. A missing node or attribute raises NullReferenceException at the line that
		/// reads it, and labels set before that line keep their new text.
		/// </summary>
		private void GetWetter()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load("http://weather.yahooapis.com/forecastrss?p=" + LocID + "&u=" + Unit + "&d");
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("yweather", "http://xml.weather.yahoo.com/ns/rss/1.0"); // setting attribute from another XML-NameSpace
			XmlNode location = doc.SelectSingleNode("//rss/channel/yweather:location", ns);
			City.Text = location.Attributes["city"].InnerText;
			XmlNode astronomy = doc.SelectSingleNode("//rss/channel/yweather:astronomy", ns);
			sunrise = astronomy.Attributes["sunrise"].InnerText;
			sunset = astronomy.Attributes["sunset"].InnerText;
			XmlNode condition = doc.SelectSingleNode("//rss/channel/item/yweather:condition", ns);
			wCode = condition.Attributes["code"].InnerText;
			TempNow.Text = condition.Attributes["temp"].InnerText;
			localeDate = condition.Attributes["date"].InnerText;
			// Forecast nodes fill the five-slot arrays in document order; slot 0 is taken as today
			// and slots 1 to 4 as the following days. A sixth node throws
			// IndexOutOfRangeException, and fewer than five leave null slots, shown as a bare
			// degree sign.
			XmlNodeList nodeList = doc.SelectNodes("//rss/channel/item/yweather:forecast", ns);
			string[] forecast_day = new string[5];
			string[] forecast_low = new string[5];
			string[] forecast_high = new string[5];
			string[] forecast_code = new string[5];
			int i = 0;
			foreach(XmlNode forecastNode in nodeList)
			{
				forecast_day[i] = forecastNode.Attributes["day"].InnerText;
				forecast_low[i] = forecastNode.Attributes["low"].InnerText;
				forecast_high[i] = forecastNode.Attributes["high"].InnerText;
				forecast_code[i] = forecastNode.Attributes["code"].InnerText;
				i++;
			}
			// The clock time is cut out of the condition date: the first 17 characters are
			// dropped, then the last four. For a date of the form Ddd, dd Mmm yyyy h:mm tt ZZZ,
			// 9:50 pm remains and is uppercased to 9:50 PM. A date string shorter than 21
			// characters throws here.
			string lDate = localeDate.Substring(17);
			lDate = lDate.Substring(0, lDate.Length - 4);
			lDate = lDate.ToUpper();
			// All three parses read time-only text, so each gets the device's current date, which
			// keeps the comparison in LadePNG within one day.
			lTime = DateTime.Parse(lDate);
			lSunset = DateTime.Parse(sunset);
			lSunrise = DateTime.Parse(sunrise);
			// Only today's entry carries the H: and L: prefixes; the cache saves these texts
			// whole, so ReadCache restores them without adding prefixes again.
			Low0.Text = "L: " + forecast_low[0] + "°";
			Low1.Text = forecast_low[1] + "°";
			Low2.Text = forecast_low[2] + "°";
			Low3.Text = forecast_low[3] + "°";
			Low4.Text = forecast_low[4] + "°";
			High0.Text = "H: " + forecast_high[0] + "°";
			High1.Text = forecast_high[1] + "°";
			High2.Text = forecast_high[2] + "°";
			High3.Text = forecast_high[3] + "°";
			High4.Text = forecast_high[4] + "°";
			wCode1 = forecast_code[1];
			wCode2 = forecast_code[2];
			wCode3 = forecast_code[3];
			wCode4 = forecast_code[4];
			// Weekday names come from the device's date, not from the feed's day attribute, in
			// invariant English and uppercased: on a Monday the four labels read TUESDAY to
			// FRIDAY.
			DateTime Now = DateTime.Today.AddDays(1);
			string Day = Now.ToString("dddd", CultureInfo.InvariantCulture);
			Day = Day.ToUpper();
			Day1.Text = Day;
			Now = DateTime.Today.AddDays(2);
			Day = Now.ToString("dddd", CultureInfo.InvariantCulture);
			Day = Day.ToUpper();
			Day2.Text = Day;
			Now = DateTime.Today.AddDays(3);
			Day = Now.ToString("dddd", CultureInfo.InvariantCulture);
			Day = Day.ToUpper();
			Day3.Text = Day;
			Now = DateTime.Today.AddDays(4);
			Day = Now.ToString("dddd", CultureInfo.InvariantCulture);
			Day = Day.ToUpper();
			Day4.Text = Day;
			// The Updated stamp is the device's clock at fetch time, written as
			// day.month.two-digit-year hours:minutes.
			DateTime Last = DateTime.Now;
			Updated.Refresh();
			string s = Last.ToString("dd.MM.yy HH:mm", CultureInfo.InvariantCulture);
			Updated.Text = "Updated " + s;
		}

		/// <summary>
		/// A missing Phone key leaves the label as it was; a missing value shows No Service.
		/// </summary>
		private void GetOpName()
		{
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
			string operatorName = null;
			rk = rk.OpenSubKey(@"SYSTEM\State\Phone");
			if (rk != null)
			{
				operatorName = rk.GetValue("Current Operator Name", "No Service").ToString();
				rk.Close();
				OpName.Text = operatorName;
			}
		}

		/// <summary>
		/// Picks battery art from ACPowerOn: 1 shows the charging image and hides the fill bar, 0
		/// shows the shell with a fill bar sized by GetBatteryFuel, and any other value changes
		/// nothing. Fresh bitmaps are loaded on every tick even when the state is unchanged.
		/// </summary>
		private void GetBattery()
		{
			//Main 5.308.416 für 100%
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			rk = rk.OpenSubKey(@"ControlPanel\Backlight");
			if (rk != null)
			{
				string charging = rk.GetValue("ACPowerOn", "0").ToString();
				Image oldBattery = Battery.Image;
				Image oldInside = BattIns.Image;
				if (charging == "1") 
				{
					Battery.Image = new Bitmap(path + "/gfx/batteryCharge.png");
					BattIns.Visible = false;
					Battery.Refresh();
				}
				if (charging == "0")
				{
					Battery.Image = new Bitmap(path + "/gfx/batteryBG.png");
					BattIns.Image = new Bitmap(path + "/gfx/batteryInside.png");
					BattIns.Visible = true;
					GetBatteryFuel();
				}
				// The images replaced on this tick are released.
				if (oldBattery != null && oldBattery != Battery.Image) oldBattery.Dispose();
				if (oldInside != null && oldInside != BattIns.Image) oldInside.Dispose();
			}
			if (rk != null) rk.Close();
		}

		private void GetBatteryFuel()
		{
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
			rk = rk.OpenSubKey(@"System\State\Battery");
			if (rk != null)
			{
				string batteryFuel = rk.GetValue("Main", "5308416").ToString();
				int fuel = Int32.Parse(batteryFuel);
				// Integer scaling to a bar at most 15 pixels wide: a reading of 2654208 gives
				// 39813120 / 5308416 = 7, truncated from 7.5. When the value is missing, the
				// default gives the full 15.
				BattIns.Width = (fuel * 15) / 5308416;
				BattIns.Refresh();
			}
			if (rk != null) rk.Close();
		}

		private void GetSignal()
		{
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			rk = rk.OpenSubKey(@"SYSTEM\State\Phone");
			if (rk != null)
			{
				string strengthText = rk.GetValue("Signal Strength", "0").ToString();
				rk.Close();
				int strength = Int32.Parse(strengthText);
				Image oldSignal = Signal.Image;
				// Strength buckets: 0 shows signal0, 1 to 20 signal1, 21 to 40 signal2, 41 to 60
				// signal3, 61 to 80 signal4 and above 80 signal5; 45 selects signal3. A negative
				// value matches no bucket and keeps the old image. A non-numeric value makes
				// Int32.Parse throw.
				if (strength == 0) Signal.Image = new Bitmap(path + "/gfx/signal0.png");
				if (strength > 0 && strength < 21) Signal.Image = new Bitmap(path + "/gfx/signal1.png");
				if (strength > 20 && strength < 41) Signal.Image = new Bitmap(path + "/gfx/signal2.png");
				if (strength > 40 && strength < 61) Signal.Image = new Bitmap(path + "/gfx/signal3.png");
				if (strength > 60 && strength < 81) Signal.Image = new Bitmap(path + "/gfx/signal4.png");
				if (strength > 80) Signal.Image = new Bitmap(path + "/gfx/signal5.png");
				if (oldSignal != null && oldSignal != Signal.Image) oldSignal.Dispose();
				Signal.Refresh();
			}
		}

		private void GetTime()
		{
			DateTime Now = DateTime.Now;
			string s = Now.ToString("HH:mm", CultureInfo.InvariantCulture);
			Zeit.Text = s;
		}
		
		/// <summary>
		/// tmrMin fires every 6000 ms, so the shown minute lags the real one by at most six
		/// seconds.
		/// </summary>
		private void tmrMin_Tick(object sender, System.EventArgs e)
		{
			GetTime();
		}

		private void tmrTopBar_Tick(object sender, System.EventArgs e)
		{
			GetOpName();
			GetSignal();
			GetBattery();
		}

		/// <summary>
		/// Every node named city sets LocID and Unit, so the last one read wins. The element must
		/// be self-closing: on a separate end tag, GetAttribute returns null and ToString throws.
		/// </summary>
		private void ReadLoc ()
		{
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			XmlTextReader r = new XmlTextReader(path + "/" + "city.xml");
			while(r.Read())
			{
				if(r.Name == "city")
				{
					LocID = r.GetAttribute("locid").ToString();
					Unit = r.GetAttribute("unit").ToString();
				}
			}
			r.Close();
		}

		/// <summary>
		/// Restores the state WriteCache saved, using the same attribute names; label texts come
		/// back exactly as stored. The time is parsed with the current culture, as it was written,
		/// so it reads back only under the same culture.
		/// </summary>
		private void ReadCache()
		{
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			XmlTextReader r = new XmlTextReader(path + "/" + "cache.xml");
			// The reader is closed even when a missing attribute throws, so WriteCache can replace
			// the file.
			try
			{
				while(r.Read())
				{
					if(r.Name == "cache")
					{
						City.Text = r.GetAttribute("city").ToString();
						TempNow.Text = r.GetAttribute("tempnow").ToString();
						wCode = r.GetAttribute("wcode").ToString();
						High0.Text = r.GetAttribute("h0").ToString();
						High1.Text = r.GetAttribute("h1").ToString();
						High2.Text = r.GetAttribute("h2").ToString();
						High3.Text = r.GetAttribute("h3").ToString();
						High4.Text = r.GetAttribute("h4").ToString();
						Low0.Text = r.GetAttribute("l0").ToString();
						Low1.Text = r.GetAttribute("l1").ToString();
						Low2.Text = r.GetAttribute("l2").ToString();
						Low3.Text = r.GetAttribute("l3").ToString();
						Low4.Text = r.GetAttribute("l4").ToString();
						wCode1 = r.GetAttribute("wcode1").ToString();
						wCode2 = r.GetAttribute("wcode2").ToString();
						wCode3 = r.GetAttribute("wcode3").ToString();
						wCode4 = r.GetAttribute("wcode4").ToString();
						Day1.Text = r.GetAttribute("day1").ToString();
						Day2.Text = r.GetAttribute("day2").ToString();
						Day3.Text = r.GetAttribute("day3").ToString();
						Day4.Text = r.GetAttribute("day4").ToString();
						Updated.Text = r.GetAttribute("updated").ToString();
						sunset = r.GetAttribute("sunset").ToString();
						sunrise = r.GetAttribute("sunrise").ToString();
						string time = r.GetAttribute("time").ToString();
						lTime = DateTime.Parse(time);
						lSunset = DateTime.Parse(sunset);
						lSunrise = DateTime.Parse(sunrise);
					}
				}
			}
			finally
			{
				r.Close();
			}
		}

		/// <summary>
		/// Recreates cache.xml from the current labels and fields; File.Delete does not throw when
		/// the file is absent. An element with attributes only is closed as a self-closing tag,
		/// which ReadCache relies on because its loop would throw on an end tag.
		/// </summary>
		private void WriteCache()
		{
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			System.IO.File.Delete(path+"/"+"cache.xml");
			XmlTextWriter w = new XmlTextWriter(path + "/" + "cache.xml", System.Text.Encoding.UTF8);
			w.Formatting = Formatting.Indented;
			w.WriteStartDocument(false);
			w.WriteStartElement("cache");
			w.WriteAttributeString("city", City.Text);
			w.WriteAttributeString("tempnow", TempNow.Text);
			w.WriteAttributeString("wcode", wCode);
			w.WriteAttributeString("h0", High0.Text);
			w.WriteAttributeString("h1", High1.Text);
			w.WriteAttributeString("h2", High2.Text);
			w.WriteAttributeString("h3", High3.Text);
			w.WriteAttributeString("h4", High4.Text);
			w.WriteAttributeString("l0", Low0.Text);
			w.WriteAttributeString("l1", Low1.Text);
			w.WriteAttributeString("l2", Low2.Text);
			w.WriteAttributeString("l3", Low3.Text);
			w.WriteAttributeString("l4", Low4.Text);
			w.WriteAttributeString("wcode1", wCode1);
			w.WriteAttributeString("wcode2", wCode2);
			w.WriteAttributeString("wcode3", wCode3);
			w.WriteAttributeString("wcode4", wCode4);
			w.WriteAttributeString("day1", Day1.Text);
			w.WriteAttributeString("day2", Day2.Text);
			w.WriteAttributeString("day3", Day3.Text);
			w.WriteAttributeString("day4", Day4.Text);
			w.WriteAttributeString("updated", Updated.Text);
			w.WriteAttributeString("sunset", sunset);
			w.WriteAttributeString("sunrise", sunrise);
			w.WriteAttributeString("time", lTime.ToString());
			w.WriteEndElement();
			w.Flush();
			w.Close();
		}

		/// <summary>
		/// Runs at start and after each successful fetch, because the file names and the day or
		/// night choice depend on wCode, wCode1 to wCode4 and the parsed times.
		/// </summary>
		private void LadePNG()
		{
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// A new back buffer matching the client area is made on every load. The previous one
			// is released.
			if (backBuffer != null) backBuffer.Dispose();
			backBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height , System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			IImagingFactory fact = new ImagingFactory();
			fact.CreateImageFromFile(path + "/gfx/yahoo.png", out yahooPic);
			fact.CreateImageFromFile(path + "/gfx/info.png", out infoPic);
			int sunriseCompare = DateTime.Compare(lTime, lSunrise);
			int sunsetCompare = DateTime.Compare(lTime, lSunset);
			
			// Night when the observation time is at or before sunrise or at or after sunset: 06:30
			// against a 07:12 sunrise compares negative and picks night art.
			if (sunriseCompare <= 0 || sunsetCompare >= 0)
			{
				fact.CreateImageFromFile(path + "/gfx/icons/bigNight/" + wCode + "n.png", out imagingImage);
				fact.CreateImageFromFile(path + "/gfx/BG_night.png", out imagingResource);
			} 
			else 
			{
				fact.CreateImageFromFile(path + "/gfx/icons/bigDay/" + wCode + "d.png", out imagingImage);
				fact.CreateImageFromFile(path + "/gfx/BG_day.png", out imagingResource);
			}

			// Small forecast icons are named by condition code plus s, and the large ones above by
			// code plus n or d.
			fact.CreateImageFromFile(path + "/gfx/icons/small/" + wCode1 + "s.png", out wPic1);
			fact.CreateImageFromFile(path + "/gfx/icons/small/" + wCode2 + "s.png", out wPic2);
			fact.CreateImageFromFile(path + "/gfx/icons/small/" + wCode3 + "s.png", out wPic3);
			fact.CreateImageFromFile(path + "/gfx/icons/small/" + wCode4 + "s.png", out wPic4);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.City = new System.Windows.Forms.Label();
			this.TempNow = new System.Windows.Forms.Label();
			this.Updated = new System.Windows.Forms.Label();
			this.Day1 = new System.Windows.Forms.Label();
			this.Day2 = new System.Windows.Forms.Label();
			this.Day3 = new System.Windows.Forms.Label();
			this.Day4 = new System.Windows.Forms.Label();
			this.Degree = new System.Windows.Forms.Label();
			this.Battery = new System.Windows.Forms.PictureBox();
			this.Zeit = new System.Windows.Forms.Label();
			this.OpName = new System.Windows.Forms.Label();
			this.tmrMin = new System.Windows.Forms.Timer();
			this.BGImage = new System.Windows.Forms.PictureBox();
			this.High1 = new System.Windows.Forms.Label();
			this.High2 = new System.Windows.Forms.Label();
			this.High3 = new System.Windows.Forms.Label();
			this.High4 = new System.Windows.Forms.Label();
			this.Low1 = new System.Windows.Forms.Label();
			this.Low2 = new System.Windows.Forms.Label();
			this.Low3 = new System.Windows.Forms.Label();
			this.Low4 = new System.Windows.Forms.Label();
			this.High0 = new System.Windows.Forms.Label();
			this.Low0 = new System.Windows.Forms.Label();
			this.tmrTopBar = new System.Windows.Forms.Timer();
			this.Signal = new System.Windows.Forms.PictureBox();
			this.BattIns = new System.Windows.Forms.PictureBox();
			this.Copyright = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// City
			// 
			this.City.BackColor = System.Drawing.Color.Black;
			this.City.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.City.ForeColor = System.Drawing.Color.White;
			this.City.Location = new System.Drawing.Point(20, 104);
			this.City.Name = "City";
			this.City.Size = new System.Drawing.Size(136, 20);
			this.City.Text = "City";
			// 
			// TempNow
			// 
			this.TempNow.Font = new System.Drawing.Font("Tahoma", 40F, System.Drawing.FontStyle.Regular);
			this.TempNow.ForeColor = System.Drawing.Color.White;
			this.TempNow.Location = new System.Drawing.Point(162, 82);
			this.TempNow.Name = "TempNow";
			this.TempNow.Size = new System.Drawing.Size(48, 56);
			this.TempNow.Text = "--";
			this.TempNow.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// Updated
			// 
			this.Updated.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.Updated.ForeColor = System.Drawing.Color.White;
			this.Updated.Location = new System.Drawing.Point(64, 276);
			this.Updated.Name = "Updated";
			this.Updated.Size = new System.Drawing.Size(111, 12);
			this.Updated.Text = "Updated";
			this.Updated.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// Day1
			// 
			this.Day1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.Day1.ForeColor = System.Drawing.Color.White;
			this.Day1.Location = new System.Drawing.Point(20, 150);
			this.Day1.Name = "Day1";
			this.Day1.Size = new System.Drawing.Size(86, 16);
			this.Day1.Text = "Day1";
			// 
			// Day2
			// 
			this.Day2.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.Day2.ForeColor = System.Drawing.Color.White;
			this.Day2.Location = new System.Drawing.Point(20, 181);
			this.Day2.Name = "Day2";
			this.Day2.Size = new System.Drawing.Size(86, 16);
			this.Day2.Text = "Day2";
			// 
			// Day3
			// 
			this.Day3.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.Day3.ForeColor = System.Drawing.Color.White;
			this.Day3.Location = new System.Drawing.Point(20, 213);
			this.Day3.Name = "Day3";
			this.Day3.Size = new System.Drawing.Size(86, 16);
			this.Day3.Text = "Day3";
			// 
			// Day4
			// 
			this.Day4.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.Day4.ForeColor = System.Drawing.Color.White;
			this.Day4.Location = new System.Drawing.Point(20, 244);
			this.Day4.Name = "Day4";
			this.Day4.Size = new System.Drawing.Size(86, 16);
			this.Day4.Text = "Day4";
			// 
			// Degree
			// 
			this.Degree.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
			this.Degree.ForeColor = System.Drawing.Color.White;
			this.Degree.Location = new System.Drawing.Point(211, 92);
			this.Degree.Name = "Degree";
			this.Degree.Size = new System.Drawing.Size(10, 49);
			this.Degree.Text = "°";
			// 
			// Battery
			// 
			this.Battery.Image = ((System.Drawing.Image)(resources.GetObject("Battery.Image")));
			this.Battery.Location = new System.Drawing.Point(218, 0);
			this.Battery.Name = "Battery";
			this.Battery.Size = new System.Drawing.Size(22, 17);
			this.Battery.Click += new System.EventHandler(this.Battery_Click);
			// 
			// Zeit
			// 
			this.Zeit.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.Zeit.ForeColor = System.Drawing.Color.White;
			this.Zeit.Location = new System.Drawing.Point(101, 3);
			this.Zeit.Name = "Zeit";
			this.Zeit.Size = new System.Drawing.Size(39, 14);
			this.Zeit.Text = "00:00";
			this.Zeit.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// OpName
			// 
			this.OpName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.OpName.ForeColor = System.Drawing.Color.White;
			this.OpName.Location = new System.Drawing.Point(22, 3);
			this.OpName.Name = "OpName";
			this.OpName.Size = new System.Drawing.Size(83, 14);
			this.OpName.Text = "Service";
			// 
			// tmrMin
			// 
			this.tmrMin.Enabled = true;
			this.tmrMin.Interval = 6000;
			this.tmrMin.Tick += new System.EventHandler(this.tmrMin_Tick);
			// 
			// BGImage
			// 
			this.BGImage.Location = new System.Drawing.Point(0, 0);
			this.BGImage.Name = "BGImage";
			this.BGImage.Size = new System.Drawing.Size(240, 320);
			this.BGImage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BGImage_MouseDown);
			// 
			// High1
			// 
			this.High1.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.High1.ForeColor = System.Drawing.Color.White;
			this.High1.Location = new System.Drawing.Point(150, 147);
			this.High1.Name = "High1";
			this.High1.Size = new System.Drawing.Size(30, 21);
			this.High1.Text = "--°";
			this.High1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// High2
			// 
			this.High2.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.High2.ForeColor = System.Drawing.Color.White;
			this.High2.Location = new System.Drawing.Point(150, 178);
			this.High2.Name = "High2";
			this.High2.Size = new System.Drawing.Size(30, 21);
			this.High2.Text = "--°";
			this.High2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// High3
			// 
			this.High3.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.High3.ForeColor = System.Drawing.Color.White;
			this.High3.Location = new System.Drawing.Point(150, 210);
			this.High3.Name = "High3";
			this.High3.Size = new System.Drawing.Size(30, 21);
			this.High3.Text = "--°";
			this.High3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// High4
			// 
			this.High4.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.High4.ForeColor = System.Drawing.Color.White;
			this.High4.Location = new System.Drawing.Point(150, 242);
			this.High4.Name = "High4";
			this.High4.Size = new System.Drawing.Size(30, 21);
			this.High4.Text = "--°";
			this.High4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// Low1
			// 
			this.Low1.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.Low1.ForeColor = System.Drawing.Color.Gray;
			this.Low1.Location = new System.Drawing.Point(191, 147);
			this.Low1.Name = "Low1";
			this.Low1.Size = new System.Drawing.Size(30, 21);
			this.Low1.Text = "--°";
			this.Low1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// Low2
			// 
			this.Low2.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.Low2.ForeColor = System.Drawing.Color.Gray;
			this.Low2.Location = new System.Drawing.Point(191, 178);
			this.Low2.Name = "Low2";
			this.Low2.Size = new System.Drawing.Size(30, 21);
			this.Low2.Text = "--°";
			this.Low2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// Low3
			// 
			this.Low3.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.Low3.ForeColor = System.Drawing.Color.Gray;
			this.Low3.Location = new System.Drawing.Point(191, 210);
			this.Low3.Name = "Low3";
			this.Low3.Size = new System.Drawing.Size(30, 21);
			this.Low3.Text = "--°";
			this.Low3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// Low4
			// 
			this.Low4.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.Low4.ForeColor = System.Drawing.Color.Gray;
			this.Low4.Location = new System.Drawing.Point(191, 242);
			this.Low4.Name = "Low4";
			this.Low4.Size = new System.Drawing.Size(30, 21);
			this.Low4.Text = "--°";
			this.Low4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// High0
			// 
			this.High0.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.High0.ForeColor = System.Drawing.Color.Gray;
			this.High0.Location = new System.Drawing.Point(20, 124);
			this.High0.Name = "High0";
			this.High0.Size = new System.Drawing.Size(48, 16);
			this.High0.Text = "H: --°";
			// 
			// Low0
			// 
			this.Low0.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.Low0.ForeColor = System.Drawing.Color.Gray;
			this.Low0.Location = new System.Drawing.Point(68, 124);
			this.Low0.Name = "Low0";
			this.Low0.Size = new System.Drawing.Size(48, 16);
			this.Low0.Text = "L: --°";
			// 
			// tmrTopBar
			// 
			this.tmrTopBar.Enabled = true;
			this.tmrTopBar.Tick += new System.EventHandler(this.tmrTopBar_Tick);
			// 
			// Signal
			// 
			this.Signal.Location = new System.Drawing.Point(0, 0);
			this.Signal.Name = "Signal";
			this.Signal.Size = new System.Drawing.Size(21, 17);
			// 
			// BattIns
			// 
			this.BattIns.Image = ((System.Drawing.Image)(resources.GetObject("BattIns.Image")));
			this.BattIns.Location = new System.Drawing.Point(220, 6);
			this.BattIns.Name = "BattIns";
			this.BattIns.Size = new System.Drawing.Size(3, 6);
			this.BattIns.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.BattIns.Click += new System.EventHandler(this.Battery_Click);
			// 
			// Copyright
			// 
			this.Copyright.Font = new System.Drawing.Font("Tahoma", 5F, System.Drawing.FontStyle.Regular);
			this.Copyright.ForeColor = System.Drawing.Color.DimGray;
			this.Copyright.Location = new System.Drawing.Point(156, 310);
			this.Copyright.Name = "Copyright";
			this.Copyright.Size = new System.Drawing.Size(84, 10);
			this.Copyright.Text = "©2008 GalneRel (v0.3)";
			this.Copyright.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.Copyright);
			this.Controls.Add(this.BattIns);
			this.Controls.Add(this.Signal);
			this.Controls.Add(this.Low0);
			this.Controls.Add(this.High0);
			this.Controls.Add(this.Low4);
			this.Controls.Add(this.Low3);
			this.Controls.Add(this.Low2);
			this.Controls.Add(this.Low1);
			this.Controls.Add(this.High4);
			this.Controls.Add(this.High3);
			this.Controls.Add(this.High2);
			this.Controls.Add(this.High1);
			this.Controls.Add(this.OpName);
			this.Controls.Add(this.Zeit);
			this.Controls.Add(this.Battery);
			this.Controls.Add(this.Degree);
			this.Controls.Add(this.Day4);
			this.Controls.Add(this.Day3);
			this.Controls.Add(this.Day2);
			this.Controls.Add(this.Day1);
			this.Controls.Add(this.Updated);
			this.Controls.Add(this.TempNow);
			this.Controls.Add(this.City);
			this.Controls.Add(this.BGImage);
			this.ForeColor = System.Drawing.Color.White;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "MainForm";
			this.Text = "iWeather";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
