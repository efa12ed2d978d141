using System;
using System.Globalization;
using System.IO;          // for file stuff
using System.Threading;   // for thread stuff

namespace EvlaLin.Logger
{
    /// <summary>
    /// This class allows one to play a logfile, simulating flight
    /// One could attach to the events to show results.
    /// The player runs next to the normal program.
    /// The player runs at a different thread.
    /// </summary>
    public class RapidLogPlayer
    {
        public delegate void PlayerEventHandler(object sender, PlayerEventArgs args);

        /// <summary>
        /// A line holds a bracketed 23-character timestamp at index 1 followed by separator
        /// characters; the payload starts at index 26, so lines of 26 characters or fewer are
        /// skipped.
        /// </summary>
        private const int LineStart = 26;

        public enum Statuses
        {
            Idle,
            Playing,
            Paused,
            Stopped
        }


        public delegate void StringLineDel(DateTime aDateTime, string aLine);

        private string filePath;
        private string fileName;
        private int slowDownMs = 10;

        private StringLineDel theStringLineDelegate;

        private Thread worker;

        /// <summary>
        /// Set only by Start and cleared when the worker ends or Stop runs, so a second Start while
        /// playing is ignored.
        /// </summary>
        private bool started = false;
        private bool cancel; // to signal the worker class to cancel

        private long fileSize = 0; // The size of the opened file in bytes
        private long filePosition = 0; // The current position in the opened file in bytes


        private Statuses status = Statuses.Idle;
        private DateTime currentDateTime = new DateTime();

        /// <summary>
        /// Written by the FilePosition setter on the caller's thread and read by the worker at the
        /// top of each pass; the seek takes effect only before the next line is read.
        /// </summary>
        private bool
            changeFilePosition =
                false; // this variable holds whether to take the new filePosition, communication between 2 threads

        private long targetFilePosition = 0; // holds the desired new position
        private bool realTime = true;
        /// <summary>
        /// Starts signalled, so playback runs until Pause resets it; the worker blocks on it after
        /// delivering each line.
        /// </summary>
        private readonly ManualResetEvent pauseResume = new ManualResetEvent(true);

        /// <summary>
        /// This class allows one to play a logfile, simulating flight	
        /// One could attach to the events to show results.
        /// The player runs next to the normal program.
        /// The player runs at a different thread.
        /// </summary>
        /// <param name="aFilePath"></param>
        /// <param name="aStringLineDel"></param>
        public RapidLogPlayer(string aFilePath, StringLineDel aStringLineDel)
        {
            // The add accessor removes the handler before adding it, so this logging handler is
            // attached at most once.
            PlayerEvents += RapidLogPlayer_PlayerEvents;


            filePath = aFilePath;
            theStringLineDelegate = aStringLineDel;
            fileName = Path.GetFileName(filePath);


            fileSize = new FileInfo(filePath).Length;
        }

        public long FileSize
        {
            get { return fileSize; }
        }


        public long FilePosition
        {
            get { return filePosition; }
            // Only records the request; the worker performs the seek. Set also wakes a paused
            // worker so the seek is applied at once.
            set
            {
                targetFilePosition = value;
                changeFilePosition = true;
                pauseResume.Set(); // Needed to proceed when paused
            }
        }

        public Statuses Status
        {
            get { return status; }
        }

        public string FilePath
        {
            get { return filePath; }
        }

        public string FileName
        {
            get { return fileName; }
        }

        public DateTime CurrentDateTime
        {
            get { return currentDateTime; }
        }

        public bool RealTime
        {
            get { return realTime; }
            set { realTime = value; }
        }

        private void RapidLogPlayer_PlayerEvents(object sender, PlayerEventArgs args)
        {
            RapidMessenger.Event("PlayerEvents: " + args);
        }

        public void Start()
        {
            if (started)
            {
                RapidMessenger.Debug("Start RapidLogPlayer: " + fileName + ": already running.");
                return;
            }

            started = true;
            RapidMessenger.Debug("RapidLogPlayer: Starting: " + fileName + ".");

            cancel = false;
            worker = new Thread(DoWork) {Name = fileName};
            worker.Start();

            RapidMessenger.Debug("RapidLogPlayer: Started: " + fileName + ".");
        }

        /// <summary>
        /// Runs on the worker thread: reads one line per pass until the end of the file or until
        /// cancel is set, then raises Stopped itself.
        /// </summary>
        private void DoWork()
        {
            RapidMessenger.Debug("RapidLogPlayer: Started thread: " + fileName + ".");

            status = Statuses.Playing;
            InvokePlayerEvent(new PlayerEventArgs {TheEventType = PlayerEventArgs.EventTypesPlayer.Playing});

            // The stream is reopened here, so the size is read again in case the file grew after
            // construction.
            using (StreamReader sr = new StreamReader(filePath))
            {
                fileSize = sr.BaseStream.Length;
                string strippedLine = ""; // The string stripped from the datestamp
                string dateStamp;
                // dtPrev and dtCur start unequal to MinValue, so the first parsed line sets dtPrev
                // equal to dtCur and plays without delay.
                DateTime dtPrev = DateTime.Now;
                DateTime dtCur = DateTime.MinValue;
                DateTime dtStart = DateTime.Now;
                filePosition = 0;

                while (!cancel)
                {
                    if (changeFilePosition)
                    {
                        // Reset before the target is read, so a request set during this seek is
                        // taken on the next pass instead of being lost.
                        changeFilePosition = false;
                        // The target is a byte offset and usually lands mid-line.
                        sr.BaseStream.Position = targetFilePosition;
                        sr.DiscardBufferedData();
                        // Resetting to MinValue makes the first line after a seek play immediately
                        // instead of waiting for the time gap from the old position.
                        dtCur = DateTime.MinValue;
                        dtPrev = dtCur;
                        dtStart = DateTime.Now; //the reference start-time is changed automaticaly		
                        // Discards the partial line at the seek offset so the next read starts at
                        // a line boundary; seeking to zero therefore skips the first line of the
                        // file.
                        filePosition = targetFilePosition;
                        ReadLine(sr); // Read first line except time constant!! If TimePosition is zero than the first line is the oldest!!			
                        // The Set in the setter woke the worker only to seek; resetting here keeps
                        // a paused player paused after one more line.
                        if (status == Statuses.Paused) pauseResume.Reset(); // To let it continue to pause;
                    }

                    var line = ReadLine(sr);

                    if (line != null)
                    {
                        if (line.Length > LineStart)
                        {
                            try
                            {
                                strippedLine = line.Substring(LineStart);
                                dateStamp = line.Substring(1, 23);
                                dtPrev = dtCur;
                                // The format must match the log exactly; a mismatch throws and the
                                // catch below skips the line.
                                dtCur = DateTime.ParseExact(dateStamp, "yyyy.MM.dd HH:mm:ss:fff", provider);
                                if (dtPrev == DateTime.MinValue) dtPrev = dtCur;

                                if (realTime)
                                {
                                    // dt1 is the recorded gap between consecutive lines and dt2 is
                                    // the time already spent since the previous line was
                                    // delivered, in ticks of 100 ns; multiplying by 0.0001 gives
                                    // milliseconds. Example: a 50 ms gap with 12 ms already spent
                                    // sleeps 38 ms. The minimum is 1 ms, even when behind.
                                    var dt1 = dtCur.Ticks - dtPrev.Ticks;
                                    var dt2 = DateTime.Now.Ticks - dtStart.Ticks;
                                    var timeDelayMs = (int) Math.Max((dt1 - dt2) * 0.0001, 1);
                                    Thread.Sleep(timeDelayMs);
                                }
                                else
                                {
                                    // Fixed pace: one line every slowDownMs regardless of
                                    // timestamps.
                                    Thread.Sleep(slowDownMs);
                                }

                                // The reference is taken after the sleep, so the delegate's run
                                // time counts toward the next delay.
                                dtStart = DateTime.Now; // Store as reference start-time				
                                theStringLineDelegate?.Invoke(dtCur, strippedLine); // Update form
                                currentDateTime = new DateTime(dtCur.Ticks);
                                // Blocks here while paused; Stop sets the event so a paused worker
                                // can leave the loop.
                                pauseResume.WaitOne();
                            }
                            catch (Exception e)
                            {
                                RapidMessenger.Exception("RapidLogPlayer: " + fileName + ".", e);
                                RapidMessenger.Warning("Problems with line: " + RapidMessenger.ShortenMessgae(line, 100));
                            }
                        }
                    }
                    else
                    {
                        // ReadLine returns null only at end of file, which ends playback the same
                        // way Stop does.
                        cancel = true;
                    }
                }
            } // Filestream was closed

            started = false;
            status = Statuses.Stopped;
            InvokePlayerEvent(new PlayerEventArgs {TheEventType = PlayerEventArgs.EventTypesPlayer.Stopped});
            RapidMessenger.Debug("RapidLogPlayer: Finished thread: " + fileName + ".");
        }

        /// <summary>
        /// Reads one line and adds its bytes and the line end to filePosition; the reader fills its
        /// buffer in blocks, so its stream's Position is ahead of the line played.
        /// </summary>
        private string ReadLine(StreamReader aReader)
        {
            var line = aReader.ReadLine();
            if (line != null) filePosition += aReader.CurrentEncoding.GetByteCount(line) + Environment.NewLine.Length;
            return line;
        }

        /// <summary>
        /// Takes effect after the worker delivers its current line, because the worker only waits
        /// after the delegate call.
        /// </summary>
        public void Pause()
        {
            pauseResume.Reset();
            status = Statuses.Paused;
            InvokePlayerEvent(new PlayerEventArgs {TheEventType = PlayerEventArgs.EventTypesPlayer.Paused});
            RapidMessenger.Debug("RapidLogPlayer: Paused: " + fileName + ".");
        }

        public void Resume()
        {
            pauseResume.Set();
            status = Statuses.Playing;
            InvokePlayerEvent(new PlayerEventArgs {TheEventType = PlayerEventArgs.EventTypesPlayer.Playing});
            RapidMessenger.Debug("RapidLogPlayer: Resumed: " + fileName + ".");
        }

        /// <summary>
        /// Sets cancel and then wakes a paused worker; waits up to 5 seconds for a sleeping or busy
        /// worker before aborting it.
        /// </summary>
        public void Stop()
        {
            RapidMessenger.Debug("RapidLogPlayer: Stopping: " + fileName + ".");
            cancel = true;

            pauseResume.Set();

            if (worker != null)
            {
                if (worker.Join(5000))
                {
                    RapidMessenger.Debug("RapidLogPlayer: Stopped: " + fileName + ".");
                }
                else
                {
                    RapidMessenger.Warning("RapidLogPlayer: Stopping not succesfull: " + fileName + ".");
                    RapidMessenger.Warning("RapidLogPlayer: Killing: " + fileName + ".");
                    worker.Abort();
                }
            }

            // Stopped may be raised twice, once here and once by the worker when it ends normally.
            started = false;
            status = Statuses.Stopped;
            InvokePlayerEvent(new PlayerEventArgs {TheEventType = PlayerEventArgs.EventTypesPlayer.Stopped});
        }


        private readonly object eventLock = new object();

        public event PlayerEventHandler PlayerEvents
        {
            add
            {
                lock (eventLock)
                {
                    // Removing before adding keeps each handler subscribed only once, however
                    // often it is added.
                    playerEvents -= value; // Remove so it turns out to be added only once 
                    playerEvents += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    playerEvents -= value;
                }
            }
        }

        private PlayerEventHandler playerEvents;

        /// <summary>
        /// Runs on whichever thread triggers the change, the worker or the caller; handlers that
        /// touch UI must marshal themselves.
        /// </summary>
        private void InvokePlayerEvent(PlayerEventArgs args)
        {
            playerEvents?.Invoke(this, args);
        }

        #region "REGION: Fields"

        private static readonly CultureInfo provider = CultureInfo.InvariantCulture;

        #endregion "REGION: Fields"
    }
}
