/*
 * Holds the registered image processors, one current processor, a list of file names and the
 * current bitmap, and runs the current processor over those files. SetFileNames replaces the list
 * and loads the first file as a preview. ProcessFiles then loads each file into the current bitmap
 * in turn and runs the current processor on it, storing the processor's Result as the current
 * result. Each step is reported through ProcessorEvents, to which the manager subscribes its own
 * handler in the constructor so that events are logged while Verbose is set.
 */
using System.Collections.Generic;
using System.Drawing;
using EvlaLin.Interfaces;

namespace EvlaLin.ImageProcessing.Processors
{
    public class ImageProcessorManager
    {
        /// <summary>
        /// Filled by SetFileNames; ProcessFiles walks it in list order.
        /// </summary>
        private readonly List<string> fileNames = new List<string>();

        /// <summary>
        /// Replaced by LoadBitmap, which disposes the previous bitmap, and also by
        /// StartProcessing(Bitmap), which stores the caller's bitmap.
        /// </summary>
        private Bitmap currentBitmap;
        private IImageProcessor currentImageProcessor;
        /// <summary>
        /// Taken from the current processor's Result after each run that actually processes; left
        /// unchanged when processing is skipped.
        /// </summary>
        private ImageProcessResult currentResult;

        private readonly ThreadedBindingList<IImageProcessor> processors =
            new ThreadedBindingList<IImageProcessor>();

        public delegate void ProcessorEventHandler(object sender, ImageProcessorEventArgs args);
        /// <summary>
        /// Backing delegate for ProcessorEvents; it is only changed under eventLock by the add and
        /// remove accessors.
        /// </summary>
        private ProcessorEventHandler processorEvents;

        public ThreadedBindingList<IImageProcessor> Processors => processors;
        public IImageProcessor CurrentImageProcessor => currentImageProcessor;
        public Bitmap CurrentBitmap => currentBitmap;
        public ImageProcessResult CurrentResult => currentResult;

        /// <summary>
        /// Defaults to true, so every event is written to RapidMessenger.Event until a caller turns
        /// this off.
        /// </summary>
        private bool verbose = true;
        public bool Verbose
        {
            get { return verbose; }
            set { verbose = value; }
        }

        public ImageProcessorManager()
        {
            // The logging handler is subscribed first, so it runs before any handler added later.
            ProcessorEvents += ProcessorManager_ProcessorEvents;
        }

        private void ProcessorManager_ProcessorEvents(object sender, ImageProcessorEventArgs args)
        {
            if (verbose) RapidMessenger.Event("ImageProcessorManager: " + args);
        }

        /// <summary>
        /// Gives the processor a back-reference to this manager. Only the first processor added
        /// becomes current automatically, and that selection raises no ManagerProcessorSelected
        /// event. Adding the same processor twice lists it twice.
        /// </summary>
        public void AddProcessor(IImageProcessor aImageProcessor)
        {
            processors.Add(aImageProcessor);
            aImageProcessor.TheManager = this;
            if (currentImageProcessor == null) SetCurrentProcessor(aImageProcessor);
        }

        /// <summary>
        /// Replaces the previous list rather than appending to it. FileNamesAdded is raised even
        /// for an empty sequence, and the first file is loaded at once.
        /// </summary>
        public void SetFileNames(IEnumerable<string> aFileNames)
        {
            fileNames.Clear();
            fileNames.AddRange(aFileNames);
            InvokeProcessorEvent(new ImageProcessorEventArgs { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.FileNamesAdded });
            if (fileNames.Count > 0) LoadBitmap(fileNames[0]);
        }

        /// <summary>
        /// Runs synchronously on the calling thread. Each file is loaded and then processed,
        /// between one ProcessFilesStarted event and one ProcessFilesFinished event. An exception
        /// from LoadBitmap ends the loop, and the finished event is then not raised.
        /// </summary>
        public void ProcessFiles()
        {
            RapidMessenger.Debug("ProcessFiles started");
            InvokeProcessorEvent(new ImageProcessorEventArgs {TheEventType = ImageProcessorEventArgs.EventTypesProcessor.ProcessFilesStarted, TheImageProcessor = currentImageProcessor});
            foreach (var file in fileNames) Process(file);
            RapidMessenger.Debug("ProcessFiles finished");
            InvokeProcessorEvent(new ImageProcessorEventArgs {TheEventType = ImageProcessorEventArgs.EventTypesProcessor.ProcessFilesFinished, TheImageProcessor = currentImageProcessor});
        }

        /// <summary>
        /// Loading must come first, because the parameterless StartProcessing works on whatever
        /// currentBitmap holds.
        /// </summary>
        private void Process(string aFileName)
        {
            LoadBitmap(aFileName);
            StartProcessing();
		}

        /// <summary>
        /// Used by AddProcessor; it sets the field without raising an event.
        /// </summary>
        private void SetCurrentProcessor(IImageProcessor aImageProcessor) {
            currentImageProcessor = aImageProcessor;
        }

        /// <summary>
        /// An index out of range, including a negative one, leaves the current processor unchanged
        /// and only logs a warning. With three processors, index 2 selects the last one and index 3
        /// is rejected.
        /// </summary>
        public void SetCurrentProcessor(int anIndex) {
            if (anIndex >= 0 && anIndex < processors.Count) {
                currentImageProcessor = processors[anIndex];
                InvokeProcessorEvent(new ImageProcessorEventArgs { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.ManagerProcessorSelected, TheImageProcessor = currentImageProcessor });
            } else RapidMessenger.Warning("SetCurrentProcessor(" + anIndex + ") out of range!");
        }

        public void Start()
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// The Bitmap constructor throws on a missing or unreadable file, so the exception reaches
        /// the caller rather than a BitmapLoadedError event. The bitmap it replaces is disposed,
        /// which also frees its file.
        /// </summary>
        public void LoadBitmap(string aFilePath)
        {
            var image = new Bitmap(aFilePath);
            if (image != null)
            {
                // The new bitmap is fully constructed before the old one is disposed, so a failed
                // load keeps the previous bitmap.
                currentBitmap?.Dispose();
                currentBitmap = image;
                ImageProcessorEventArgs args = new ImageProcessorEventArgs() { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.BitmapLoaded, TheImageProcessor = currentImageProcessor };
                InvokeProcessorEvent(args);
            }
            else
            {
                ImageProcessorEventArgs args = new ImageProcessorEventArgs() { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.BitmapLoadedError, TheImageProcessor = currentImageProcessor };
                InvokeProcessorEvent(args);
            }
        }

        /// <summary>
        /// Needs both a current processor and a non-null bitmap. When either is missing, it raises
        /// ManagerNoProcessorSelected, BitmapIsNull, or both, and nothing is processed.
        /// </summary>
        public void StartProcessing(Bitmap aBitmap)
        {
            if ((currentImageProcessor != null) && (aBitmap != null))
            {
                // The bitmap passed in becomes the current bitmap, so later parameterless calls
                // reuse it.
                currentBitmap = aBitmap;
                ImageProcessorEventArgs args = new ImageProcessorEventArgs() { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.ProcessingStarted, TheImageProcessor = currentImageProcessor };
                InvokeProcessorEvent(args);

                // The manager reads the processor's Result right after Process returns, so
                // ProcessingFinished handlers already see the updated CurrentResult.
                currentImageProcessor.Process(currentBitmap);
                currentResult = CurrentImageProcessor.Result;

                args = new ImageProcessorEventArgs() { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.ProcessingFinished, TheImageProcessor = currentImageProcessor };
                InvokeProcessorEvent(args);
            }
            else
            {
                if (currentImageProcessor == null)
                {
                    ImageProcessorEventArgs args = new ImageProcessorEventArgs() { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.ManagerNoProcessorSelected, TheImageProcessor = currentImageProcessor };
                    InvokeProcessorEvent(args);
                }
                if (aBitmap == null)
                {
                    ImageProcessorEventArgs args = new ImageProcessorEventArgs() { TheEventType = ImageProcessorEventArgs.EventTypesProcessor.BitmapIsNull, TheImageProcessor = currentImageProcessor };
                    InvokeProcessorEvent(args);

                }
            }
        }

        /// <summary>
        /// Processes whatever LoadBitmap or the last StartProcessing(Bitmap) left in currentBitmap;
        /// it raises BitmapIsNull if nothing has been loaded yet.
        /// </summary>
        internal void StartProcessing()
        {
            StartProcessing(currentBitmap);
        }

        #region Event

        /// <summary>
        /// Guards only changes to the handler list; raising the event does not take this lock.
        /// </summary>
        private readonly object eventLock = new object();


        // Declaration des Events
        public event ProcessorEventHandler ProcessorEvents
        {
            add
            {
                lock (eventLock)
                {
                    // Removing before adding keeps each handler in the list at most once, so
                    // subscribing the same handler twice still calls it only once per event.
                    processorEvents -= value;
                    processorEvents += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    processorEvents -= value;
                }
            }
        }

        internal void InvokeProcessorEvent(ImageProcessorEventArgs args)
        {
            // The delegate is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate. Handlers run synchronously
            // on the caller's thread.
            var processorEventsLocal = processorEvents;
            processorEventsLocal?.Invoke(this, args);
        }

        #endregion
    }
}
