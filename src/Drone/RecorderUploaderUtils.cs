/*
 * StartRecording and StopAndUpload share the clip and device fields, so they work only when called
 * in that order. StopAndUpload reads the captured frames, encodes them, saves the result, then
 * drops the clip, which makes a second stop a no-op.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// 麦克风录音：StartRecording 开始录音；StopAndUpload 停止录音，把录到的部分编码为 16 位 PCM 的
    /// WAV，字节放在 wavBytes，并写入临时文件 tempFilePath，供调用方上传。没有在录音时调用不做任何事。
    /// </summary>
    [Serializable]
    public class RecorderUploaderUtils
    {
        [Tooltip("最长录音时长（秒），录满自动停止")]
        public int maxRecordSeconds = 60;
        [Tooltip("采样率")]
        public int frequency = 16000;

        public string tempFilePath;
        public byte[] wavBytes;

        private AudioClip _clip;
        private string _device;

        public void StartRecording()
        {
            // With no microphone the clip stays null, so a later StopAndUpload returns at once.
            if (Microphone.devices.Length == 0)
            {
                Debug.LogWarning("没有可用的麦克风");
                return;
            }
            _device = Microphone.devices[0];
            // The clip does not loop, so recording stops by itself once maxRecordSeconds is
            // reached.
            _clip = Microphone.Start(_device, false, maxRecordSeconds, frequency);
        }

        public void StopAndUpload()
        {
            if (_clip == null) return;
            // A recording that filled the clip has already stopped, so the whole clip is used.
            int length = Microphone.IsRecording(_device) ? Microphone.GetPosition(_device) : _clip.samples;
            // End comes after the position is read, because the length has to be taken while the
            // device is still recording.
            Microphone.End(_device);
            // Frames times channels; for example, 3 s at 16000 Hz mono gives 48000 floats.
            var samples = new float[length * _clip.channels];
            _clip.GetData(samples, 0);
            wavBytes = ToWav(samples, _clip.channels, _clip.frequency);
            // Always the same file name, so each stop overwrites the previous recording.
            tempFilePath = Path.Combine(Application.temporaryCachePath, "record.wav");
            File.WriteAllBytes(tempFilePath, wavBytes);
            // Dropping the clip makes a repeated stop return early.
            _clip = null;
        }

        private static byte[] ToWav(float[] samples, int channels, int frequency)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is 36 header bytes plus the data bytes; 48000 samples give 96000
                // data bytes, so 96036 is written here.
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(frequency);
                // Byte rate: 16000 Hz × 1 channel × 2 bytes = 32000.
                writer.Write(frequency * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (var sample in samples)
                    writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
