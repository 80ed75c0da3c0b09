/*
 * Decodes a whole audio file into memory as float samples scaled by vol, so it can be replayed
 * without reopening the file.
 */
using System.Collections.Generic;
using NAudio.Wave;
using System.Linq;

namespace Game
{
    class CachedSound
    {
        public float[] AudioData { get; private set; }
        public WaveFormat WaveFormat { get; private set; }
        public CachedSound(string audioFileName, float vol = 1)
        {
            using (var audioFileReader = new AudioFileReader(audioFileName))
            {
                WaveFormat = audioFileReader.WaveFormat;
                // Length counts bytes of 4-byte float samples, so this presizes the list to the
                // sample count.
                var wholeFile = new List<float>((int)(audioFileReader.Length / 4));
                // Each read takes one second of samples, so 32000 Hz stereo gives 64000 floats.
                var readBuffer = new float[audioFileReader.WaveFormat.SampleRate * audioFileReader.WaveFormat.Channels];
                int samplesRead;
                while ((samplesRead = audioFileReader.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    {
                        wholeFile.AddRange(readBuffer.Take(samplesRead).Select(f => f * vol));
                    }
                }
                AudioData = wholeFile.ToArray();
            }
        }
    }
}
