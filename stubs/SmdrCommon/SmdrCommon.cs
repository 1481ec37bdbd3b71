// Stand-in for the SMDR analyzer's library SmdrCommon, which is not ours: the parser interface,
// the line and call-part types and the exceptions that the plug-in and the host exchange.
using System;
using System.Collections.Generic;

namespace SmdrCommon
{
    /// <summary>
    /// What the host calls on a parser plug-in.
    /// </summary>
    public interface IPbxDataParser
    {
        void ReloadConfig(string _path);

        TalkPart[] Parse(QueueEx<ArrivedString> _smdrStrings);

        TalkPart Parse(ArrivedString _smdrString);
    }

    /// <summary>
    /// One line printed by the PBX and the moment it arrived.
    /// </summary>
    public class ArrivedString
    {
        public ArrivedString(string _smdrString)
        {
            SmdrString = _smdrString;
            ArrivedTime = DateTime.Now;
        }

        public string SmdrString { get; private set; }

        public DateTime ArrivedTime { get; set; }
    }

    public enum CallPartTypeEnum
    {
        Undefined,
        Incoming,
        Outcoming,
        Information
    }

    /// <summary>
    /// One parsed part of a call.
    /// </summary>
    public class TalkPart
    {
        public TalkPart()
        {
            InternalLine = string.Empty;
            NearNum = string.Empty;
            FarNum = string.Empty;
        }

        public TalkPart(DateTime _start, DateTime _end, TimeSpan _duration, TimeSpan _talkTime, CallPartTypeEnum _callPartType,
            int _internalLine, string _nearNumber, string _farNumber, string _smdrString)
        {
            StartTime = _start;
            EndTime = _end;
            SpeechLength = _talkTime;
            CallPartType = _callPartType;
            InternalLine = _internalLine.ToString();
            NearNum = _nearNumber;
            FarNum = _farNumber;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public TimeSpan SpeechLength { get; private set; }

        public CallPartTypeEnum CallPartType { get; private set; }

        public string InternalLine { get; private set; }

        public string NearNum { get; private set; }

        public string FarNum { get; private set; }
    }

    public class QueueEx<T> : Queue<T>
    {
    }

    public class InvalidSmdrFormatException : Exception
    {
        public InvalidSmdrFormatException(string _message, ArrivedString _smdrString)
            : base(_message)
        {
        }

        public InvalidSmdrFormatException(string _message, ArrivedString _smdrString, Exception _inner)
            : base(_message, _inner)
        {
        }
    }

    public class InvalidSmdrStringLengthException : InvalidSmdrFormatException
    {
        public InvalidSmdrStringLengthException(int _length, ArrivedString _smdrString)
            : base(string.Format("Wrong SMDR string length: {0}.", _length), _smdrString)
        {
        }
    }
}
