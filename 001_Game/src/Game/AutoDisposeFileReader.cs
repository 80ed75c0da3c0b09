/*
 * Streams an audio file into the mixer and disposes the file reader once it runs out or is told to
 * stop. The playing flag records whether the last read delivered data.
 */
using NAudio.Wave;

namespace Game
{
    class AutoDisposeFileReader : SamplePlayer, ISampleProvider
    {
        private readonly AudioFileReader reader;
        private bool isDisposed;
        public AutoDisposeFileReader(AudioFileReader reader)
        {
            this.reader = reader;
            this.WaveFormat = reader.WaveFormat;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            playing = false;
            if (isDisposed)
                return 0;

            // Setting stop makes this read return 0, which disposes the reader; later reads return
            // 0 and leave playing false.
            int read = stop ? 0 : reader.Read(buffer, offset, count);
            if (read == 0)
            {
                reader.Dispose();
                isDisposed = true;
            }

            playing = !isDisposed;
            return read;
        }

        public WaveFormat WaveFormat { get; private set; }
    }
}
