/*
 * Both constructors throw an InvalidSmdrFormatException with the message and the package wrapped
 * as an ArrivedString, so no SmdrParserException instance is ever produced. The first constructor
 * also passes the inner exception on.
 */
using System;
using System.Windows;
using SmdrCommon;

namespace SmdrParserPlugin.Exceptions
{
    public class SmdrParserException : Exception
    {
        public SmdrParserException(string _message, string _package, Exception ex)
        {
            throw new InvalidSmdrFormatException(_message, new ArrivedString(_package), ex);
        }

        public SmdrParserException(string _message, string _package)
        {
            throw new InvalidSmdrFormatException(_message, new ArrivedString(_package));
        }
    }
}
