// Stand-in for the stream-inspection library MediaStream, which is not part of this program's source.
// The page's audio-track loader takes the player state and the bilingual-stream inspector from it. The
// inspector reads no stream: it finds no bilingual streams.
using System;
using System.Collections.Generic;

namespace MediaStream
{
    public class PlayerEngine
    {
        public enum PlayerState
        {
            Closed
        }
    }

    public sealed class XtreamBilingual : IDisposable
    {
        public XtreamBilingual(int audioStreamIndex, string url)
        {
        }

        /// <summary>The bilingual audio streams found, by stream key: none.</summary>
        public Dictionary<int, StreamInfo> AVBilingualIndex { get; } = new Dictionary<int, StreamInfo>();

        /// <summary>The id of the audio stream chosen: none.</summary>
        public string GetAudioStreamId => string.Empty;

        public void Dispose()
        {
        }

        public sealed class StreamInfo
        {
            public string Language { get; set; }
            public int IndexValue { get; set; }
        }
    }
}
