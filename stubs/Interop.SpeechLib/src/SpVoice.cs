// Stand-in for the SAPI 5 COM interop (SpeechLib): no voice is installed on this machine, so the voice
// list is empty and nothing is spoken.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SpeechLib
{
    [Flags]
    public enum SpeechVoiceSpeakFlags
    {
        SVSFDefault = 0,
        SVSFlagsAsync = 1,
        SVSFPurgeBeforeSpeak = 2,
        SVSFIsFilename = 4,
        SVSFIsXML = 8,
        SVSFIsNotXML = 16
    }

    /// <summary>An installed voice.</summary>
    public class SpObjectToken
    {
        private readonly string _description;

        public SpObjectToken(string description)
        {
            _description = description;
        }

        public string GetDescription(int Locale = 0)
        {
            return _description;
        }
    }

    /// <summary>A list of voices.</summary>
    public class ISpeechObjectTokens : IEnumerable
    {
        private readonly List<SpObjectToken> _tokens;

        public ISpeechObjectTokens(IEnumerable<SpObjectToken> tokens)
        {
            _tokens = new List<SpObjectToken>(tokens);
        }

        public int Count
        {
            get { return _tokens.Count; }
        }

        public SpObjectToken Item(int Index)
        {
            return _tokens[Index];
        }

        public IEnumerator GetEnumerator()
        {
            return _tokens.GetEnumerator();
        }
    }

    /// <summary>The text-to-speech engine; with no voice it speaks nothing.</summary>
    public class SpVoice
    {
        public SpObjectToken Voice { get; set; }

        /// <summary>The installed voices matching the attributes; none here.</summary>
        public ISpeechObjectTokens GetVoices(string RequiredAttributes = "", string OptionalAttributes = "")
        {
            return new ISpeechObjectTokens(new SpObjectToken[0]);
        }

        /// <summary>Speaks the text; with no voice there is no output. Returns the stream number, 0 here.</summary>
        public int Speak(string Text, SpeechVoiceSpeakFlags Flags = SpeechVoiceSpeakFlags.SVSFDefault)
        {
            return 0;
        }
    }
}
