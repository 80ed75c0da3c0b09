/*
 * Mixes any number of sample providers into one float stream behind a master volume and plays it
 * on an output device. The constructor chains mixer, volume stage and device, then starts playback
 * at once. Each PlaySound variant wraps a file or cached sound, fits its channel count and adds it
 * to the mixer. It returns the provider so callers can watch or stop it.
 */
using System;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Game
{
    class AudioPlaybackEngine : IDisposable
    {
        private readonly IWavePlayer outputDevice;
        private readonly MixingSampleProvider mixer;
        public static readonly AudioPlaybackEngine Instance = new AudioPlaybackEngine(44100, 2);
        VolumeSampleProvider volmix;

        public float volume
        {
            get { return volmix.Volume; }
            set { volmix.Volume = value; }
        }

        public AudioPlaybackEngine(int sampleRate = 32000, int channelCount = 2)
        {
            this.outputDevice = new WaveOutEvent();
            this.mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channelCount));
            // ReadFully makes the mixer return full buffers even with no inputs, so the device
            // keeps running between sounds.
            mixer.ReadFully = true;
            this.volmix = new VolumeSampleProvider(mixer);
            try
            {
                outputDevice.Init(this.volmix);
            }
            catch (DllNotFoundException)
            {
                // No winmm.dll (Mono on Linux): the silent stand-in takes the device's place.
                this.outputDevice = new SilentWavePlayer();
                // Without winmm.dll, output goes through SilentWavePlayer, fed by the same volume
                // stage.
                outputDevice.Init(this.volmix);
            }
            outputDevice.Play();
        }

        public ISampleProvider PlaySound(string fileName)
        {
            var input = new AutoDisposeFileReader(new AudioFileReader(fileName)) ;
            AddMixerInput(input);
            return input;
        }

        /// <summary>
        /// Inputs that already match the mixer's channel count pass through, mono is widened to
        /// stereo, and any other combination throws NotImplementedException.
        /// </summary>
        private ISampleProvider ConvertToRightChannelCount(ISampleProvider input)
        {
            if (input.WaveFormat.Channels == mixer.WaveFormat.Channels)
            {
                return input;
            }
            if (input.WaveFormat.Channels == 1 && mixer.WaveFormat.Channels == 2)
            {
                return new MonoToStereoSampleProvider(input);
            }
            throw new NotImplementedException("Not yet implemented this channel count conversion");
        }

        public ISampleProvider PlaySound(CachedSound sound)
        {
            var input = new CachedSoundSampleProvider(sound);
            AddMixerInput(input);
            return input;
        }

        public ISampleProvider PlaySoundLooping(CachedSound sound)
        {
            var input = new CachedSoundSampleLooper(sound);
            AddMixerInput(input);
            return input;
        }

        private void AddMixerInput(ISampleProvider input)
        {
            mixer.AddMixerInput(ConvertToRightChannelCount(input));
        }

        public void Dispose()
        {
            outputDevice.Dispose();
        }
    }
}
