using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;
using RapidGui.HelperClasses;

namespace RapidGui.Controls
{
    /// <summary>
    /// A tab control of zoomable image views. The IImageOwner members act on the active tab, and
    /// the mouse and image events of every tab are passed on by this control's own events.
    /// It starts with one empty tab, so it can be used like a single view; FormHelper.StartForm
    /// closes that tab before adding its own.
    /// </summary>
    public class RapidControlImageTabbed : UserControl, IImageOwner
    {
        private readonly TabControl _tabControl = new TabControl { Dock = DockStyle.Fill };
        private readonly List<TabImage> _tabs = new List<TabImage>();

        public RapidControlImageTabbed()
        {
            Controls.Add(_tabControl);
            // A tab change raises SetActive on the new tab, so listeners refresh what they show.
            _tabControl.SelectedIndexChanged += (sender, args) => ActiveImageOwner?.SetActive(this);
            AddImageTab("Image", null);
        }

        /// <summary>
        /// The view on the selected tab, or null when there is no tab.
        /// </summary>
        public IImageOwner ActiveImageOwner => _tabs.FirstOrDefault(t => t.TheTabPage == _tabControl.SelectedTab)?.TheImageOwner;

        public event RapidControlImage.MouseMoveEventHandler MouseMoveEvents;
        public event RapidControlImage.ImageControlEventHandler ImageControlEvents;

        public RapidControlImage BaseControlImage => ActiveImageOwner?.BaseControlImage;

        public ArrayF ImageF
        {
            get => ActiveImageOwner?.ImageF;
            set => ActiveImageOwner.ImageF = value;
        }

        public Bitmap Image
        {
            get => ActiveImageOwner?.Image;
            set => ActiveImageOwner.Image = value;
        }

        public List<IOverlay> Overlays => ActiveImageOwner?.Overlays;

        public TransFormation2D Transformation => ActiveImageOwner?.Transformation;

        /// <summary>
        /// Adds a tab holding a new zoom view with anImage (null leaves it empty) and selects it.
        /// </summary>
        public void AddImageTab(string aTitle, Bitmap anImage)
        {
            var view = new RapidControlImageZoom { Dock = DockStyle.Fill };
            view.MouseMoveEvents += (sender, args) => MouseMoveEvents?.Invoke(sender, args);
            view.ImageControlEvents += (sender, args) => ImageControlEvents?.Invoke(sender, args);
            var page = new TabPage(aTitle);
            page.Controls.Add(view);
            _tabs.Add(new TabImage { Name = aTitle, TheImageOwner = view, TheTabPage = page });
            _tabControl.TabPages.Add(page);
            _tabControl.SelectedTab = page;
            if (anImage != null)
                view.Image = anImage;
        }

        public void FitZoom()
        {
            (ActiveImageOwner as RapidControlImageZoom)?.FitZoom();
        }

        public void CloseAllTabs()
        {
            _tabControl.TabPages.Clear();
            foreach (var tab in _tabs)
                tab.TheTabPage.Dispose();
            _tabs.Clear();
        }

        public void SetActive(object sender)
        {
            ActiveImageOwner?.SetActive(sender);
        }

        public void ClearOverlays()
        {
            ActiveImageOwner?.ClearOverlays();
        }

        public void AddOverlay(IOverlay anOverlay)
        {
            ActiveImageOwner?.AddOverlay(anOverlay);
        }

        public void AddOverlays(IEnumerable<IOverlay> anOverlays)
        {
            ActiveImageOwner?.AddOverlays(anOverlays);
        }

        public void RemoveOverlay(IOverlay anOverlay)
        {
            ActiveImageOwner?.RemoveOverlay(anOverlay);
        }

        public void Redraw()
        {
            ActiveImageOwner?.Redraw();
        }
    }
}
