/*
 * Wraps SoundPlayer so a wave file plays without blocking and errors are returned rather than
 * thrown. Each Play first stops and disposes the previous sound, so at most one plays at a time.
 * The file is loaded synchronously before the asynchronous play starts, so a missing or unreadable
 * file fails inside Play. Play then returns false, and the exception stays in PlayException until
 * the next successful play.
 */
using System;
using System.Media;

namespace Core.Setting.Tools
{
    /// <summary>
    /// Plays a wave file without blocking the caller; the last failure is kept in PlayException.
    /// </summary>
    public class BackgroundPlayer
    {
        private SoundPlayer _player;

        public Exception PlayException { get; private set; }

        public bool Play(string path)
        {
            // The earlier player is stopped and disposed first, so starting a new sound cuts off
            // the previous one.
            Stop();
            try
            {
                _player = new SoundPlayer(path);
                // Load reads the file before playing, so a bad path or format throws here and is
                // caught, not raised later on the player's own thread.
                _player.Load();
                _player.Play();
                // A successful play clears the previous failure.
                PlayException = null;
                return true;
            }
            catch (Exception ex)
            {
                PlayException = ex;
                return false;
            }
        }

        public void Stop()
        {
            // Does nothing when nothing has been played or after an earlier Stop.
            if (_player != null)
            {
                _player.Stop();
                _player.Dispose();
                _player = null;
            }
        }
    }
}
