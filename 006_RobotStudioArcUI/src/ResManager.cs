/*
 * Loads localized strings, images, streams and text files from the assembly's MessageText
 * resources, choosing a culture from Options.Language. The static constructor runs once, before
 * first use: it lowercases the language, picks a CultureInfo and ResourceManager, and sets that
 * culture on the current thread. Each getter looks up keys with the chosen culture and returns a
 * fallback (the default string, null or "") when the manager is missing, the key is absent or the
 * lookup throws.
 */
using System;
using System.Drawing;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using DRAVEVIO.Robotics.RobotStudio;
using System.Threading;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Resource manager, support manage resource string, Image, stream, etc...
    /// </summary>
    public class ResManager
    {
        /// <summary>
        /// Holds the configured language after lowercasing; "en-US" is used only if reading
        /// Options.Language throws.
        /// </summary>
        static string language = "en-US";
        static ResourceManager _rm;

        /// <summary>
        /// Public member, State the Resource's language
        /// </summary>
        public static CultureInfo CultureInfo;

        /// <summary>
        /// An exception here is only written to the console, which can leave _rm and CultureInfo
        /// null; every getter then returns its fallback.
        /// </summary>
        static ResManager()
        {
            try
            {
                language = Options.Language.ToString().ToLower();  

                switch (language.ToLower())
                {
                    case "de-de":
                        {
                            CultureInfo = new CultureInfo("de-de");
                            // German is the only case with its own resource base name
                            // (MessageText_de) and the only one that forces "." as the decimal
                            // separator.
                            CultureInfo.NumberFormat.NumberDecimalSeparator = ".";
                            _rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText_de", Assembly.GetExecutingAssembly());
                            break;
                        }
                    case "es-es_tradnl": 
                        {
                            CultureInfo = new CultureInfo("es-es_tradnl");
                            _rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
                            break;
                        }
                    case "fr-fr":
                        {
                            CultureInfo = new CultureInfo("fr-fr");
                            _rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
                            break;
                        }
                    case "it-it":
                        {
                            CultureInfo = new CultureInfo("it-it");
                            _rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
                            break;
                        }
                    case "ja-jp":     
                        {
                            CultureInfo = new CultureInfo("ja-jp");
                            _rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
                            break;
                        }
                    // Languages with no case of their own, such as "en-gb", fall through to en-US
                    // and the default resource set.
                    case "en-us": 
                    default:          
                        {
                            CultureInfo = new CultureInfo("en-US");
                            _rm = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.MessageText", Assembly.GetExecutingAssembly());
                            break;
                        }
                }
                // This sets the culture of the thread running the static constructor only.
                Thread.CurrentThread.CurrentCulture = CultureInfo;
                Thread.CurrentThread.CurrentUICulture = CultureInfo;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the string resource represented by the specified name
        /// </summary>
        /// <param name="keyName">Name of the string resource</param>
        /// <param name="DefaultString">Specified string when null</param>
        public static string GetString(string keyName, string DefaultString)
        {
            try
            {
                if (_rm != null)
                {
                    // A missing key gives null from the ResourceManager, so the default is
                    // returned instead.
                    string s = _rm.GetString(keyName, CultureInfo);
                    if (s != null)
                        return s;
                    else
                        return DefaultString;
                }
                else
                    return DefaultString;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return DefaultString;
            }
        }

        /// <summary>
        /// Returns the string resource represented by the specified name
        /// </summary>
        /// <param name="keyName">Name of the string resource</param>
        public static string GetString(string keyName)
        {
            // The key doubles as its own fallback: an unknown key "Save" comes back as "Save".
            return GetString(keyName, keyName);
        }

        /// <summary>
        /// Returns the Image resource represented by the specified name
        /// </summary>
        /// <param name="keyName">Name of the Image resource</param>
        public static Image GetImage(string keyName)
        {
            try
            {
                object tmp = null;
                if (_rm != null)
                {
                    tmp = _rm.GetObject(keyName, CultureInfo);
                    // A resource that exists but is not a System.Drawing.Image yields null through
                    // the as cast.
                    return tmp as Image;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns the stream resource represented by the specified name
        /// </summary>
        /// <param name="keyName">Name of the stream resource</param>
        public static Stream GetStream(string keyName)
        {
            try
            {
                if (_rm != null)
                {
                    // Returns null when _rm is null, the key is missing or the lookup throws.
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

        /// <summary>
        /// Returns the text file resource represented by the specified name
        /// </summary>
        /// <param name="keyName">Name of the text file resource</param>
        public static string GetTextFile(string keyName)
        {
            try
            {
                if (_rm != null)
                {
                    byte[] bytes = _rm.GetObject(keyName, CultureInfo) as byte[];
                    string r = "";
                    // Each byte becomes the char with the same code (0 to 255), so bytes 72, 105
                    // give "Hi"; a missing or non-byte[] resource makes bytes null, which throws
                    // here and ends in the catch returning "".
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        r += ((char)bytes[i]).ToString();
                    }
                    return r;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return "";
            }
            return "";
        }
    }
}
