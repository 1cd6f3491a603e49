// Small working replacement of the AudioImportLib mod's audio file loader: reads a WAV file's header
// into a clip named after the file, its length in seconds. Null, never a throw, for what it cannot read.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace AudioImportLib
{
    public static class API
    {
        public static AudioClip LoadAudioClip(string filePath, bool dontDestroyOnLoad = true)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                        return null;
                    reader.ReadInt32();
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                        return null;
                    var byteRate = 0;
                    while (true)
                    {
                        var chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        var size = reader.ReadInt32();
                        if (chunk == "data")
                            return byteRate <= 0 ? null : new AudioClip { name = Path.GetFileNameWithoutExtension(filePath), length = (float)size / byteRate };
                        var body = reader.ReadBytes(size + size % 2);
                        if (chunk == "fmt ")
                            byteRate = BitConverter.ToInt32(body, 8);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
