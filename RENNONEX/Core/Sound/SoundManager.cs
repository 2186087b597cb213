/*
 * Keeps three tables of loaded effects, plus one table of live instances keyed by kind and name.
 * The Play helper reuses or creates an instance and records it; Stop ends one and drops it from
 * the record. The instance of the last song is kept for FadeOutSong, and Update moves that fade on
 * each frame. Each of the four tables and the fade state are touched only under the sync lock.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using RENNONEX.Core.Widgets;

namespace RENNONEX.Core.Sound
{
    /// <summary>
    /// Sounds, music and songs by name: the asset's file name, or the name given to LoadSoundAs.
    /// A sound has one instance that PlaySound restarts; music and songs can loop and are stopped
    /// by name. The switches silence sounds, and music with songs. A name that was never loaded
    /// plays nothing.
    /// </summary>
    public class SoundManager
    {
        private readonly Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();
        private readonly Dictionary<string, SoundEffect> music = new Dictionary<string, SoundEffect>();
        private readonly Dictionary<string, SoundEffect> songs = new Dictionary<string, SoundEffect>();
        /// <summary>
        /// Kept separately from the effects and keyed by Key(table, name), so a sound and a song of
        /// one name each keep their own instance. Play adds entries and Stop removes them.
        /// </summary>
        private readonly Dictionary<string, SoundEffectInstance> playing = new Dictionary<string, SoundEffectInstance>();
        private readonly object sync = new object();
        /// <summary>
        /// Set by PlaySong; it is null when that call's name was not loaded. FadeOutSong and Update
        /// work on it.
        /// </summary>
        private SoundEffectInstance song;
        private float fadeFrom, fadeTo;
        private TimeSpan fadeTime, fadeElapsed;
        /// <summary>
        /// fadeStop is checked before fadePause, so asking for both stops the song.
        /// </summary>
        private bool fading, fadeStop, fadePause;
        private bool soundEnabled = true, musicEnabled = true;

        public event EventHandler<SoundManagerLoadingArgs> OnLoading;

        public bool SoundEnabled
        {
            get { return soundEnabled; }
            // Turning sounds off stops the tracked instance of each loaded sound but keeps the
            // effects; nothing plays again until the next PlaySound.
            set { soundEnabled = value; if (!value) StopAll(sounds); }
        }

        public bool MusicEnabled
        {
            get { return musicEnabled; }
            set
            {
                musicEnabled = value;
                if (!value)
                {
                    // Music and songs share one switch, so turning it off stops both kinds.
                    StopAll(music);
                    StopAll(songs);
                }
            }
        }

        /// <summary>
        /// Hands this manager and loadDirect to the handlers so they can load into it; with no
        /// handler it does nothing.
        /// </summary>
        internal void RaiseLoading(bool loadDirect)
        {
            if (OnLoading != null)
                OnLoading(this, new SoundManagerLoadingArgs(this, loadDirect));
        }

        public void LoadSound(ContentManager content, string assetName)
        {
            LoadSoundAs(content, assetName, NameOf(assetName));
        }

        public void LoadSoundAs(ContentManager content, string assetName, string name)
        {
            // Loading under a name already used replaces the effect in the table.
            Add(sounds, name, content.Load<SoundEffect>(assetName));
        }

        public void LoadMusic(ContentManager content, string assetName)
        {
            Add(music, NameOf(assetName), content.Load<SoundEffect>(assetName));
        }

        public void LoadSong(ContentManager content, string assetName)
        {
            Add(songs, NameOf(assetName), content.Load<SoundEffect>(assetName));
        }

        public void RemoveSound(string name)
        {
            Remove(sounds, name);
        }

        public void RemoveMusic(string name)
        {
            Remove(music, name);
        }

        public void RemoveSong(string name)
        {
            Remove(songs, name);
        }

        /// <summary>Restarts the sound's one instance.</summary>
        public void PlaySound(string name, bool loop)
        {
            // The switch is read only at the call; a sound already playing when it goes off is
            // stopped by the setter.
            if (soundEnabled)
                Play(sounds, name, loop, 1f, false);
        }

        /// <summary>Plays another instance of the sound over the one that may be playing.</summary>
        public void PlaySoundNew(string name)
        {
            if (soundEnabled)
                Play(sounds, name, false, 1f, true);
        }

        public void PlayMusic(string name, bool loop)
        {
            if (musicEnabled)
                Play(music, name, loop, 1f, false);
        }

        public void PlayMusicNew(string name)
        {
            if (musicEnabled)
                Play(music, name, false, 1f, true);
        }

        public void StopMusic(string name)
        {
            // Uses the music key, so a sound or song of the same name keeps playing.
            Stop(Key(music, name));
        }

        public void PlaySong(string name, bool loop, float volume)
        {
            lock (sync)
            {
                // This cancels any fade of the previous song, so Update cannot change the new
                // song's volume. With music off, song keeps the old instance.
                fading = false;
                if (musicEnabled)
                    song = Play(songs, name, loop, volume, false);
            }
        }

        /// <summary>
        /// Fades the song that plays to the volume over the time, then stops or pauses it as asked.
        /// </summary>
        public void FadeOutSong(bool stopAtEnd, bool pauseAtEnd, float volume, TimeSpan time)
        {
            lock (sync)
            {
                if (song == null)
                    return;
                // The fade starts from the volume the song has now, wherever an earlier fade left
                // it.
                fadeFrom = song.Volume;
                fadeTo = volume;
                fadeTime = time;
                fadeElapsed = TimeSpan.Zero;
                fadeStop = stopAtEnd;
                fadePause = pauseAtEnd;
                fading = true;
            }
        }

        public void Update(GameTime gameTime)
        {
            lock (sync)
            {
                if (!fading || song == null)
                    return;
                fadeElapsed += gameTime.ElapsedGameTime;
                // E.g. fading from 1 to 0 over 2 s, 500 ms in gives done 0.25 and volume 0.75; a
                // zero time jumps to the end at once.
                float done = fadeTime > TimeSpan.Zero ? Math.Min(1f, (float)(fadeElapsed.TotalMilliseconds / fadeTime.TotalMilliseconds)) : 1f;
                song.Volume = MathHelper.Lerp(fadeFrom, fadeTo, done);
                if (done < 1f)
                    return;
                fading = false;
                if (fadeStop)
                    song.Stop();
                else if (fadePause)
                    song.Pause();
            }
        }

        private static string NameOf(string assetName)
        {
            // E.g. "Sounds/win" gives "win"; a name with no '/' is kept whole, as LastIndexOf
            // returns -1.
            return assetName.Substring(assetName.LastIndexOf('/') + 1);
        }

        private void Add(Dictionary<string, SoundEffect> table, string name, SoundEffect effect)
        {
            lock (sync)
                table[name] = effect;
        }

        private void Remove(Dictionary<string, SoundEffect> table, string name)
        {
            lock (sync)
            {
                // The instance is stopped before the entry goes, since after removal the name no
                // longer leads to it.
                Stop(Key(table, name));
                table.Remove(name);
            }
        }

        private SoundEffectInstance Play(Dictionary<string, SoundEffect> table, string name, bool loop, float volume, bool another)
        {
            lock (sync)
            {
                SoundEffect effect;
                if (!table.TryGetValue(name, out effect))
                    return null;
                SoundEffectInstance instance;
                string key = Key(table, name);
                // A new instance is made when another is asked for, when none is tracked, or when
                // the tracked one was disposed. With another, the previous instance is no longer
                // tracked and plays on.
                if (another || !playing.TryGetValue(key, out instance) || instance.IsDisposed)
                {
                    instance = effect.CreateInstance();
                    playing[key] = instance;
                }
                // Stop, then Play, restarts a reused instance from the beginning.
                instance.Stop();
                instance.IsLooped = loop;
                instance.Volume = volume;
                instance.Play();
                return instance;
            }
        }

        /// <summary>The key of a playing instance: sounds, music and songs may share a name.</summary>
        private string Key(Dictionary<string, SoundEffect> table, string name)
        {
            // Tables are compared by reference, and any table other than sounds or music counts as
            // songs; e.g. music "theme" becomes "m:theme".
            return (table == sounds ? "s:" : table == music ? "m:" : "g:") + name;
        }

        private void Stop(string key)
        {
            lock (sync)
            {
                SoundEffectInstance instance;
                if (playing.TryGetValue(key, out instance))
                {
                    instance.Stop();
                    playing.Remove(key);
                }
            }
        }

        private void StopAll(Dictionary<string, SoundEffect> table)
        {
            // Stop takes sync again inside this lock, which works because C# locks are re-entrant.
            lock (sync)
                foreach (string name in new List<string>(table.Keys))
                    Stop(Key(table, name));
        }
    }
}
