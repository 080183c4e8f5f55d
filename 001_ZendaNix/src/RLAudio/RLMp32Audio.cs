using System;
using System.Collections.Generic;
using System.IO;

using NLayer;
using UnityEngine;

namespace RLAudio
{
    /// <summary>
    /// Turns the MP3 payload of a CT7Audio block into an AudioClip holding the decoded PCM.
    /// </summary>
    class RLMp32Audio
    {
        /// <summary>
        /// Decodes aData and sets kClip. Returns false on empty input or when nothing decodes.
        /// </summary>
        public bool ConvertToAudioClip(byte[] aData, ref AudioClip kClip)
        {
            if (aData == null || aData.Length == 0)
                return false;

            try
            {
                using (MpegFile kFile = new MpegFile(new MemoryStream(aData)))
                {
                    List<float> kSamples = new List<float>();
                    float[] aBuffer = new float[4096];
                    int nRead;
                    while ((nRead = kFile.ReadSamples(aBuffer, 0, aBuffer.Length)) > 0)
                    {
                        for (int i = 0; i < nRead; i++)
                            kSamples.Add(aBuffer[i]);
                    }

                    int nChannels = kFile.Channels;
                    if (kSamples.Count < nChannels || nChannels <= 0)
                        return false;

                    kClip = AudioClip.Create("CTAudio", kSamples.Count / nChannels, nChannels, kFile.SampleRate, false);
                    kClip.SetData(kSamples.ToArray(), 0);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                return false;
            }

            return true;
        }
    }
}
