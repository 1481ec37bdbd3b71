/*
 * Translates between VarNameEnum values and display texts from Resources, with colons removed, so
 * variable names can be shown in and picked from WPF controls. Convert accepts a single value, an
 * array or a List and builds a List<string> for collections by calling itself per element.
 * ConvertBack compares a string with the same texts in a fixed order and falls back to Empty. The
 * static Convert(VarNameEnum) gives the same mapping outside bindings. In the binding methods,
 * exceptions are logged at debug level and yield null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using RALMEFEN.Utils;
using SmdrParserPlugin.Data;
using ParserConfigurator.Properties;

namespace ParserConfigurator.Helpers
{
    /// <summary>
    /// Конвертер для VarName -> String
    /// </summary>
    public class VarToStringConverter : IValueConverter
    {
        /// <summary>
        /// Logger read once from Log.Instance when the class is first used; only the two catch
        /// blocks write to it.
        /// </summary>
        private static readonly ILogTool m_logger = RALMEFEN.Utils.Log.Instance;

        private static ILogTool Log
        {
            get { return m_logger; }
        }

        /// <summary>
        /// Dispatches on the runtime type of value; any other type, including null, falls through
        /// to the final null return.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {
                if (value is VarNameEnum)
                {
                    var varName = (VarNameEnum)value;
                    switch (varName)
                    {
                        case VarNameEnum.Direction:
                            // Every label has all colons removed, so a resource text such as
                            // "Duration:" is shown as "Duration"; ConvertBack strips the same way
                            // so both directions compare equal texts.
                            return Resources.Direction.Replace(":", "");

                        case VarNameEnum.Duration:
                            return Resources.Duration.Replace(":", "");

                        case VarNameEnum.EndDate:
                            return Resources.EndDate.Replace(":", "");

                        case VarNameEnum.StartDate:
                            return Resources.StartDate.Replace(":", "");

                        case VarNameEnum.EndTime:
                            return Resources.EndTime.Replace(":", "");

                        case VarNameEnum.StartTime:
                            return Resources.StartTime.Replace(":", "");

                        case VarNameEnum.IternalLine:
                            return Resources.IternalLine.Replace(":", "");

                        case VarNameEnum.FarNumber:
                            return Resources.FarNumber.Replace(":", "");

                        case VarNameEnum.NearNumber:
                            return Resources.NearNumber.Replace(":", "");

                        case VarNameEnum.Collection:
                            return Resources.Collection.Replace(":", "");

                        case VarNameEnum.Transfer:
                            return Resources.Transfer.Replace(":", "");

                        case VarNameEnum.PositionShift:
                            return Resources.PositionShift.Replace(":", "");

                        case VarNameEnum.TotalDuration:
                            return Resources.TotalDuration.Replace(":", "");

                        // Empty is the only case whose resource text is used unchanged, so the
                        // Choose prompt keeps any colon it has.
                        case VarNameEnum.Empty:
                            return Resources.Choose;
                    }
                    // An enum value with no case here gives null, whereas the static Convert gives
                    // an empty string.
                    return null;
                }
                else if (value is VarNameEnum[])
                {
                    // Each element goes through the single-value branch, so unmatched elements
                    // become null entries and the list keeps the input's length and order.
                    var res = new List<string>();
                    foreach (var varName in value as VarNameEnum[])
                    {
                        res.Add((string)Convert(varName, targetType, parameter, culture));
                    }
                    return res;
                }
                else if (value is List<VarNameEnum>)
                {
                    // Same per-element mapping as the array branch; other collection types fall
                    // through and give null.
                    var res = new List<string>();
                    foreach (var varName in value as List<VarNameEnum>)
                    {
                        res.Add((string)Convert(varName, targetType, parameter, culture));
                    }
                    return res;
                }
            }
            catch (Exception ex)
            {
                // After a failure the binding receives null.
                Log.Debug("VarToStringConverter.Convert(): {0}.", ex);
            }
            return null;
        }

        /// <summary>
        /// Only string input is handled; any other type, including null, returns null.
        /// String.Equals is ordinal and case-sensitive, so the text must match a resource exactly
        /// after colon removal.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {

            try
            {
                if (value is String)
                {
                    string varName = (string)value;
                    // Tests run top to bottom and the first match wins, so if two resources
                    // reduced to the same text the earlier enum value would be returned.
                    if (varName.Equals(Resources.Direction.Replace(":", "")))
                    {
                        return VarNameEnum.Direction;
                    }

                    if (varName.Equals(Resources.Duration.Replace(":", "")))
                    {
                        return VarNameEnum.Duration;
                    }

                    if (varName.Equals(Resources.EndDate.Replace(":", "")))
                    {
                        return VarNameEnum.EndDate;
                    }

                    if (varName.Equals(Resources.StartDate.Replace(":", "")))
                    {
                        return VarNameEnum.StartDate;
                    }

                    if (varName.Equals(Resources.EndTime.Replace(":", "")))
                    {
                        return VarNameEnum.EndTime;
                    }

                    if (varName.Equals(Resources.StartTime.Replace(":", "")))
                    {
                        return VarNameEnum.StartTime;
                    }

                    if (varName.Equals(Resources.IternalLine.Replace(":", "")))
                    {
                        return VarNameEnum.IternalLine;
                    }

                    if (varName.Equals(Resources.FarNumber.Replace(":", "")))
                    {
                        return VarNameEnum.FarNumber;
                    }

                    if (varName.Equals(Resources.NearNumber.Replace(":", "")))
                    {
                        return VarNameEnum.NearNumber;
                    }

                    if (varName.Equals(Resources.Collection.Replace(":", "")))
                    {
                        return VarNameEnum.Collection;
                    }

                    // Here TotalDuration is tested before Transfer and PositionShift, an order
                    // that matters only when texts coincide.
                    if (varName.Equals(Resources.TotalDuration.Replace(":", "")))
                    {
                        return VarNameEnum.TotalDuration;
                    }

                    if (varName.Equals(Resources.Transfer.Replace(":", "")))
                    {
                        return VarNameEnum.Transfer;
                    }

                    if (varName.Equals(Resources.PositionShift.Replace(":", "")))
                    {
                        return VarNameEnum.PositionShift;
                    }

                    // The Choose text is compared without colon removal, matching how Convert
                    // produces it for Empty.
                    if (varName.Equals(Resources.Choose))
                    {
                        return VarNameEnum.Empty;
                    }

                    // Any unrecognised string falls back to Empty, the same result as the
                    // Choose text.
                    return VarNameEnum.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("VarToStringConverter.ConvertBack(): {0}.", ex);
            }
            // Reached only after a logged exception, or when the input is not a string.
            return null;
        }

        /// <summary>
        /// Single-value counterpart of the binding Convert. It has no try block, so any exception
        /// from a resource access reaches the caller.
        /// </summary>
        public static string Convert(VarNameEnum name)
        {
            switch (name)
            {
                case VarNameEnum.Direction:
                    return Resources.Direction.Replace(":", "");

                case VarNameEnum.Duration:
                    return Resources.Duration.Replace(":", "");

                case VarNameEnum.EndDate:
                    return Resources.EndDate.Replace(":", "");

                case VarNameEnum.StartDate:
                    return Resources.StartDate.Replace(":", "");

                case VarNameEnum.EndTime:
                    return Resources.EndTime.Replace(":", "");

                case VarNameEnum.StartTime:
                    return Resources.StartTime.Replace(":", "");

                case VarNameEnum.IternalLine:
                    return Resources.IternalLine.Replace(":", "");

                case VarNameEnum.FarNumber:
                    return Resources.FarNumber.Replace(":", "");

                case VarNameEnum.NearNumber:
                    return Resources.NearNumber.Replace(":", "");

                case VarNameEnum.Collection:
                    return Resources.Collection.Replace(":", "");

                case VarNameEnum.Transfer:
                    return Resources.Transfer.Replace(":", "");

                case VarNameEnum.TotalDuration:
                    return Resources.TotalDuration.Replace(":", "");

                case VarNameEnum.PositionShift:
                    return Resources.PositionShift.Replace(":", "");

                case VarNameEnum.Empty:
                    return Resources.Choose;

                // Values without a case, such as an integer cast to the enum outside its defined
                // members, return string.Empty.
                default:
                    return string.Empty;
            }
        }
    }
}
