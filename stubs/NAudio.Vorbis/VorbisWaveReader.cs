// Stand-in for the NAudio.Vorbis package, which no registry here serves: a small replacement with
// only the members the program calls, decoding through the served NVorbis.
using NAudio.Wave;

using NVorbis;

namespace NAudio.Vorbis;

/// <summary>Reads an Ogg Vorbis stream as 32-bit float samples.</summary>
public class VorbisWaveReader : WaveStream, ISampleProvider
{
    private readonly VorbisReader reader;

    public VorbisWaveReader(Stream sourceStream, bool closeOnDispose)
    {
        reader = new VorbisReader(sourceStream, closeOnDispose);
        WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(reader.SampleRate, reader.Channels);
    }

    public override WaveFormat WaveFormat { get; }

    public override long Length => reader.TotalSamples * WaveFormat.BlockAlign;

    public override long Position
    {
        get => reader.SamplePosition * WaveFormat.BlockAlign;
        set => reader.SamplePosition = value / WaveFormat.BlockAlign;
    }

    public int Read(float[] buffer, int offset, int count) => reader.ReadSamples(buffer, offset, count);

    public override int Read(byte[] buffer, int offset, int count)
    {
        var samples = new float[count / sizeof(float)];
        var read = Read(samples, 0, samples.Length);
        Buffer.BlockCopy(samples, 0, buffer, offset, read * sizeof(float));
        return read * sizeof(float);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            reader.Dispose();
        }
        base.Dispose(disposing);
    }
}
