using System;
using System.Collections.Generic;
using System.Drawing;

using EvlaLin;
using EvlaLin.Interfaces;
using EvlaLin.Parameter;


namespace EvlaLin.ImageProcessing.Processors
{
	/// <summary>
	/// Base class for image processors.
	/// </summary>
	public class ImageProcessorBase : IImageProcessor, IParametersOwner
	{
		/// <summary>
		/// A debug like form for images
		/// </summary>
		public static IDebugForm DebugForm;
		/// <summary>
		/// Image processors ListParameters.
		/// </summary>
		protected readonly RapidParameterList parameters = new RapidParameterList("Un-named processor");
		/// <summary>
		/// Protected so subclasses can set it; the processor combo box displays it through Name.
		/// </summary>
		protected string name = "Un-named processor";
		/// <summary>
		/// The base class never sets it, so Result is null until a subclass assigns it.
		/// </summary>
		protected ImageProcessResult result = null;
		/// <summary>
		/// Constructor
		/// </summary>
		public ImageProcessorBase()
		{
		}

		/// <summary>
		/// the <see cref="RapidParameterList">RapidParameterList</see>
		/// </summary>
		public RapidParameterList ParameterList
		{
			get { return parameters; }
		}

		/// <summary>
		/// The result of processing a bitmap.
		/// </summary>
		public ImageProcessResult Result
		{
			get { return result; }
		}

		/// <summary>
		/// Get the processor name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		private ImageProcessorManager theManager;
		/// <summary>
		/// Get/Set the Image manager.
		/// </summary>
		public ImageProcessorManager TheManager
		{
			get { return theManager; }
			set 
			{ 
				theManager = value; 
				// Each assignment adds a handler without removing one from an earlier manager, so
				// assigning twice delivers every event twice; a null value throws here.
				theManager.ProcessorEvents += new ImageProcessorManager.ProcessorEventHandler(TheManager_ProcessorEvents);
			}
		}


		/// <summary>
		/// Main image processing function.
		/// </summary>
		/// <param name="aBitmap">The image to process </param>
		public virtual void Process(Bitmap aBitmap)
		{
		}

		/// <summary>
		/// Callback so that the various commands can be acted upon.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void TheManager_ProcessorEvents(object sender, ImageProcessorEventArgs args)
		{
		}

		/// <summary>
		/// Get a string representation of the processor.
		/// </summary>
		/// <returns>String representation of the processor.</returns>
		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// set the processor and manager then raise the event.
		/// </summary>
		/// <param name="args"></param>
		protected void RaiseProcessorEvent(ImageProcessorEventArgs args)
		{
			// Stamps this processor as the source before the manager raises it; TheManager must be
			// set first.
			args.TheImageProcessor = this;
			theManager.InvokeProcessorEvent(args);
		}

		/// <summary>
		/// Show a image in the debug form
		/// </summary>
		/// <param name="aName">The name of the image</param>
		/// <param name="aBitmap">The image</param>
		protected static void DebugImageShow(string aName, Bitmap aBitmap)
		{
			// DebugForm must be set and be a Control; the tab is added on the form's UI thread,
			// since processing runs on a background thread.
			CodeToast.Async.UI(delegate() { DebugForm.AddImageTab(aName, aBitmap, true); RapidMessenger.Debug("DebugImageShow " + aName + " finished"); }, (System.Windows.Forms.Control)DebugForm, false);
		}	

		/// <summary>
		/// Show image overlays in the debufg form
		/// </summary>
		/// <param name="anOverlays">Overlays to show</param>
		protected static void DebugImageAddOverlays(List<IOverlay> anOverlays)
		{
			CodeToast.Async.UI(delegate() { DebugForm.AddOverlays(anOverlays); }, (System.Windows.Forms.Control)DebugForm, false);
		}	
	}
}
