/*
 * Stores and retrieves typed values (string, int, double, bool, GraphicComponentGroup) in the
 * string-keyed Attributes collection of a RobotStudio ProjectObject. Each Write method checks for
 * the key first. It adds the value when the key is absent, or when the stored value differs, using
 * the matching Read method or TryGetValue for the comparison. Each Read method returns the stored
 * value when the key is present and readable, and otherwise a fallback: empty string, 0, false,
 * null, or the caller's Default. Every public method catches all exceptions, logs them as warnings
 * through OutputLog, and returns normally, so callers never receive an exception from attribute
 * access.
 */
using System;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// Some methods are declared with this and can be called as Obj.WriteString(...), while others
    /// can only be called in the static form, such as ObjAttributes.WriteInt(Obj, ...).
    /// </summary>
    public static class ObjAttributes
    {
        /// <summary>
        /// Write a string attribute to the RobotStudio ProjectObject
        /// </summary>
        public static void WriteString(this ProjectObject Obj, string Key, string value)
        {
            try
            {
                // An existing key is compared against the value read back, so writing an identical
                // string does not touch the collection.
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // ReadString reads back null for a stored non-string value, so writing any
                    // non-null string over such a value counts as a change.
                    if (value != ObjAttributes.ReadString(Obj, Key))
                    {
                        Obj.Attributes.Add(Key, value);
                    }
                }
                else
                {
                    Obj.Attributes.Add(Key, value);
                }
            }
            catch (Exception Ex)
            {
                // Failures are logged, not rethrown, so the caller cannot tell whether the write
                // took place.
                OutputLog(LogMessageSeverity.Warning, "WriteString Attribute Key: " + Key, Ex.Message);
            }
        }
        /// <summary>
        /// Remove an attribute from the RobotStudio ProjectObject attribute list
        /// </summary>
        public static void Remove(this ProjectObject Obj, string Key)
        {
            try
            {
                // Removing a key that is not present does nothing and logs nothing.
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    Obj.Attributes.Remove(Key);
                }
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "Remove Attribute Key: " + Key, Ex.Message);
            }
        }
        /// <summary>
        /// Test if attribute for Obj exist
        /// </summary>
        public static bool AttributePresent(ProjectObject Obj, string Key)
        {
            // Stays false if the lookup throws, so an unreadable Obj reports the key as absent.
            bool retVal = false;
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    retVal = true;
                }
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "AttributeDefined Attribute Key: " + Key, Ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Read a string attribute from the RobotStudio ProjectObject
        /// </summary>
        public static string ReadString(ProjectObject Obj, string Key)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // The as cast yields null rather than empty when the key holds a non-string
                    // value, so callers of this overload can still receive null.
                    return Obj.Attributes[Key] as string;
                }
                // A missing key reads as empty string; use the overload with Default to tell a
                // missing key from a stored empty string.
                return string.Empty;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadString Attribute Key: " + Key, Ex.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Read a string attribute from the RobotStudio ProjectObject, otherwise return a default value
        /// </summary>
        public static string ReadString(this ProjectObject Obj, string Key, string Default)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // A present key holding a non-string value returns null here, not Default.
                    return Obj.Attributes[Key] as string;
                }
                return Default;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadString Attribute Key: " + Key, Ex.Message);
                return Default;
            }
        }
        /// <summary>
        /// Write a int attribute to the RobotStudio ProjectObject
        /// </summary>
        public static void WriteInt(ProjectObject Obj, string Key, int value)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // ReadInt returns 0 for a value that is not an int. So if the key holds the
                    // string "5", WriteInt(Obj, Key, 0) sees 0 == 0 and skips the write.
                    if (value != ObjAttributes.ReadInt(Obj, Key))
                    {
                        Obj.Attributes.Add(Key, value);
                    }
                }
                else
                {
                    Obj.Attributes.Add(Key, value);
                }
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "WriteInt Attribute Key: " + Key, Ex.Message);
            }
        }
        /// <summary>
        /// Read a int attribute from the RobotStudio ProjectObject
        /// </summary>
        public static int ReadInt(ProjectObject Obj, string Key)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // The is check makes a stored value of another type, such as the double 2.0,
                    // read as 0 without any log entry instead of throwing on the unboxing cast.
                    if (Obj.Attributes[Key] is int)
                    {
                        return (int)Obj.Attributes[Key];
                    }
                }
                return 0;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadInt Attribute Key: " + Key, Ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// Read a int attribute from the RobotStudio ProjectObject, otherwise return a default value
        /// </summary>
        public static int ReadInt(ProjectObject Obj, string Key, int Default)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // A missing key and a value of another type both fall through to Default.
                    if (Obj.Attributes[Key] is int)
                    {
                        return (int)Obj.Attributes[Key];
                    }
                }
                return Default;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadInt Attribute Key: " + Key, Ex.Message);
                return Default;
            }
        }
        /// <summary>
        /// Write a double attribute to the RobotStudio ProjectObject
        /// </summary>
        public static void WriteDouble(ProjectObject Obj, string Key, double value)
        {
            try
            {
                double temp = 0;
                // TryGetValue<double> tests for the key and reads the existing value as a double
                // in one call.
                if (Obj.Attributes.TryGetValue<double>(Key, out temp))
                {
                    // The comparison is exact. A stored 0.30000000000000004 (from 0.1 + 0.2) and a
                    // new 0.3 count as different, and the entry is rewritten.
                    if (value != temp)
                    {
                        // Here the old entry is removed before the new value is added.
                        Obj.Attributes.Remove(Key);
                        Obj.Attributes.Add(Key, value);
                    }
                }
                else
                {
                    Obj.Attributes.Add(Key, value);
                }
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "WriteDouble Attribute Key: " + Key, Ex.Message);
            }
        }
        /// <summary>
        /// Read a double attribute from the RobotStudio ProjectObject
        /// </summary>
        public static double ReadDouble(ProjectObject Obj, string Key)
        {
            try
            {
                double temp = 0;
                if (Obj.Attributes.TryGetValue<double>(Key, out temp))
                {
                    return temp;
                }
                return 0;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadDouble Attribute Key: " + Key, Ex.Message);
                return 0;
            }

        }
        /// <summary>
        /// Read a double attribute from the RobotStudio ProjectObject, otherwise return a default value
        /// </summary>
        public static double ReadDouble(ProjectObject Obj, string Key, double Default)
        {
            try
            {
                double temp = 0;
                if (Obj.Attributes.TryGetValue<double>(Key, out temp))
                {
                    return temp;
                }
                // Default comes back whenever TryGetValue reports no double value for the key.
                return Default;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadDouble Attribute Key: " + Key, Ex.Message);
                return Default;
            }

        }
        /// <summary>
        /// Write a bool attribute to the RobotStudio ProjectObject
        /// </summary>
        public static void WriteBool(this ProjectObject Obj, string Key, bool value)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // ReadBool returns false when the stored value cannot be cast to bool, so
                    // writing false over such a value is skipped.
                    if (value != ObjAttributes.ReadBool(Obj, Key))
                    {
                        Obj.Attributes.Add(Key, value);
                    }
                }
                else
                {
                    Obj.Attributes.Add(Key, value);
                }
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "WriteBool Attribute Key: " + Key, Ex.Message);
            }
        }
        /// <summary>
        /// Read a bool attribute from the RobotStudio ProjectObject
        /// </summary>
        public static bool ReadBool(ProjectObject Obj, string Key)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // The direct cast throws for a null or non-bool value; the catch below turns
                    // that into a logged warning and false.
                    return (bool)Obj.Attributes[Key];
                }
                return false;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadBool Attribute Key: " + Key, Ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Read a bool attribute from the RobotStudio ProjectObject, otherwise return a default value
        /// </summary>
        public static bool ReadBool(this ProjectObject Obj, string Key, bool Default)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // A null or non-bool value throws here, is logged, and yields Default.
                    return (bool)Obj.Attributes[Key];
                }
                return Default;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadBool Attribute Key: " + Key, Ex.Message);
                return Default;
            }
        }

        /// <summary>
        /// Write a graphic component group attribute to the RobotStudio ProjectObject
        /// </summary>
        public static void WriteGCG(ProjectObject Obj, string Key, GraphicComponentGroup value)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    if (value != ObjAttributes.ReadGCG(Obj, Key))
                    {
                        Obj.Attributes.Add(Key, value);
                    }
                }
                else
                {
                    Obj.Attributes.Add(Key, value);
                }
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "WriteString Attribute Key: " + Key, Ex.Message);
            }
        }
        /// <summary>
        /// Read a graphic component group attribute from the RobotStudio ProjectObject
        /// </summary>
        public static GraphicComponentGroup ReadGCG(ProjectObject Obj, string Key)
        {
            try
            {
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    // A value of another type reads as null, the same as a missing key.
                    return Obj.Attributes[Key] as GraphicComponentGroup;
                }
                return null;
            }
            catch (Exception Ex)
            {
                OutputLog(LogMessageSeverity.Warning, "ReadString Attribute Key: " + Key, Ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Print a message in the RobotStudio Output window
        /// </summary>
        private static void OutputLog(LogMessageSeverity Severity, string Header, string Text)
        {
            // Messages carry the category ObjAttributes and join header and text with one space,
            // e.g. "ReadInt Attribute Key: Speed" followed by the exception message.
            Logger.AddMessage(new LogMessage(Header + " " + Text, "ObjAttributes", Severity));
        }
    }
}
