/*
 * Checks photo capture and the gallery at a 9x16 resolution, which is written before each test
 * starts the mod. The Photo helper sets pitch and camera through Program.Do, takes a photo, and
 * classifies the newest image by its orientation and by whether its top-left pixel is sky blue.
 * The gallery test builds three photos of alternating orientation, then reads back the index and
 * texture width after each button press.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PhoneHost;
using UnityEngine;
using Xunit;
using Color = System.Drawing.Color;
using Phone = PhoneStuff.PhoneStuff;

namespace PhoneStuff.Tests
{
    public class PhotoTests : PhoneTest
    {
        public PhotoTests() => Resolution(9, 16);

        [Fact]
        public void TakePhoto_saves_a_png_at_the_configured_size_first_in_the_gallery()
        {
            var older = Path.Combine(Folder("Images"), "older.png");
            // An empty file is enough to appear in the gallery list; after the new photo it must
            // sit at index 1, behind the newest.
            File.WriteAllBytes(older, new byte[0]);
            var phone = Start();

            phone.TakePhoto();
            Engine.RunFrames(0.2f);

            Assert.Equal(older, phone.imgs[1]);
            Assert.Equal("9x16", Program.Size(phone.imgs[0]));
            // The phone holds the same list instance as EmbeddedStuff, so a photo added through
            // either is seen by both.
            Assert.Same(phone.imgs, EmbeddedStuff.imgs);
        }

        [Fact]
        public void TakeDelayedPhoto_saves_only_after_the_stored_delay()
        {
            var phone = Start();
            phone.TakeDelayedPhoto();
            // The stored delay is 3 s, so no file exists at 2.6 s and one does by 3.3 s.
            Engine.RunFrames(2.6f);
            Assert.Empty(Directory.GetFiles(Folder("Images")));
            Engine.RunFrames(0.7f);
            Assert.Single(Directory.GetFiles(Folder("Images")));
        }

        [Fact]
        public void Photo_turns_with_the_pitch_and_the_front_camera_turns_the_other_way()
        {
            var phone = Start();
            Assert.Equal("sky up", Photo(phone, 0, "back"));
            Assert.Equal("sky right", Photo(phone, 250, "back"));
            Assert.Equal("sky left", Photo(phone, 60, "back"));
            Assert.Equal("sky left", Photo(phone, 250, "front"));
            Assert.Equal("sky right", Photo(phone, 60, "front"));
        }

        private static string Photo(Phone phone, float pitch, string camera)
        {
            Program.Do(phone, $"tilt={pitch}");
            Program.Do(phone, $"camera={camera}");
            phone.TakePhoto();
            Engine.RunFrames(0.1f);
            using (var photo = new Bitmap(phone.imgs[0]))
            {
                var skyFirst = photo.GetPixel(0, 0).ToArgb() == Color.SkyBlue.ToArgb();
                // Portrait output can only be sky up or sky down; landscape output is told apart
                // by which side holds the sky.
                if (photo.Width < photo.Height)
                    return skyFirst ? "sky up" : "sky down";
                return skyFirst ? "sky left" : "sky right";
            }
        }

        [Fact]
        public void Gallery_shows_the_newest_and_steps_clamped_at_both_ends()
        {
            var phone = Start();
            var screen = phone.transform.Find("Gallery Screen").GetComponent<MeshRenderer>().material;
            phone.Gallery();
            phone.NextImage();
            phone.PreviousImage();
            // With an empty gallery, both steps leave the index at 0 and no texture is shown.
            Assert.Equal(0, phone.currentImage);
            Assert.Null(screen.mainTexture);

            foreach (var pitch in new[] { 0, 250, 0 })
            {
                Program.Do(phone, $"tilt={pitch}");
                phone.TakePhoto();
                Engine.RunFrames(1.05f);
            }
            var shown = new Action[] { phone.Gallery, phone.PreviousImage, phone.PreviousImage, phone.PreviousImage, phone.NextImage, phone.NextImage, phone.NextImage }
                .Select(press => { press(); return $"{phone.currentImage}:{screen.mainTexture.width}"; });

            // Pitch 0 gives width 9 and pitch 250 gives width 16, so newest first the gallery
            // holds 9, 16, 9. Previous walks toward older images and stops at index 2; Next walks
            // back and stops at 0.
            Assert.Equal(new[] { "0:9", "1:16", "2:9", "2:9", "1:16", "0:9", "0:9" }, shown);
        }
    }
}
