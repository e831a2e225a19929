using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Spectr.Helpers
{
    /// <summary>
    /// The canonical 44-byte header of a PCM wave file: the RIFF chunk, a 16-byte "fmt " chunk and
    /// the head of the "data" chunk. All numbers are little-endian.
    /// </summary>
    public class WavHeader
    {
        private const string RiffId = "RIFF";
        private const string WaveId = "WAVE";
        private const string FmtId = "fmt ";
        private const string DataId = "data";
        private const ushort PcmFormat = 1;
        private const uint PcmFmtChunkSize = 16;

        /// <summary>
        /// Bytes of the header that follow the RIFF chunk size field and count toward it.
        /// </summary>
        private const uint HeaderSizeAfterChunkSize = 36;

        private string _chunkId;
        private uint _chunkSize;
        private string _format;
        private string _subchunk1Id;
        private uint _subchunk1Size;
        private ushort _audioFormat;
        private ushort _blockAlign;
        private string _subchunk2Id;

        private WavHeader()
        {
        }

        /// <summary>
        /// Header of a PCM file holding samplesPerChannel samples of each channel.
        /// </summary>
        public WavHeader(ushort channels, uint sampleRate, int samplesPerChannel, ushort bitsPerSample)
        {
            var bytesPerSample = (uint)(bitsPerSample / 8);
            _chunkId = RiffId;
            _format = WaveId;
            _subchunk1Id = FmtId;
            _subchunk1Size = PcmFmtChunkSize;
            _audioFormat = PcmFormat;
            NumChannels = channels;
            SampleRate = sampleRate;
            ByteRate = sampleRate * channels * bytesPerSample;
            _blockAlign = (ushort)(channels * bytesPerSample);
            BitsPerSample = bitsPerSample;
            _subchunk2Id = DataId;
            Subchunk2Size = (uint)samplesPerChannel * channels * bytesPerSample;
            _chunkSize = HeaderSizeAfterChunkSize + Subchunk2Size;
        }

        public ushort NumChannels { get; private set; }

        /// <summary>
        /// Samples per second of each channel.
        /// </summary>
        public uint SampleRate { get; set; }

        /// <summary>
        /// Bytes per second of all channels together.
        /// </summary>
        public uint ByteRate { get; set; }

        public ushort BitsPerSample { get; private set; }

        /// <summary>
        /// Size in bytes of the sample data that follows the header.
        /// </summary>
        public uint Subchunk2Size { get; private set; }

        /// <summary>
        /// True for a PCM file of one or two channels with 16- or 24-bit samples.
        /// </summary>
        public bool FormatIsOk()
        {
            return _chunkId == RiffId
                   && _format == WaveId
                   && _subchunk1Id == FmtId
                   && _subchunk2Id == DataId
                   && _audioFormat == PcmFormat
                   && (NumChannels == 1 || NumChannels == 2)
                   && (BitsPerSample == 16 || BitsPerSample == 24);
        }

        /// <summary>
        /// Samples per channel, e.g. 2048 for 12288 bytes of 24-bit stereo.
        /// </summary>
        public int Length()
        {
            return (int)(Subchunk2Size / (NumChannels * (uint)(BitsPerSample / 8)));
        }

        /// <summary>
        /// Writes the 44 header bytes at the stream's position and leaves the stream open.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes(_chunkId));
                writer.Write(_chunkSize);
                writer.Write(Encoding.ASCII.GetBytes(_format));
                writer.Write(Encoding.ASCII.GetBytes(_subchunk1Id));
                writer.Write(_subchunk1Size);
                writer.Write(_audioFormat);
                writer.Write(NumChannels);
                writer.Write(SampleRate);
                writer.Write(ByteRate);
                writer.Write(_blockAlign);
                writer.Write(BitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes(_subchunk2Id));
                writer.Write(Subchunk2Size);
            }
        }

        /// <summary>
        /// Reads the 44 header bytes at the stream's position and leaves the stream open after
        /// them; throws EndOfStreamException when the stream is shorter.
        /// </summary>
        internal static WavHeader Read(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                string ReadId() => Encoding.ASCII.GetString(reader.ReadBytes(4));

                return new WavHeader
                {
                    _chunkId = ReadId(),
                    _chunkSize = reader.ReadUInt32(),
                    _format = ReadId(),
                    _subchunk1Id = ReadId(),
                    _subchunk1Size = reader.ReadUInt32(),
                    _audioFormat = reader.ReadUInt16(),
                    NumChannels = reader.ReadUInt16(),
                    SampleRate = reader.ReadUInt32(),
                    ByteRate = reader.ReadUInt32(),
                    _blockAlign = reader.ReadUInt16(),
                    BitsPerSample = reader.ReadUInt16(),
                    _subchunk2Id = ReadId(),
                    Subchunk2Size = reader.ReadUInt32()
                };
            }
        }
    }

    /// <summary>
    /// Stream and array helpers for reading and writing wave files.
    /// </summary>
    public static class WavStreamExtensions
    {
        public static WavHeader ReadWaveHeader(this Stream stream)
        {
            return WavHeader.Read(stream);
        }

        /// <summary>
        /// Fills the whole buffer from the stream; throws EndOfStreamException when the stream
        /// ends first.
        /// </summary>
        public static void ReadFromStreamToArray(this Stream stream, byte[] buffer)
        {
            var offset = 0;
            while (offset < buffer.Length)
            {
                var read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    throw new EndOfStreamException();
                offset += read;
            }
        }

        /// <summary>
        /// Reads length signed little-endian samples of bitsPerSample bits each, starting at sample
        /// index segment * length; e.g. segment 1 of length 2048 reads samples 2048 to 4095.
        /// </summary>
        public static double[] ReadSignalData(this byte[] source, ushort bitsPerSample, int length, int segment = 0)
        {
            var bytesPerSample = bitsPerSample / 8;
            var result = new double[length];
            var offset = segment * length * bytesPerSample;
            for (var i = 0; i < length; i++, offset += bytesPerSample)
            {
                long value = 0;
                for (var b = 0; b < bytesPerSample; b++)
                    value |= (long)source[offset + b] << (8 * b);

                // Sign extension from the sample's top bit.
                var shift = 64 - bitsPerSample;
                result[i] = (value << shift) >> shift;
            }

            return result;
        }

        /// <summary>
        /// Writes length samples of the signal as signed little-endian integers of bitsPerSample
        /// bits; values are rounded and clipped to that range, and missing samples are written as
        /// zero.
        /// </summary>
        public static void WriteSignalData(this BinaryWriter writer, IReadOnlyList<double> signal,
            ushort bitsPerSample, int length)
        {
            for (var i = 0; i < length; i++)
                WriteSample(writer, i < signal.Count ? signal[i] : 0, bitsPerSample);
        }

        /// <summary>
        /// Writes length samples of two channels interleaved, as a stereo wave file stores them:
        /// first channel, second channel, first channel, and so on.
        /// </summary>
        public static void WriteSignalData(this BinaryWriter writer, IReadOnlyList<double> signal1,
            IReadOnlyList<double> signal2, ushort bitsPerSample, int length)
        {
            for (var i = 0; i < length; i++)
            {
                WriteSample(writer, i < signal1.Count ? signal1[i] : 0, bitsPerSample);
                WriteSample(writer, i < signal2.Count ? signal2[i] : 0, bitsPerSample);
            }
        }

        private static void WriteSample(BinaryWriter writer, double sample, ushort bitsPerSample)
        {
            var max = (1L << (bitsPerSample - 1)) - 1;
            var min = -max - 1;
            var value = (long)Math.Round(sample);
            if (value > max)
                value = max;
            else if (value < min)
                value = min;

            for (var b = 0; b < bitsPerSample / 8; b++)
                writer.Write((byte)(value >> (8 * b)));
        }
    }
}
