/*
 * Checks what the mod does on load, on scene load and on spawning a phone, against files in the
 * per-test UserData folder. Load creates the folders, lists the gallery, loads the explosion
 * assets and settles the resolution file. Scene rescans the media folders. Spawn hands the phone
 * its settings, cameras, audio routing and the shared image list.
 */
using System;
using System.IO;
using System.Linq;
using MelonLoader;
using ModThatIsNotMod;
using PhoneHost;
using UnityEngine;
using Xunit;

namespace PhoneStuff.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void Mod_info_comes_from_the_MelonInfo_attribute()
        {
            Assert.Equal("Phone Stuff 1.0.0 by Jordan & Casey", Program.ModInfo());
        }

        [Fact]
        public void Load_makes_the_folders_lists_the_gallery_newest_first_loads_the_explosion_and_writes_the_resolution()
        {
            var images = Folder("Images");
            File.WriteAllBytes(Path.Combine(images, "new.png"), new byte[0]);
            File.WriteAllBytes(Path.Combine(images, "old.png"), new byte[0]);
            // Back-dating old.png makes it the older file, so newest-first order puts new.png
            // first.
            File.SetLastWriteTime(Path.Combine(images, "old.png"), DateTime.Now.AddDays(-1));

            Program.Load();

            Assert.True(Directory.Exists(Path.Combine(phoneDir, "Music")) && Directory.Exists(Path.Combine(phoneDir, "Videos")));
            Assert.Equal(new[] { "new.png", "old.png" }, EmbeddedStuff.imgs.Select(Path.GetFileName));
            Assert.NotNull(EmbeddedStuff.ExplosionPrefab.GetComponent<ParticleSystem>());
            Assert.Equal(3, EmbeddedStuff.ExplosionSounds.Count(s => s != null));
            // With no config file present, Load writes 1440 by 2560.
            Assert.Equal(new[] { "[Resolution]", "Width = 1440", "Height = 2560" }, File.ReadAllLines(Path.Combine(phoneDir, "PhotoResolution.cfg")));
        }

        [Fact]
        public void Load_keeps_the_resolution_already_in_the_file()
        {
            // A file written before Load must survive unchanged and supply the preference value.
            Resolution(720, 1280);
            Program.Load();
            Assert.Equal(720, MelonPreferences.GetEntryValue<int>("Resolution", "Width"));
            Assert.Equal(new[] { "[Resolution]", "Width = 720", "Height = 1280" }, File.ReadAllLines(Path.Combine(phoneDir, "PhotoResolution.cfg")));
        }

        [Fact]
        public void Scene_load_rescans_music_videos_and_images()
        {
            var mod = Program.Load();
            // Files named added, with no extension, are created after Load, so only the rescan in
            // Scene can list them. Each list must hold exactly that one file.
            var added = new[] { "Music", "Videos", "Images" }.Select(f => Path.Combine(Folder(f), "added")).ToArray();
            foreach (var file in added)
                File.WriteAllBytes(file, new byte[0]);

            Program.Scene(mod);

            Assert.Equal(added, new[] { EmbeddedStuff.music.Single(), EmbeddedStuff.videos.Single(), EmbeddedStuff.imgs.Single() });
        }

        [Fact]
        public void Spawned_phone_takes_its_stored_delay_finds_its_parts_and_plays_through_the_sfx_mixer()
        {
            var phone = Start();
            Assert.Equal(3, phone.defaultDelay);
            // Order matters: the back camera is expected before the front one.
            Assert.Equal(new[] { "Camera Back", "Camera Front" }, phone.cameras.Select(c => c.name));
            Assert.All(new[] { "Shuffle(Audio)", "Shuffle(Video)" },
                part => Assert.Same(Audio.sfxMixer, phone.transform.Find(part).GetComponent<AudioSource>().outputAudioMixerGroup));
            Assert.Same(EmbeddedStuff.imgs, phone.imgs);
        }
    }
}
