// Stand-in for the sound output device. NAudio's WaveOutEvent plays through winmm.dll, which Mono on
// Linux lacks; this player pulls the mixer's samples at the pace a device would, a tenth of a
// second at a time, and drops them, so the game's mixer, volume and sounds run without a sound card.
using System;
using System.Threading;
using NAudio.Wave;

namespace Game
{
    class SilentWavePlayer : IWavePlayer
    {
        IWaveProvider source;
        Thread pump;
        volatile PlaybackState state = PlaybackState.Stopped;

        public float Volume { get; set; } = 1f;

        public PlaybackState PlaybackState => state;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            source = waveProvider;
        }

        public void Play()
        {
            state = PlaybackState.Playing;
            if (pump == null)
            {
                pump = new Thread(Pump) { IsBackground = true };
                pump.Start();
            }
        }

        public void Pause()
        {
            state = PlaybackState.Paused;
        }

        public void Stop()
        {
            state = PlaybackState.Stopped;
        }

        public void Dispose()
        {
            Stop();
        }

        void Pump()
        {
            var buffer = new byte[source.WaveFormat.AverageBytesPerSecond / 10];
            while (state != PlaybackState.Stopped)
            {
                if (state == PlaybackState.Playing)
                    source.Read(buffer, 0, buffer.Length);
                Thread.Sleep(100);
            }
            pump = null;
            PlaybackStopped?.Invoke(this, new StoppedEventArgs());
        }
    }
}
