/*
 * Declares an empty internal class with no members and no behavior.
 */
namespace SmdrParserPlugin
{
    using System.Windows;

    using SmdrCommon;

    internal class ConfigHandler
    {
    }
}
