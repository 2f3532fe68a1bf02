/*
 * Steps through a frame time index on thread-pool threads, raising GotFrame with a frame's time
 * and zero-based index and AttemptToReadPast when a step leaves the index range. Play queues a
 * worker that first stops any running play, then either loops while advancing by one plus a
 * speed-derived skip, sleeping between frames for negative speeds, or takes a single step.
 * Stopping is a handshake: _Stop raises _stop_play and waits on _signal until the loop notices and
 * signals back. _last_position is the shared zero-based cursor, while GetCurrentPosition and
 * GetFrameInformation use one-based positions. FrameIndextable must be set before any frame call.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Logging;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.Utilities;
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace ValriRen.NVR.VideoDatabase
{
  public class FramePlayer
  {
    /// <summary>
    /// Limit applied by SetPlaySpeed in both signs.
    /// </summary>
    private const int MAX_PLAY_SPEED = 30;
    
    /// <summary>
    /// Set when the play loop ends, either on a stop request or on its own, and waited on by _Stop.
    /// </summary>
    private AutoResetEvent _signal = new AutoResetEvent(false);

    /// <summary>
    /// When true, playback never sleeps between frames and single steps also use the speed-derived
    /// skip.
    /// </summary>
    public bool ServingToRemote { get; set; }

    [Serializable()]
    public class FrameInformation
    {
      public DateTime Time { get; set; }
      public int Position { get; set; }

      public FrameInformation()
      {
      }

      public FrameInformation(DateTime time, int position)
      {
        Time = time;
        Position = position;
      }
    }

    /// <summary>
    /// Cancel is read back only after AttemptToReadPast; GotFrame ignores it.
    /// </summary>
    public class FrameInformationEventArgs : EventArgs
    {
      public bool Cancel { get; set; }
      public FrameInformation Frame { get; set; }
      public PlayDirection Direction { get; set; }

      public FrameInformationEventArgs(FrameInformation frame_information)
      {
        Direction = PlayDirection.Forward;
        Cancel = false;
        Frame = frame_information;
      }
    }

    /// <summary>
    /// Raised on a thread-pool thread, not the caller's.
    /// </summary>
    public event EventHandler<FrameInformationEventArgs> GotFrame;

    public event EventHandler<FrameInformationEventArgs> AttemptToReadPast;

    public VideoFileFrameIndexTable FrameIndextable { get; set; }
    public string FrameIndextableSourceFile { get; set; }
    public ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo DatafileInformation { get; set; }

    /// <summary>
    /// Zero-based index of the current frame; -1 before any frame.
    /// </summary>
    private int _last_position = -1;
    private object _sync_stop = new object();
    private bool _stop_play = false;
    private bool _is_playing = false;

    private int _play_speed = 0;
    private object _play_speed_sync = new object();

    private object _sync_play = new object();
    /// <summary>
    /// Marks that an overshooting step was already clamped to the edge frame, so the next overshoot
    /// ends play instead of clamping again; cleared by any in-range step.
    /// </summary>
    private bool _read_past_end = false;
    private PlayDirection _last_play_direction = PlayDirection.Forward;

    public FramePlayer()
    {
      ServingToRemote = false;
    }
    
    public void GetFrame(int position)
    {
      ThreadPool.QueueUserWorkItem(new WaitCallback(_GetFrame), position);
    }
    
    private void _GetFrame(object state)
    {
      // The position is stored even when it is out of range, and then no event is raised at all.
      _last_position = (int)state;
      if (FrameIndextable.TimeIndex.Count > 0 && _last_position >= 0 && _last_position < FrameIndextable.TimeIndex.Count)
      {
        if (GotFrame != null)
        {
          GotFrame(this, new FrameInformationEventArgs(new FrameInformation(FrameIndextable.TimeIndex[_last_position],
                                                                            _last_position)));
        }
      }
    }

    /// <summary>
    /// Takes a one-based position: position 1 gives index 0's time with Position 1; 0 or anything
    /// above Count gives null.
    /// </summary>
    public FrameInformation GetFrameInformation(int position)
    {
      FrameInformation fi = null;
      position--;
      if (position > -1 && position < FrameIndextable.TimeIndex.Count)
      {
        DateTime dt = FrameIndextable.TimeIndex[position];
        position++;
        fi = new FrameInformation(dt, position++);
      }
      return fi;
    }

    /// <summary>
    /// The position is not the array index, but rather one more than the theoretical playback index,
    /// so the value shown is simply the play index we're on now.always going to be at least 1.
    /// </summary>
    /// <returns></returns>
    public int GetCurrentPosition()
    {
      int ret = 0;
      lock (_sync_play)
      {
        // One-based, so it never passes Count: after a step past the end, Count is returned. A
        // _last_position of -1 gives 0.
        ret = _last_position+1;
        if (FrameIndextable != null)
        {
          if (ret > FrameIndextable.TimeIndex.Count)
            ret = FrameIndextable.TimeIndex.Count;
        }
      }
      
      return ret;
    }

    public void SetCurrentPosition(int position)
    {
      lock (_sync_play)
      {
        // Stored as the zero-based cursor with no range check, so GetCurrentPosition afterwards
        // returns position plus one.
        _last_position = position;
      }
    }

    private bool _GetNextFrame(int camera, int direction, PlayDirection direction_enum)
    {
      bool ret = false;

      // direction is the full signed step, e.g. 4 for forward at speed 3 or -1 for plain reverse.
      _last_position += direction;
      Debug.WriteLine("_GetNextFrame direction " + direction + " last pos : " + _last_position + " " + FrameIndextable.TimeIndex.Count);
      if (_last_position < FrameIndextable.TimeIndex.Count && _last_position >= 0)
      {
        _read_past_end = false;
        ret = true;
        DoGotFrame();
      }
      else
      {
        // Clamping happens only for positive speeds, where the step can exceed one. Example: Count
        // 10, position 7, step 5 gives 12, clamped to 9; frame 9 is shown and the flag set, and
        // the next step to 14 raises AttemptToReadPast.
        if (GetPlaySpeed() > 0 && !_read_past_end && FrameIndextable.TimeIndex.Count > 0)
        {
          if (direction_enum == PlayDirection.Forward || direction_enum == PlayDirection.Reverse)
          {
            if (_last_position < 0) { _last_position = 0; }
            if (_last_position >= FrameIndextable.TimeIndex.Count) { _last_position = FrameIndextable.TimeIndex.Count - 1; }
            ret = true;
            DoGotFrame();
            _read_past_end = true;
          }
        }
      }
      
      // After a clamp the cursor is back in range, so the event fires only for an unclamped
      // overshoot.
      if (FrameIndextable.TimeIndex.Count > 0 && (_last_position >= FrameIndextable.TimeIndex.Count || _last_position < 0))
      {
        if (AttemptToReadPast != null)
        {
          FrameInformation dt = null;
          if (_last_position >= FrameIndextable.TimeIndex.Count)
          {
            // Past the end the last frame's time is sent with the out-of-range position.
            dt = new FrameInformation(FrameIndextable.TimeIndex[FrameIndextable.TimeIndex.Count - 1], _last_position);
          }
          if (_last_position < 0)
          {
            dt = new FrameInformation(FrameIndextable.TimeIndex[0],_last_position);
          }
          FrameInformationEventArgs fie = new FrameInformationEventArgs(dt);
          fie.Direction = direction_enum;
          AttemptToReadPast(this, fie);
          // Returning !Cancel keeps the play loop running past the end until a handler sets
          // Cancel.
          ret = !fie.Cancel;
        }
      }
      return ret;
    }

    private void DoGotFrame()
    {
      if (GotFrame != null)
      {
        FrameInformation fi = new FrameInformation(FrameIndextable.TimeIndex[_last_position], _last_position);
        fi.Position = _last_position;
        FrameInformationEventArgs args = new FrameInformationEventArgs(fi);
        // Uses the direction recorded by Play, not the step's own direction.
        args.Direction = _last_play_direction;
        GotFrame(this, args);
      }
    }

    public bool Play(int camera, PlayDirection direction)
    {
      _last_play_direction = direction;
      // The result says whether the work was queued, not whether a frame was shown.
      bool ret = ThreadPool.QueueUserWorkItem(new WaitCallback(_Play), new PlayParameters(camera, direction));
      return ret;
    }

    public PlayDirection LastPlayDirection()
    {
      PlayDirection direction = _last_play_direction;
      return direction;
    }

    private void _Stop()
    {
      // Reset first so a signal left from an earlier loop cannot release WaitOne early.
      _signal.Reset();
      lock (_sync_stop)
      {
        _stop_play = true;
      }
      // If nothing plays, the flag is raised and cleared at once and no wait occurs.
      if (_GetIsPlaying())
      {
        _signal.WaitOne();
        _signal.Reset();
      }
      lock (_sync_stop)
      {
        _stop_play = false;
      }
    }

    private bool _IsStopRequested()
    {
      bool stop = false;
      lock (_sync_stop)
      {
        stop = _stop_play;
      }
      if (stop)
      {
        // Clearing playing before signalling means _Stop returns with IsPlaying already false.
        _SetIsPlaying(false);
        _signal.Set();//do this first to unblock _Stop.
      }
      return stop;
    }

    public bool IsPlaying()
    {
      bool ret = _GetIsPlaying();
      return ret;
    }

    private bool _GetIsPlaying()
    {
      bool playing = false;
      lock (_sync_stop)
      {
        playing = _is_playing;
      }
      return playing;
    }

    private void _SetIsPlaying(bool playing)
    {
      lock (_sync_stop)
      {
        _is_playing = playing;
      }
    }

    public int GetPlaySpeed()
    {
      int play_speed = 0;
      lock (_play_speed_sync)
      {
        play_speed = _play_speed;
      }
      return play_speed;
    }

    /// <summary>
    /// Example: 50 becomes 30 and -50 becomes -30.
    /// </summary>
    public void SetPlaySpeed(int speed)
    {
      if (speed > MAX_PLAY_SPEED)
      {
        speed = MAX_PLAY_SPEED;
      }
      if (speed < -MAX_PLAY_SPEED)
      {
        speed = -MAX_PLAY_SPEED;
      }
      lock (_play_speed_sync)
      {
        _play_speed = speed;
      }
    }

    /// <summary>
    /// Fast request: positive speeds are the extra frames per step and negatives give 0. Delay
    /// request: locally, positive speeds give 0 ms and zero or negative give |speed|*15 ms; when
    /// serving remote it is always 0. Example: speed -2 sleeps 30 ms and steps 1; speed 3 steps 4
    /// without sleeping.
    /// </summary>
    private int _GetPlaySpeed(bool fast_request)
    {
      int play_speed = GetPlaySpeed();
      if (fast_request)
      {
        if (play_speed < 0)
        {
          play_speed = 0;//reverse.
        }
      }
      else
      {
        if (!ServingToRemote)
        {
          if (play_speed > 0) //forward
          {
            play_speed = 0;
          }
          else
          {//need 0, -1, -2, turn to 0, 15, 30,
            play_speed = Math.Abs(play_speed) * 15;
          }
        }
        else
        {
          play_speed = 0;
        }
      }
      return play_speed;
    }

    private void _Play(object state)
    {
      // A Stop direction does only this, which halts any running play.
      _Stop();//stop before we play. :)
      PlayParameters parameters = (PlayParameters)state;
      bool success = false;
      int direction_multiplier = 1;
      switch (parameters.Direction)
      {
        case PlayDirection.Forward:
          direction_multiplier = 1;
          break;
        case PlayDirection.Reverse:
          direction_multiplier = -1;
          break;
        case PlayDirection.SingleForward:
          direction_multiplier = 1;
          break;
        case PlayDirection.SingleReverse:
          direction_multiplier = -1;
          break;
        case PlayDirection.Stop:
          break;
        default:
          break;
      }

      bool stop_request = false;
      if (parameters.Direction == PlayDirection.Forward || parameters.Direction == PlayDirection.Reverse)
      {
        _SetIsPlaying(true);
        do
        {
          int play_speed = _GetPlaySpeed(false);
          if (play_speed > 0)
          {
            Thread.Sleep(play_speed);
          }
          int fast_play_speed = _GetPlaySpeed(true);
          if (fast_play_speed > 0)//so we're not backwards
          {
            if (parameters.Direction == PlayDirection.Reverse)
            {
              fast_play_speed *= -1;
            }
          }
          // Checked every frame so _Stop waits at most one frame plus its sleep.
          stop_request = _IsStopRequested();
          if (!stop_request)
          {
            success = _GetNextFrame(parameters.Camera, direction_multiplier + fast_play_speed, parameters.Direction);
          }
          else
          {
            success = false;
          }
        } while (success);
        // When the loop ended on its own, signalling here releases a _Stop that saw playing true
        // just before the loop finished.
        if (!stop_request)
        {
          _SetIsPlaying(false);
          _signal.Set();
        }
      }
      // A single step never sleeps and adds the speed skip only when serving remote.
      if (parameters.Direction == PlayDirection.SingleForward || parameters.Direction == PlayDirection.SingleReverse)
      {
        int fast_play_speed = 0;
        if (ServingToRemote)
        {
          fast_play_speed = _GetPlaySpeed(true);
          if (fast_play_speed > 0)//so we're not backwards
          {
            if (parameters.Direction == PlayDirection.SingleReverse)
            {
              fast_play_speed *= -1;
            }
          }
        }
        success = _GetNextFrame(parameters.Camera, direction_multiplier + fast_play_speed, parameters.Direction);
      }
    }

    /// <summary>
    /// Carries the camera and direction from Play into the queued worker.
    /// </summary>
    private class PlayParameters
    {
      public int Camera { get; set; }
      public PlayDirection Direction { get; set; }

      public PlayParameters(int camera, PlayDirection direction)
      {
        Camera = camera;
        Direction = direction;
      }
    }

    public enum PlayDirection { Forward, Reverse, SingleForward, SingleReverse, Stop }
  }
}
