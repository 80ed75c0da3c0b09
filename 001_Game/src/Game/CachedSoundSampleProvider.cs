/*
 * Provides samples from a CachedSound in two ways: the one-shot provider copies data until it runs
 * out, and the looper wraps back to the start to fill every buffer. Both share SamplePlayer's stop
 * and playing flags. Audio sets stop, after which each read returns 0, and playing reports whether
 * the latest read produced samples.
 */
using System;
using NAudio.Wave;

namespace Game
{
    class SamplePlayer
    {
        public bool stop = false;
        public bool playing;
    }

    class CachedSoundSampleProvider : SamplePlayer, ISampleProvider
    {
        private readonly CachedSound cachedSound;
        private long position;

        public CachedSoundSampleProvider(CachedSound cachedSound)
        {
            this.cachedSound = cachedSound;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            playing = false;
            if (stop)
                return 0;

            var availableSamples = cachedSound.AudioData.Length - position;
            var samplesToCopy = Math.Min(availableSamples, count);
            Array.Copy(cachedSound.AudioData, position, buffer, offset, samplesToCopy);
            position += samplesToCopy;
            // Once position reaches the end, the read returns 0, which tells the mixer this input
            // has ended.
            playing = samplesToCopy != 0;
            return (int)samplesToCopy;
        }

        public WaveFormat WaveFormat { get { return cachedSound.WaveFormat; } }
    }

    class CachedSoundSampleLooper : SamplePlayer, ISampleProvider
    {
        private readonly CachedSound cachedSound;
        private long position;

        public CachedSoundSampleLooper(CachedSound cachedSound)
        {
            this.cachedSound = cachedSound;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            playing = false;
            if (stop)
                return 0;

            var availableSamples = cachedSound.AudioData.Length - position;
            var samplesToCopy = Math.Min(availableSamples, count);
            Array.Copy(cachedSound.AudioData, position, buffer, offset, samplesToCopy);
            position += samplesToCopy;
            offset += (int)samplesToCopy;

            // Fills the rest of the buffer from the start. For example, 1000 samples at position
            // 900 with count 300 copy 100, then 200 from the start, leaving position at 200 and
            // returning 300.
            availableSamples = count - samplesToCopy;
            if (availableSamples > 0)
            {
                position = 0;
                Array.Copy(cachedSound.AudioData, position, buffer, offset, availableSamples);
                position += availableSamples;
            }

            playing = count != 0;
            return (int)count;
        }

        public WaveFormat WaveFormat { get { return cachedSound.WaveFormat; } }
    }
}
