/*
 * The constructor never completes. It immediately throws an InvalidSmdrStringLengthException
 * carrying the length and the package wrapped as an ArrivedString.
 */
using System;
using SmdrCommon;

namespace SmdrParserPlugin.Exceptions
{
    public class InvalidSmdrLengthException : Exception
    {
        public InvalidSmdrLengthException(int _length, string _package) 
        {
            throw new InvalidSmdrStringLengthException(_length, new ArrivedString(_package));
        }
    }
}
