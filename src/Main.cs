/*
 * Runs a handheld phone object that plays random music and videos from user-data folders, takes
 * photos into an images folder, pages through saved photos and can explode. Static fields on
 * EmbeddedStuff are filled when the assembly loads and again on each scene initialization: file
 * lists, a newest-first photo list, and an explosion prefab and sounds from an embedded asset
 * bundle. Each phone component copies those statics by reflection in Start and finds its child
 * audio source, video player, cameras and gallery screen by name. The other public methods rely on
 * the references Start sets. Music and video each chain through a watcher coroutine that starts
 * the next random file when the current one finishes.
 */
using HarmonyLib;
using MelonLoader;
using ModThatIsNotMod;
using ModThatIsNotMod.MonoBehaviours;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Video;
using Image = System.Drawing.Image;

namespace PhoneStuff
{
    /// <summary>
    /// Attached to each phone object. The lists and arrays it reads come from EmbeddedStuff's
    /// statics. The imgs list is taken by reference, so photo inserts also change the static list
    /// until LoadImages replaces that list with a new one.
    /// </summary>
    public class PhoneStuff : MonoBehaviour
    {
        /// <summary>
        /// Copied from the static list in Start and re-read from the Videos folder on each
        /// ShuffleVideo.
        /// </summary>
        public string[] videos = null;
        private AudioSource audioSource;
        private VideoPlayer videoPlayer;
        /// <summary>
        /// Back and front cameras found in Start. PhotoCoroutine uses the first if its object is
        /// active and otherwise the second.
        /// </summary>
        public Camera[] cameras = null;
        public List<AudioClip> audioClips = new List<AudioClip>();
        /// <summary>
        /// Full paths, newest first; currentImage indexes into it, with 0 as the newest photo.
        /// </summary>
        public List<string> imgs = new List<string>();

        /// <summary>
        /// Static, so all phones share one prefab and sound set. PlayClip is static and reads
        /// ExplosionSounds directly.
        /// </summary>
        public static GameObject ExplosionPrefab;
        public static AudioClip[] ExplosionSounds;

        private MeshRenderer plane = null;
        /// <summary>
        /// Texture this component loaded onto the gallery screen. It is destroyed when replaced so
        /// repeated paging does not pile up textures.
        /// </summary>
        private Texture2D shown = null;
        public int currentImage = 0;
        private string[] music = null;

        /// <summary>
        /// Path of the last chosen song, so the next pick can skip it when more than one file
        /// exists.
        /// </summary>
        private string curSong = "";
        /// <summary>
        /// Set while MusicCoroutine picks and loads a song; a second start during that time exits
        /// at once.
        /// </summary>
        private bool loading = false;

        public int defaultDelay = 5;
        /// <summary>
        /// Handles of the running AudioQueue and VideoQueue coroutines. They are stopped before a
        /// new song or video starts, so only one watcher can chain the next file.
        /// </summary>
        public object aQueue = null;
        public object vQueue = null;

        public PhoneStuff(IntPtr intPtr) : base(intPtr) { }
        public void Awake()
        {
            CustomMonoBehaviourHandler.SetFieldValues(this);
        }

        public void Start()
        {
            // AccessTools.all lets GetField find the public static fields, and GetValue(null)
            // reads them because they are static.
            audioClips = (List<AudioClip>)typeof(EmbeddedStuff).GetField("audioClips", AccessTools.all).GetValue(null);
            imgs = (List<string>)typeof(EmbeddedStuff).GetField("imgs", AccessTools.all).GetValue(null);
            music = (string[])typeof(EmbeddedStuff).GetField("music", AccessTools.all).GetValue(null);
            videos = (string[])typeof(EmbeddedStuff).GetField("videos", AccessTools.all).GetValue(null);
            ExplosionPrefab = (GameObject)typeof(EmbeddedStuff).GetField("ExplosionPrefab", AccessTools.all).GetValue(null);
            ExplosionSounds = (AudioClip[])typeof(EmbeddedStuff).GetField("ExplosionSounds", AccessTools.all).GetValue(null);


            // Searches include inactive children (true). Audio and video are matched by exact
            // object name, cameras by name prefix. First on the gallery screen throws if no child
            // has that name.
            audioSource = gameObject.GetComponentsInChildren<AudioSource>(true).FirstOrDefault((AudioSource i) => i.gameObject.name == "Shuffle(Audio)");
            videoPlayer = gameObject.GetComponentsInChildren<VideoPlayer>(true).FirstOrDefault((VideoPlayer i) => i.gameObject.name == "Shuffle(Video)");
            cameras = gameObject.GetComponentsInChildren<Camera>(true).Where((Camera i) => (i.gameObject.name.StartsWith("Camera Back") || i.gameObject.name.StartsWith("Camera Front"))).ToArray();
            plane = gameObject.GetComponentsInChildren<MeshRenderer>(true).First((MeshRenderer i) => i.gameObject.name == "Gallery Screen");

            audioSource.outputAudioMixerGroup = ModThatIsNotMod.Audio.sfxMixer;
            var videoAudio = videoPlayer.gameObject.GetComponent<AudioSource>();
            videoAudio.outputAudioMixerGroup = ModThatIsNotMod.Audio.sfxMixer;
            // loopPointReached fires when playback reaches the end of the clip, which also leads
            // to the next random video.
            videoPlayer.loopPointReached += new Action<VideoPlayer>(OnVideoEnded);
        }

        public void OnVideoEnded(VideoPlayer v)
        {
            ShuffleVideo();
        }

        public void ShuffleVideo()
        {
            // Stops the previous watcher so an old VideoQueue cannot call ShuffleVideo for a clip
            // that is being replaced.
            if (vQueue != null)
                MelonCoroutines.Stop(vQueue);
            vQueue = null;
            // An empty cached list ends the call before the folder is read again.
            if (videos.Length == 0)
                return;
            if (videoPlayer.isPlaying)
                videoPlayer.Stop();

            var dataDir = MelonLoader.MelonUtils.UserDataDirectory;
            var phoneDir = Path.Combine(dataDir, "B-Phone");
            var path = Path.Combine(phoneDir, "Videos");
            // Re-reading the folder picks up files added or removed since the last shuffle.
            videos = Directory.GetFiles(path);

            if (videos == null || videos.Length == 0)
                return;
            string movie = videos[UnityEngine.Random.Range(0, videos.Length)];
            // Picks again while the choice equals the current url. This runs only with two or more
            // files, since with one file it could never differ. Example: files A and B with A
            // playing keeps drawing until B.
            if (videos.Length > 1)
                while (movie == videoPlayer.url)
                    movie = videos[UnityEngine.Random.Range(0, videos.Length)];

            videoPlayer.url = movie;

            videoPlayer.Play();
            vQueue = MelonCoroutines.Start(VideoQueue());
        }

        /// <summary>
        /// Waits for preparation, records the frame count, then waits until playback stops. It
        /// shuffles only if the count is unchanged and the last frame was reached, so a pause or a
        /// stop partway through ends the watcher without a new video.
        /// </summary>
        private IEnumerator VideoQueue()
        {
            while (!videoPlayer.isPrepared)
                yield return null;
            var count = videoPlayer.frameCount;
            while (videoPlayer.isPlaying)
                yield return null;
            if (videoPlayer.frameCount == count && (long)videoPlayer.frameCount == videoPlayer.frame)
            {
                ShuffleVideo();
            }
        }

        public void TakePhoto()
        {
            MelonCoroutines.Start(PhotoCoroutine());
        }

        public void TakeDelayedPhoto()
        {
            MelonCoroutines.Start(PhotoCoroutine(defaultDelay));
        }
        /// <summary>
        /// TakePhoto passes no delay, which gives a zero wait. WaitForSecondsRealtime ignores
        /// Time.timeScale, and WaitForEndOfFrame lets the current frame finish rendering before the
        /// capture.
        /// </summary>
        private IEnumerator PhotoCoroutine(int delay = 0)
        {
            yield return new WaitForSecondsRealtime(delay);
            yield return new WaitForEndOfFrame();

            var camera = cameras[0].gameObject.active ? cameras[0] : cameras[1];
            // The active render texture and the camera's own target are saved so both can be
            // restored once the pixels are read.
            var ogActive = RenderTexture.active;
            var ogTarget = camera.targetTexture;

            int resHeight = MelonPreferences.GetEntryValue<int>("Resolution", "Height");
            int resWidth = MelonPreferences.GetEntryValue<int>("Resolution", "Width");
            // Ratio between the configured aspect and the camera's aspect. The texture is sized so
            // the camera view fits the configured height. Example: 1440x2560 is 0.5625; with a
            // camera aspect of 0.5625 the fix is 1 and the width is 1440.
            var fix = ((float)resWidth / resHeight) / camera.aspect;
            var rt = new RenderTexture((int)(resWidth / fix), resHeight, 24);
            camera.targetTexture = rt;

            // ReadPixels copies from RenderTexture.active, which is why rt is made active after
            // the render and before the read.
            var screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
            camera.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            camera.targetTexture = ogTarget;
            RenderTexture.active = ogActive;
            // Render and 2D textures are native Unity objects released by Destroy and not by
            // garbage collection.
            UnityEngine.Object.Destroy(rt);
            var bytes = screenShot.EncodeToPNG();
            UnityEngine.Object.Destroy(screenShot);
            // Writes this component's list back into the static field, so the static and the
            // instance share one list again before the new file is added.
            typeof(EmbeddedStuff).GetField("imgs", AccessTools.all).SetValue(null, imgs);
            // A timestamp down to milliseconds gives each photo its own file name and keeps names
            // in time order.
            var time = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
            var dataDir = MelonLoader.MelonUtils.UserDataDirectory;
            var phoneDir = Path.Combine(dataDir, "B-Phone");
            var imagesDir = Path.Combine(phoneDir, "Images");
            var fileName = Path.Combine(imagesDir, time) + ".png";
            File.WriteAllBytes(fileName, bytes);
            // Both branches put the new path at index 0, matching the newest-first order
            // LoadImages builds.
            if (imgs.Count != 0)
                imgs.Insert(0, fileName);
            else
                imgs.Add(fileName);

            System.Drawing.RotateFlipType flip = System.Drawing.RotateFlipType.RotateNoneFlipNone;
            // The pitch angle selects a rotation. Example: x = 250 falls in 210..300 and gives
            // Rotate90, x = 60 falls in 30..120 and gives Rotate270, and any other angle leaves
            // the image as taken.
            var tilt = this.gameObject.transform.rotation.eulerAngles.x;
            if (tilt >= 210 && tilt <= 300)
                flip = System.Drawing.RotateFlipType.Rotate90FlipNone;
            if (tilt >= 30 && tilt <= 120)
                flip = System.Drawing.RotateFlipType.Rotate270FlipNone;

            // The front camera faces the other way, so its quarter turns are swapped.
            if (camera.gameObject.name.StartsWith("Camera Front"))
            {
                if (flip == System.Drawing.RotateFlipType.Rotate90FlipNone)
                {
                    flip = System.Drawing.RotateFlipType.Rotate270FlipNone;
                }
                else if (flip == System.Drawing.RotateFlipType.Rotate270FlipNone)
                {
                    flip = System.Drawing.RotateFlipType.Rotate90FlipNone;
                }
            }

            // fix image rotation
            if (flip != System.Drawing.RotateFlipType.RotateNoneFlipNone)
            {
                Bitmap bitmap;
                // Image.FromFile keeps the file open until disposed. Copying into a new Bitmap
                // inside the using block releases the file so the rotated image can be saved to
                // the same path.
                using (var original = Image.FromFile(fileName))
                    bitmap = new Bitmap(original);
                bitmap.RotateFlip(flip);
                bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                bitmap.Dispose();
            }

        }

        /// <summary>
        /// Moves toward newer photos by lowering the index. At index 0 the index goes to -1, is
        /// reset to 0, and the method returns without reloading the picture.
        /// </summary>
        public void NextImage()
        {
            if (imgs.Count == 0)
                return;
            currentImage--;
            if (currentImage < 0)
            {
                currentImage = 0;
                return;
            }
            // The 2x2 size is a placeholder; LoadImage resizes the texture to fit the file. The
            // texture it replaces on the screen is destroyed if this phone loaded it.
            var tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
            tex.LoadImage(File.ReadAllBytes(imgs[currentImage]));
            if (shown != null)
                UnityEngine.Object.Destroy(shown);
            plane.material.mainTexture = shown = tex;

        }

        /// <summary>
        /// Resets to the newest photo and shows it.
        /// </summary>
        public void Gallery()
        {
            currentImage = 0;
            if (imgs.Count == 0)
                return;
            var tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
            tex.LoadImage(File.ReadAllBytes(imgs[currentImage]));
            if (shown != null)
                UnityEngine.Object.Destroy(shown);
            plane.material.mainTexture = shown = tex;
        }

        /// <summary>
        /// Moves toward older photos. Example: with three photos and index 2, the index goes to 3,
        /// is clamped back to 2, and nothing reloads.
        /// </summary>
        public void PreviousImage()
        {
            if (imgs.Count == 0)
                return;
            currentImage++;
            if (!(currentImage < imgs.Count))
            {
                currentImage = imgs.Count - 1;
                return;
            }
            var tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
            tex.LoadImage(File.ReadAllBytes(imgs[currentImage]));
            if (shown != null)
                UnityEngine.Object.Destroy(shown);
            plane.material.mainTexture = shown = tex;
        }

        /// <summary>
        /// Checks the cached list; MusicCoroutine re-reads the folder itself.
        /// </summary>
        public void ShuffleMusic()
        {
            if (music.Length == 0)
                return;
            MelonCoroutines.Start(MusicCoroutine());
        }

        /// <summary>
        /// Plays a random explosion clip on a temporary 3D audio object.
        /// </summary>
        private static void PlayClip(Vector3 position)
        {
            var index = UnityEngine.Random.Range(0, ExplosionSounds.Length);
            var chosen = ExplosionSounds[index];
            // Moves the sound 40% of the way toward the player's head. Example: an explosion 10 m
            // away is heard from 6 m.
            position = Vector3.Lerp(position, ModThatIsNotMod.Player.GetPlayerHead().transform.position, 0.4f);
            var obj = new GameObject("Expl");
            obj.transform.position = position;
            var audioSrc = obj.AddComponent<AudioSource>();
            audioSrc.spatialBlend = 1.0f;
            audioSrc.outputAudioMixerGroup = ModThatIsNotMod.Audio.sfxMixer;
            audioSrc.clip = chosen;
            // Pitch follows time scale. Volume is 50 divided by a factor from 0.2 to 1, so it is
            // 50 at normal speed and up to 250 when time is stopped.
            audioSrc.pitch *= Time.timeScale;
            audioSrc.volume = 50 / Mathf.Lerp(0.2f, 1f, Time.timeScale);
            audioSrc.Play();
            // The object is removed after the clip's length in seconds.
            GameObject.Destroy(obj, audioSrc.clip.length);
        }

        /// <summary>
        /// Explodes after a random wait, pushes and damages nearby bodies, then swaps the phone's
        /// child models and moves it away.
        /// </summary>
        public IEnumerator ExplosionCo()
        {
            // wait to explode
            yield return new WaitForSeconds(UnityEngine.Random.Range(4, 13));

            var pos = this.transform.position;
            if (ExplosionPrefab != null)
            {
                // boom
                var boom = GameObject.Instantiate(ExplosionPrefab, pos, UnityEngine.Random.rotation);

                // The light starts at zero range and intensity so that Bye can ramp it up from the
                // first frame.
                boom.transform.localScale *= 4f;
                var light = boom.GetComponent<Light>();
                light.range = 0;
                light.intensity = 0;
                var particle = boom.GetComponent<ParticleSystem>();
                boom.SetActive(true);

                PlayClip(pos);

                // The radius 3.5 matches the force and damage radius used below.
                MelonCoroutines.Start(Bye(boom, particle, light, 3.5f));
            }

            // force
            var cols = Physics.OverlapSphere(pos, 3.5f);
            foreach (var col in cols)
            {
                if (col.attachedRigidbody != null)
                {
                    var rb = col.attachedRigidbody;
                    // Force grows with mass, capped at 500. Example: mass 10 gives (12.5 + 4) ×
                    // 2.5 = 41.25, and mass 500 or more gives 1572.5.
                    var force = (1.25f * Mathf.Clamp(rb.mass, 0, 500) + 4) * 2.5f;
                    rb.AddExplosionForce(force, pos, 3.5f, 0, ForceMode.Force);

                    // Bodies on layer 13 get the push but none of the damage below.
                    if (rb.gameObject.layer == 13)
                        continue;
                    if (rb.gameObject.layer == 12 || rb.transform.root.name.ToLower().Contains("crab"))
                    {
                        var brain = rb.GetComponentInParent<StressLevelZero.AI.AIBrain>();
                        if (brain != null && !brain.isDead)
                        {
                            // Damage falls from 4.5 at the centre to 0.2 at the 3.5 m edge, and
                            // Lerp clamps beyond that. Example: 1.75 m gives 2.35, and a head body
                            // doubles it to 4.7.
                            var damage = Mathf.Lerp(4.5f, 0.2f, Vector3.Distance(rb.gameObject.transform.position, pos) / 3.5f);
                            if (rb.name.ToLower().Contains("head"))
                                damage *= 2f;
                            if (rb.transform.root.name.ToLower().Contains("crab"))
                            {
                                // For roots named with "crab", a scaled hit also goes to the
                                // brain's behaviour and the visual damage receiver. Exceptions
                                // there are ignored, and DealDamage still runs.
                                try
                                {
                                    var at = new StressLevelZero.Combat.Attack() { damage = damage / 17.5f };
                                    brain.behaviour.OnMuscleHit(new PuppetMasta.MuscleHit() { attack = at });
                                    var visualReceiver = rb.GetComponentInParent<StressLevelZero.Combat.VisualDamageReceiver>();
                                    visualReceiver.ReceiveAttack(at);
                                }
                                catch { }
                            }
                            brain.DealDamage(damage);
                        }
                    }
                    else if (rb.gameObject.GetComponent<Prop_DamageReceiver>() != null)
                    {
                        try
                        {
                            var receiver = rb.gameObject.GetComponent<Prop_DamageReceiver>();
                            // Props use a 10-to-0.2 falloff. Example: 1.75 m gives 5.1.
                            var damage = Mathf.Lerp(10f, 0.2f, Vector3.Distance(rb.gameObject.transform.position, pos) / 3.5f);
                            var attack = new StressLevelZero.Combat.Attack() { damage = damage };
                            receiver.ReceiveAttack(attack);
                        }
                        catch { }
                    }
                    else if (rb.gameObject.GetComponent<StressLevelZero.Props.ObjectDestructable>() != null)
                    {
                        try
                        {
                            var destructable = rb.gameObject.GetComponent<StressLevelZero.Props.ObjectDestructable>();
                            var damage = Mathf.Lerp(10f, 0.2f, Vector3.Distance(rb.gameObject.transform.position, pos) / 3.5f);
                            var attack = new StressLevelZero.Combat.Attack() { damage = damage };
                            destructable.ReceiveAttack(attack);
                        }
                        catch { }
                    }
                }
            }

            // Every grip on the phone is detached before its child objects are switched and the
            // whole object is moved to (999, 999, 999).
            foreach (var grip in gameObject.GetComponentsInChildren<StressLevelZero.Interaction.Grip>())
                grip.ForceDetach(true);
            transform.Find("SamsungNote7").gameObject.SetActive(false);
            transform.Find("iPhone13Pro").gameObject.SetActive(true);
            transform.Find("Collider").gameObject.SetActive(true);
            transform.Find("BoxGrip (1)").gameObject.SetActive(true);
            transform.Find("on").gameObject.SetActive(true);
            gameObject.transform.position = Vector3.one * 999;
        }

        /// <summary>
        /// Ramps the explosion light up and then down each frame, and destroys the effect once its
        /// particle system stops.
        /// </summary>
        private static IEnumerator Bye(GameObject obj, ParticleSystem particle, Light light, float radius)
        {
            var increase = true;
            var elapsed = 0f;
            while (true)
            {
                yield return null;
                if (light != null)
                {
                    // Rising phase: elapsed gains a fraction of frame time, and intensity passes 6
                    // at elapsed ≈ 0.071, about 0.086 s of play. After that the falling phase
                    // lowers elapsed until intensity settles at 0.7 and range at 0. Lerp clamps,
                    // so elapsed going below zero changes nothing.
                    if (increase && light.intensity < 6)
                    {
                        elapsed += Time.deltaTime / 1.2f;
                        light.intensity = Mathf.Lerp(4.5f, 6.6f, elapsed / 0.1f);
                        light.range = Mathf.Lerp(radius / 4f, radius, elapsed / 0.1f);
                    }
                    else
                    {
                        increase = false;
                        elapsed -= Time.deltaTime / 2.5f;
                        light.intensity = Mathf.Lerp(0.7f, 6.6f, elapsed / 0.1f);
                        light.range = Mathf.Lerp(0f, radius, elapsed / 0.1f);
                    }
                }

                // The loop exits only when the particle system is gone, stopped or paused; a
                // missing light is simply skipped.
                if (particle == null || !particle.isPlaying || particle.isPaused)
                {
                    GameObject.Destroy(obj);
                    yield break;
                }
            }
        }

        public void Explosion()
        {
            MelonCoroutines.Start(ExplosionCo());
        }

        /// <summary>
        /// Has no yield return, so the whole body finishes within the step in which it starts.
        /// </summary>
        private IEnumerator MusicCoroutine()
        {
            if (loading)
                yield break;
            loading = true;

            // Stops the pending AudioQueue so it cannot start a second song after this one.
            if (aQueue != null)
                MelonCoroutines.Stop(aQueue);
            aQueue = null;

            if (audioSource.isPlaying)
                audioSource.Stop();
            var dataDir = MelonLoader.MelonUtils.UserDataDirectory;
            var phoneDir = Path.Combine(dataDir, "B-Phone");
            var musicDir = Path.Combine(phoneDir, "Music");
            music = Directory.GetFiles(musicDir);

            if (music == null || music.Length == 0)
            {
                loading = false;
                yield break;
            }

            // Picking with Unity's Random and creating the clip are main-thread only, so the load
            // runs here in the coroutine and not on a thread.
            string chosen = music[UnityEngine.Random.Range(0, music.Length)];
            while (music.Length > 1 && chosen == curSong) // prevent playing the song that was playing before
                chosen = music[UnityEngine.Random.Range(0, music.Length)];
            // curSong is set before the null check, so a file that fails to load is skipped on the
            // next pick when others exist.
            var song = AudioImportLib.API.LoadAudioClip(chosen, false);
            curSong = chosen;

            // A file that cannot be loaded gives no clip; loading is cleared so a later shuffle
            // can still play.
            if (song == null)
            {
                loading = false;
                yield break;
            }

            audioSource.clip = song;
            audioSource.Play();
            loading = false;

            aQueue = MelonCoroutines.Start(AudioQueue());
        }

        /// <summary>
        /// Waits the clip length minus one second of real time. Example: a 180 s song triggers the
        /// next pick at 179 s. The next pick happens only if the same clip is still playing, so a
        /// stopped or replaced song ends the chain.
        /// </summary>
        private IEnumerator AudioQueue()
        {
            var name = audioSource.clip.name;
            yield return new WaitForSecondsRealtime(audioSource.clip.length - 1);
            if (audioSource.isPlaying && audioSource?.clip?.name == name)
            {
                MelonCoroutines.Start(MusicCoroutine());
            }
        }
    }

    /// <summary>
    /// Prepares the shared data phones copy in Start. On assembly load it creates the folders,
    /// reads the file lists, loads the explosion assets and registers resolution settings; on each
    /// scene initialization it re-reads the lists.
    /// </summary>
    public class EmbeddedStuff : EmbeddedMod
    {
        private bool loading = false;

        public static string[] music = null;
        public static string[] videos = null;
        public static List<AudioClip> audioClips = new List<AudioClip>();
        public static List<string> imgs = new List<string>();

        public static GameObject ExplosionPrefab;
        public static AudioClip[] ExplosionSounds;


        public override void OnAssemblyLoaded()
        {
            var phoneDir = Path.Combine(MelonUtils.UserDataDirectory, "B-Phone");
            // CreateDirectory does nothing for an existing folder, and creating the folders first
            // keeps GetFiles from throwing on first run.
            Directory.CreateDirectory(phoneDir);

            var dir = Path.Combine(phoneDir, "Music");
            Directory.CreateDirectory(dir);
            music = Directory.GetFiles(dir);

            dir = Path.Combine(phoneDir, "Videos");
            Directory.CreateDirectory(dir);
            videos = Directory.GetFiles(dir);

            dir = Path.Combine(phoneDir, "Images");
            Directory.CreateDirectory(dir);
            LoadImages();

            MemoryStream stream;
            AssetBundle assets;

            // The embedded resource is copied into memory so its bytes can be passed to
            // AssetBundle.LoadFromMemory.
            using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("PhoneStuff.Resources.note7"))
            {
                stream = new MemoryStream((int)str.Length);
                str.CopyTo(stream);
            }
            assets = AssetBundle.LoadFromMemory(stream.ToArray());
            ExplosionPrefab = assets.LoadAsset("Assets/Explosion/ExplosionPrefab.prefab").Cast<GameObject>();
            // DontUnloadUnusedAsset keeps these assets from being removed by unused-asset
            // unloading, since only static fields refer to them.
            ExplosionPrefab.hideFlags = HideFlags.DontUnloadUnusedAsset;

            var clip1 = assets.LoadAsset("Assets/Explosion/f1-grenade-explosion-001.wav").Cast<AudioClip>();
            clip1.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var clip2 = assets.LoadAsset("Assets/Explosion/f1-grenade-explosion-002.wav").Cast<AudioClip>();
            clip2.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var clip3 = assets.LoadAsset("Assets/Explosion/beancan-grenade-explosion-002.wav").Cast<AudioClip>();
            clip3.hideFlags = HideFlags.DontUnloadUnusedAsset;
            ExplosionSounds = new AudioClip[] { clip1, clip2, clip3 };

            // camera resolution
            try
            {
                string configPath = Path.Combine(MelonUtils.UserDataDirectory, "B-Phone", "PhotoResolution.cfg");
                // Registers Width and Height with defaults of 1440 and 2560 in a category stored
                // in a file in the phone folder. PhotoCoroutine reads these values for each photo.
                MelonPreferences_Category category = MelonPreferences.CreateCategory("Resolution", "Resolution");
                category.SetFilePath(configPath);
                MelonPreferences.CreateEntry("Resolution", "Width", 1440, "Width");
                MelonPreferences.CreateEntry("Resolution", "Height", 2560, "Height");
                category.SaveToFile(false);
            }
            catch
            {
                // If any preference call throws, the message is logged ten times in red.
                for (int i = 0; i < 10; i++)
                    MelonLogger.Msg(ConsoleColor.Red, "Update Melonloader");
            }

        }

        public void LoadImages()
        {
            if (loading)
                return;
            loading = true;
            var imagesDir = Path.Combine(MelonUtils.UserDataDirectory, "B-Phone", "Images");
            // Sorted newest first by last write time, as new photos are inserted at the front. The
            // list is replaced, not updated in place.
            imgs = (from i in new DirectoryInfo(imagesDir).GetFiles() orderby i.LastWriteTime descending select i.FullName).ToList();
            loading = false;
        }

        /// <summary>
        /// Refreshes the static lists on each scene initialization. A phone copies them only in its
        /// Start, so phones already running keep their earlier copies.
        /// </summary>
        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            LoadImages();
            var phoneDir = Path.Combine(MelonUtils.UserDataDirectory, "B-Phone");

            var dir = Path.Combine(phoneDir, "Music");
            music = Directory.GetFiles(dir);

            dir = Path.Combine(phoneDir, "Videos");
            videos = Directory.GetFiles(dir);
        }
    }
}
