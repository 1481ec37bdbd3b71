/*
 * Builds a "Wrong path to parser config xml" message from the given path and passes it to
 * SmdrParserException, whose constructor throws an InvalidSmdrFormatException.
 */
using System;

namespace SmdrParserPlugin.Exceptions
{
    public class XmlConfigException : SmdrParserException
    {
        public readonly string XmlPath;

        public XmlConfigException(string _xmlPath, string _package, Exception ex=null)
            : base(string.Format("Wrong path to parser config xml: {0}.", _xmlPath), _package, ex)
        {
            XmlPath = _xmlPath;
        }
    }
}
