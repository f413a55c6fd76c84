/*
 * Supplies localized strings, images, streams and text from a resource set chosen once in the
 * static constructor, based on the application language option. The constructor also sets the
 * current thread's culture and UI culture to match. When no resource manager exists or a lookup
 * throws, each accessor returns its fallback (the default string, null or an empty string) and
 * prints the exception text to the console.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public class ResManager
{
	private static string language;

	private static ResourceManager _rm;

	public static CultureInfo CultureInfo;

	public static string GetString(string keyName, string DefaultString)
	{
		try
		{
			// _rm stays null only if the static constructor threw before assigning it. A missing
			// key returns null from the lookup and also yields DefaultString.
			if (_rm != null)
			{
				var @string = _rm.GetString(keyName, CultureInfo);
				if (@string != null)
				{
					return @string;
				}
				return DefaultString;
			}
			return DefaultString;
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return DefaultString;
		}
	}

	/// <summary>
	/// The key doubles as the fallback, so an untranslated key shows up as the key text itself.
	/// </summary>
	public static string GetString(string keyName)
	{
		return GetString(keyName, keyName);
	}

	public static Image GetImage(string keyName)
	{
		try
		{
			if (_rm != null)
			{
				var @object = _rm.GetObject(keyName, CultureInfo);
				// A resource of another type yields null rather than an exception.
				if (@object is Image)
				{
					return (Image)@object;
				}
				return null;
			}
			return null;
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return null;
		}
	}

	public static Stream GetStream(string keyName)
	{
		try
		{
			if (_rm != null)
			{
				return _rm.GetStream(keyName, CultureInfo);
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return null;
		}
		return null;
	}

	public static string GetTextFile(string keyName)
	{
		try
		{
			if (_rm != null)
			{
				// Each byte becomes one char directly, so only single-byte text with code points
				// 0–255 comes out intact; multibyte UTF-8 sequences turn into several separate
				// characters. A missing or non-byte-array resource leaves array null, and the
				// resulting exception returns "".
				var array = _rm.GetObject(keyName, CultureInfo) as byte[];
				var text = "";
				for (var i = 0; i < array.Length; i++)
				{
					text += ((char)array[i]).ToString();
				}
				return text;
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return "";
		}
		return "";
	}

	static ResManager()
	{
		// If reading the option throws, _rm and CultureInfo stay null and every accessor returns
		// its fallback.
		language = "en-US";
		try
		{
			language = Options.Language.ToString().ToLower();
			// language is already lower case, so the cases are written in lower case; any other
			// language falls to en-US.
			switch (language.ToLower())
			{
				case "de-de":
					CultureInfo = new CultureInfo("de-de");
					// German keeps '.' as the decimal separator, so 1.5 formats as "1.5" rather
					// than "1,5". Because this culture becomes the thread culture, parsing on this
					// thread follows it as well.
					CultureInfo.NumberFormat.NumberDecimalSeparator = ".";
					// Only German uses its own resource base name. The other languages share
					// MessageText and pass their culture at lookup time.
					_rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText_de", Assembly.GetExecutingAssembly());
					break;
				case "es-es_tradnl":
					CultureInfo = new CultureInfo("es-es_tradnl");
					_rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
					break;
				case "fr-fr":
					CultureInfo = new CultureInfo("fr-fr");
					_rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
					break;
				case "it-it":
					CultureInfo = new CultureInfo("it-it");
					_rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
					break;
				case "ja-jp":
					CultureInfo = new CultureInfo("ja-jp");
					_rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
					break;
				default:
					CultureInfo = new CultureInfo("en-US");
					_rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
					break;
			}
			Thread.CurrentThread.CurrentCulture = CultureInfo;
			Thread.CurrentThread.CurrentUICulture = CultureInfo;
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}
}
