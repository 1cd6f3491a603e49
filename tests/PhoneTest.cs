/*
 * Gives each test instance its own UserData folder and brings the mod up in the order Load, Scene,
 * Spawn. It also writes the resolution config and the WAV fixtures that the tests read. Parallel
 * test runs are off for the assembly because the user data path is one static value shared by
 * every test.
 */
using System;
using System.IO;
using System.Text;
using MelonLoader;
using PhoneHost;
using Xunit;
using Phone = PhoneStuff.PhoneStuff;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhoneStuff.Tests
{
    /// <summary>Each test gets an empty UserData folder and starts the mod as the example does.</summary>
    public abstract class PhoneTest
    {
        protected readonly string phoneDir;

        protected PhoneTest()
        {
            // A fresh GUID in N format for each test instance keeps one test's files out of the
            // next.
            MelonUtils.UserDataDirectory = Path.Combine(Path.GetTempPath(), "phone-tests", Guid.NewGuid().ToString("N"));
            phoneDir = Path.Combine(MelonUtils.UserDataDirectory, "B-Phone");
        }

        protected string Folder(string name) => Directory.CreateDirectory(Path.Combine(phoneDir, name)).FullName;

        protected static Phone Start()
        {
            Program.Scene(Program.Load());
            return Program.Spawn();
        }

        protected void Resolution(int width, int height)
        {
            Directory.CreateDirectory(phoneDir);
            // Written before Load, so Load keeps these values instead of writing its own.
            File.WriteAllText(Path.Combine(phoneDir, "PhotoResolution.cfg"), $"[Resolution]\nWidth = {width}\nHeight = {height}\n");
        }

        /// <summary>A silent 8 kHz mono 8-bit WAV file.</summary>
        protected static void Wav(string path, int seconds)
        {
            const int rate = 8000;
            var size = rate * seconds;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: 36 header bytes plus the data.
                // For example, 2 seconds gives 16000 data bytes and 16036 here.
                w.Write(36 + size);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                // The byte rate equals the sample rate because each sample is one byte on one
                // channel.
                w.Write(rate);
                w.Write((short)1);
                w.Write((short)8);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(size);
                w.Write(new byte[size]);
            }
        }
    }
}
