/*
 * Puts WAV files or empty video files into the per-test Music and Videos folders, starts the phone
 * and calls its shuffle methods. It then advances engine time and checks which clip or URL the
 * phone's audio source and video player hold. Which file plays first is random, so the tests
 * compare against whichever one came up.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace PhoneStuff.Tests
{
    public class ShuffleTests : PhoneTest
    {
        [Fact]
        public void ShuffleMusic_plays_a_song_and_another_one_second_before_its_end()
        {
            Wav(Path.Combine(Folder("Music"), "short.wav"), 2);
            Wav(Path.Combine(Folder("Music"), "long.wav"), 3);
            var source = Start().transform.Find("Shuffle(Audio)").GetComponent<AudioSource>();
            source.GetComponentInParent<PhoneStuff>().ShuffleMusic();
            Engine.RunFrames(0.2f);
            var first = source.clip;
            Assert.True(source.isPlaying);
            // Length is checked against the file that was picked: 2 s for short, 3 s for long.
            Assert.Equal(first.name == "short" ? 2 : 3, first.length, 3);

            // Stopping 1.3 s short of the clip length and then going 0.6 s further brackets the
            // point one second before its end. With only two files, the next pick must be the
            // other one.
            Engine.RunFrames(first.length - 1.3f);
            Assert.Same(first, source.clip);
            Engine.RunFrames(0.6f);
            Assert.NotEqual(first.name, source.clip.name);
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void ShuffleMusic_still_plays_after_a_file_that_cannot_be_loaded()
        {
            File.WriteAllText(Path.Combine(Folder("Music"), "broken.mp3"), "not a wav");
            var phone = Start();
            var source = phone.transform.Find("Shuffle(Audio)").GetComponent<AudioSource>();
            phone.ShuffleMusic();
            Engine.RunFrames(0.2f);
            Assert.False(source.isPlaying);

            // This file is added after the phone started, so the second call is expected to find
            // it.
            Wav(Path.Combine(Folder("Music"), "song.wav"), 3);
            phone.ShuffleMusic();
            Engine.RunFrames(0.2f);
            Assert.Equal("song", source.clip.name);
        }

        [Fact]
        public void ShuffleVideo_plays_a_video_and_another_at_its_end()
        {
            foreach (var name in new[] { "a.mp4", "b.mp4", "c.mp4" })
                File.WriteAllBytes(Path.Combine(Folder("Videos"), name), new byte[0]);
            var phone = Start();
            var player = phone.transform.Find("Shuffle(Video)").GetComponent<VideoPlayer>();

            phone.ShuffleVideo();
            // Read without running any frames, so the URL is set during the call itself.
            var first = player.url;
            Assert.StartsWith(Folder("Videos"), first);
            Engine.RunFrames(3);

            Assert.True(player.isPlaying);
            Assert.NotEqual(first, player.url);
        }

        [Fact]
        public void Shuffles_play_nothing_from_empty_folders()
        {
            var phone = Start();
            phone.ShuffleMusic();
            phone.ShuffleVideo();
            Engine.RunFrames(0.2f);
            Assert.False(phone.transform.Find("Shuffle(Audio)").GetComponent<AudioSource>().isPlaying);
            Assert.Null(phone.transform.Find("Shuffle(Video)").GetComponent<VideoPlayer>().url);
        }
    }
}
