/*
 * Plays one sound at a time through a SoundFlow MiniAudio engine and a single playback device, and
 * reports play, pause and stop changes through StateChanged. Init must run first, and every
 * playback method returns silently while the engine or the device is null. Each public play method
 * first stops and disposes everything registered in soundDataProviders. It then builds a data
 * provider: Ogg files are decoded by NAudio into an in-memory 16-bit WAV stream, other URLs are
 * read through NetworkDataProvider, and other files are opened as streams. The private PlaySound
 * wraps that provider in a SoundPlayer on the device's master mixer. The player-to-provider map is
 * shared with the PlaybackEnded handler, so each provider is disposed once, whether the sound is
 * stopped or ends by itself.
 */
using Microsoft.Extensions.Logging;

using NAudio.Vorbis;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

using SoundFlow.Abstracts;
using SoundFlow.Abstracts.Devices;
using SoundFlow.Backends.MiniAudio;
using SoundFlow.Components;
using SoundFlow.Enums;
using SoundFlow.Interfaces;
using SoundFlow.Providers;
using SoundFlow.Structs;
using PlaybackState = SoundFlow.Enums.PlaybackState;

using System.Collections.Concurrent;

using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Events;

namespace Seltera.Pegasus.Services
{
    public class SoundService(ILogger<SoundService> logger) : ISoundService, IDisposable
    {
        private readonly ILogger logger = logger;
        public event EventHandler<SoundEventArgs>? StateChanged;

        /// <summary>
        /// Keyed by the SoundPlayer feeding the mixer. Entries are added in PlaySound and removed
        /// by StopAndDisposeOldStreams or Player_PlaybackEnded, whichever runs first; TryRemove
        /// makes the second one a no-op, so a provider is never disposed twice.
        /// </summary>
        private readonly ConcurrentDictionary<SoundComponent, ISoundDataProvider> soundDataProviders = new();

        private MiniAudioEngine? audioEngine;

        private AudioPlaybackDevice? playbackDevice;

        /// <summary>
        /// Used to create the device and every data provider, while SoundPlayer takes the device's
        /// own Format.
        /// </summary>
        private readonly AudioFormat audioFormat = AudioFormat.DvdHq;

        /// <summary>
        /// One client is reused for every Ogg download instead of one per call.
        /// </summary>
        private readonly HttpClient httpClient = new();

        #region Initialization

        /// <summary>
        /// If the engine cannot be created, audioEngine stays null and every later call to this
        /// service does nothing. If only the device fails, GetDevices and SetDevice still work. The
        /// volume is a percentage: 75 becomes a mixer volume of 0.75.
        /// </summary>
        public void Init(string? playbackDeviceName, int volume)
        {
            logger.LogInformation("Initialize audio engine");

            try
            {
                audioEngine = new MiniAudioEngine();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Unable to initialize audio engine");
                return;
            }

            try
            {
                // Casting to nullable DeviceInfo lets FirstOrDefault yield null rather than a
                // default struct when no device name matches, and that null is passed on to
                // InitializePlaybackDevice.
                var device = audioEngine.PlaybackDevices
                    .Select(d => (DeviceInfo?)d)
                    .FirstOrDefault(d => d?.Name == playbackDeviceName);

                playbackDevice = audioEngine.InitializePlaybackDevice(device, audioFormat);
                playbackDevice.MasterMixer.Volume = volume / 100f;

                playbackDevice.Start();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Unable to initialize playback device");
            }
        }

        #endregion

        #region Playback functions

        /// <summary>
        /// Errors are logged, not thrown, so callers always see the task complete. Ogg sources are
        /// downloaded whole and decoded before playback starts; any other URL is streamed by
        /// NetworkDataProvider.
        /// </summary>
        public async Task PlaySoundFromUrl(string url)
        {
            if (audioEngine == null || playbackDevice == null)
            {
                return;
            }

            logger.LogInformation("Playing file {SoundFile}", url);

            try
            {
                // A failure while clearing old sounds is only logged; the new sound is still
                // attempted.
                StopAndDisposeOldStreams();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error disposing old streams");
            }

            try
            {
                // The check is case-insensitive and looks only at the trailing letters, so "a.OGG"
                // takes the decoding path.
                if (url.ToLowerInvariant().EndsWith("ogg"))
                {
                    // ogg needs to be converted to wav first because SoundFlow does not support it
                    var soundStream = await GetOggStreamFromUrl(url);
                    StreamDataProvider soundProvider = new(audioEngine, audioFormat, soundStream);
                    PlaySound(soundProvider);
                }
                else
                {
                    NetworkDataProvider soundProvider = new(audioEngine, audioFormat, url);
                    PlaySound(soundProvider);
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error playing file {SoundFile}", url);
            }
        }

        /// <summary>
        /// Works the same way as PlaySoundFromUrl but reads from disk. A non-Ogg file is handed to
        /// StreamDataProvider as an open FileStream.
        /// </summary>
        public async Task PlaySoundFromFile(string path)
        {
            if (audioEngine == null || playbackDevice == null)
            {
                return;
            }

            logger.LogInformation("Playing file {SoundFile}", path);

            try
            {
                StopAndDisposeOldStreams();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error disposing old streams");
            }

            try
            {
                if (path.ToLowerInvariant().EndsWith("ogg"))
                {
                    // ogg needs to be converted to wav first because SoundFlow does not support it
                    var soundStream = await GetOggStreamFromFile(path);
                    StreamDataProvider soundProvider = new(audioEngine, audioFormat, soundStream);
                    PlaySound(soundProvider);
                }
                else
                {
                    StreamDataProvider soundProvider = new(audioEngine, audioFormat, File.OpenRead(path));
                    PlaySound(soundProvider);
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error playing file {SoundFile}", path);
            }
        }

        /// <summary>
        /// Stops and disposes every registered sound and raises the stopped state, even when
        /// nothing is playing.
        /// </summary>
        public void Stop()
        {
            try
            {
                StopAndDisposeOldStreams();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error disposing old streams");
            }
        }

        /// <summary>
        /// Acts only on the first mixer component, and only if it is a SoundPlayer that is
        /// currently Playing. The event is raised before the player pauses.
        /// </summary>
        public void Pause()
        {
            var sound = playbackDevice?.MasterMixer.Components.FirstOrDefault() as SoundPlayer;
            if (sound != null && sound.State == PlaybackState.Playing)
            {
                StateChanged?.Invoke(this, new SoundEventArgs { IsPaused = true, IsPlaying = false });
                sound.Pause();
            }
        }

        /// <summary>
        /// The mirror of Pause: only a first component in the Paused state is restarted.
        /// </summary>
        public void Resume()
        {
            var sound = playbackDevice?.MasterMixer.Components.FirstOrDefault() as SoundPlayer;
            if (sound != null && sound.State == PlaybackState.Paused)
            {
                StateChanged?.Invoke(this, new SoundEventArgs { IsPaused = false, IsPlaying = true });
                sound.Play();
            }
        }
        #endregion

        /// <summary>
        /// The whole response body is held in memory. The MemoryStream around it can be disposed on
        /// return because the decoded WAV is a separate stream.
        /// </summary>
        private async Task<Stream> GetOggStreamFromUrl(string url)
        {
            var oggData = await httpClient.GetByteArrayAsync(url);

            using var oggStream = new MemoryStream(oggData);
            return await GetOggStream(oggStream);
        }

        /// <summary>
        /// The file stream is disposed in finally, after decoding has finished reading it, whether
        /// or not decoding succeeds.
        /// </summary>
        private async Task<Stream> GetOggStreamFromFile(string path)
        {
            var oggStream = File.OpenRead(path);
            try
            {
                return await GetOggStream(oggStream);
            }
            finally
            {
                await oggStream.DisposeAsync();
            }
        }

        /// <summary>
        /// Decodes the entire Vorbis input into a 16-bit PCM WAV file in memory. The returned
        /// stream is not disposed here; it belongs to the provider that plays it.
        /// </summary>
        private async Task<Stream> GetOggStream(Stream oggStream)
        {
            MemoryStream pcmStream = new();
            VorbisWaveReader vorbisReader = new(oggStream, false);
            try
            {
                var waveProvider = vorbisReader.ToSampleProvider().ToWaveProvider16();
                WaveFileWriter.WriteWavFileToStream(pcmStream, waveProvider);
                // Rewinds to the start so the provider reads from the WAV header rather than from
                // the end of the data just written.
                pcmStream.Position = 0;
                return pcmStream;
            }
            finally
            {
                await vorbisReader.DisposeAsync();
            }
        }

        /// <summary>
        /// Plays a caller-supplied stream as-is, so it must already be in a format
        /// StreamDataProvider can decode. Old sounds are cleared first, as in the other play
        /// methods.
        /// </summary>
        public void PlaySound(Stream soundStream)
        {
            if (audioEngine == null || playbackDevice == null)
            {
                return;
            }

            try
            {
                StopAndDisposeOldStreams();
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error disposing old streams");
            }

            try
            {
                StreamDataProvider soundProvider = new(audioEngine, audioFormat, soundStream);
                PlaySound(soundProvider);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error playing stream");
            }
        }

        /// <summary>
        /// Shared final step of every play method. The playing state is raised before the player
        /// starts, and the handler is attached before Play so that a sound which ends at once is
        /// still removed and disposed.
        /// </summary>
        private void PlaySound(ISoundDataProvider soundDataProvider)
        {
            if (audioEngine == null || playbackDevice == null)
            {
                return;
            }

            StateChanged?.Invoke(this, new SoundEventArgs { IsPaused = false, IsPlaying = true });
            SoundPlayer player = new(audioEngine, playbackDevice.Format, soundDataProvider);
            soundDataProviders.TryAdd(player, soundDataProvider);

            player.PlaybackEnded += Player_PlaybackEnded;
            playbackDevice.MasterMixer.AddComponent(player);
            player.Play();
        }

        /// <summary>
        /// ConcurrentDictionary.Keys returns a snapshot, so removing entries inside the loop is
        /// allowed. The stopped event fires even when the map was empty.
        /// </summary>
        private void StopAndDisposeOldStreams()
        {
            foreach (var sound in soundDataProviders.Keys)
            {
                ((ISoundPlayer)sound).Stop();
                playbackDevice?.MasterMixer.RemoveComponent(sound);

                soundDataProviders.TryRemove(sound, out var oldSound);
                oldSound?.Dispose();
            }

            StateChanged?.Invoke(this, new SoundEventArgs { IsPaused = false, IsPlaying = false });
        }

        /// <summary>
        /// The sender is the player that finished. If StopAndDisposeOldStreams already removed it,
        /// TryRemove finds nothing and no second Dispose happens. The stopped state is raised in
        /// either case.
        /// </summary>
        private void Player_PlaybackEnded(object? sender, EventArgs e)
        {
            // Find & cast a reference to the SoundComponent
            SoundComponent? component = (SoundComponent?)sender;

            // If the reference to SoundComponent is successfully setup, then just go with it
            if (component != null)
            {
                playbackDevice?.MasterMixer.RemoveComponent(component);

                // Also disposing the sound data provider
                soundDataProviders.TryRemove(component, out var oldSound);
                oldSound?.Dispose();
            }

            StateChanged?.Invoke(this, new SoundEventArgs { IsPaused = false, IsPlaying = false });
        }

        #region Properties

        /// <summary>
        /// Uses the mixer's 0-to-1 scale, not the percentage passed to Init. It reads 0 and ignores
        /// writes while there is no device.
        /// </summary>
        public float Volume
        {
            get => playbackDevice?.MasterMixer.Volume ?? 0;
            set
            {
                if (playbackDevice != null)
                {
                    playbackDevice.MasterMixer.Volume = value;
                }
            }
        }

        #endregion

        #region Devices

        /// <summary>
        /// Returns an empty list when the engine failed to start.
        /// </summary>
        public List<PlaybackDevice> GetDevices()
        {
            List<PlaybackDevice> result = [];

            if (audioEngine != null)
            {
                foreach (var device in audioEngine.PlaybackDevices)
                {
                    result.Add(new PlaybackDevice
                    {
                        Id = device.Id,
                        Name = device.Name,
                        IsDefault = device.IsDefault,
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when there is no device or the device carries no Info.
        /// </summary>
        public PlaybackDevice? GetDevice()
        {
            if (playbackDevice != null && playbackDevice.Info.HasValue)
            {
                return new PlaybackDevice
                {
                    Id = playbackDevice.Info.Value.Id,
                    Name = playbackDevice.Info.Value.Name,
                    IsDefault = playbackDevice.Info.Value.IsDefault
                };
            }

            return null;
        }

        /// <summary>
        /// Matches by Id; an unknown Id leaves the current device untouched. An existing device is
        /// stopped, switched and restarted; otherwise a new one is created with audioFormat.
        /// </summary>
        public void SetDevice(PlaybackDevice device)
        {
            if (audioEngine == null)
            {
                return;
            }

            var soundflowDevice = audioEngine.PlaybackDevices
                .Select(d => (DeviceInfo?)d)
                .FirstOrDefault(d => d?.Id == device.Id);

            if (soundflowDevice == null)
            {
                return;
            }

            try
            {
                if (playbackDevice != null)
                {
                    playbackDevice.Stop();
                    playbackDevice = audioEngine.SwitchDevice(playbackDevice, soundflowDevice.Value);
                    playbackDevice.Start();
                }
                else
                {
                    playbackDevice = audioEngine.InitializePlaybackDevice(soundflowDevice, audioFormat);
                    playbackDevice.Start();
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Unable to initialize playback device");
            }
        }

        /// <summary>
        /// Same flow as SetDevice, but it picks the device the engine flags as default and does
        /// nothing if none is flagged.
        /// </summary>
        public void SetDefaultDevice()
        {
            if (audioEngine == null)
            {
                return;
            }

            var device = audioEngine.PlaybackDevices
                .Select(d => (DeviceInfo?)d)
                .FirstOrDefault(d => d?.IsDefault == true);

            if (device == null)
            {
                return;
            }

            try
            {
                if (playbackDevice != null)
                {
                    playbackDevice.Stop();
                    playbackDevice = audioEngine.SwitchDevice(playbackDevice, device.Value);
                    playbackDevice.Start();
                }
                else
                {
                    playbackDevice = audioEngine.InitializePlaybackDevice(device, audioFormat);
                    playbackDevice.Start();
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Unable to initialize playback device");
            }
        }

        #endregion

        #region IDisposable

        private bool disposedValue;

        /// <summary>
        /// The device is stopped even when called with disposing false, because its audio thread
        /// must halt before shutdown. Managed disposal of the engine and device runs only from
        /// Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // We really need to stop the audio thread here, otherwise closing will crash
                playbackDevice?.Stop();

                if (disposing)
                {
                    audioEngine?.Dispose();
                    playbackDevice?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
