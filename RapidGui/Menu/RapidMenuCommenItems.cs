/*
 * Builds a standard context menu of image actions and holds the click, hover and dropdown handlers
 * behind it. Each entry is a RapidMenuItem that carries the object the menu was built for.
 * Handlers get that object back through GetImageOwner or GetRapidControlImage and act on its
 * Image, ImageF, overlays or control. File dialogs and clipboard writes run on a short-lived STA
 * thread that the handler joins, so the handler waits for them. Outcomes are reported through
 * RapidMessenger.
 */
using System;
using OpenTK;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using RapidGui.Forms;
using RapidGui.Controls;
using EvlaLin.MathAndStats;
using EvlaLin.ImageProcessing;
using EvlaLin.ImageProcessing.RapidColor;

namespace RapidGui.Menu
{
    public static class RapidMenuCommenItems
    {
        /// <summary>
        /// Each call makes new items, as a ToolStripItem sits in one strip at a time. Separators
        /// split the file and clipboard actions, overlays, palettes and display options, and every
        /// item gets the same owner.
        /// </summary>
        public static RapidMenuContext GetStandartContextMenu(object owner)
        {
            RapidMenuContext ret = new RapidMenuContext();

            ret.Add(MenuItemLoadImage(owner));
            ret.Add(MenuItemSaveImage(owner));
            ret.Add(MenuItemCopyImage(owner));

            ret.Add(MenuItemSaveControl(owner));
            ret.Add(MenuItemCopyControl(owner));

            ret.Add(MenuItemPasteImage(owner));

            ret.Add(MenuItemOpenImageFile(owner));
            ret.Add(MenuItemOpenImageInNewForm(owner));

            ret.Add(new ToolStripSeparator());

            ret.Add(MenuItemClearOverlays(owner));

            ret.Add(new ToolStripSeparator());

            ret.Add(MenuItemColorPalettes(owner));

            ret.Add(new ToolStripSeparator());

            ret.Add(MenuItemDisplayOptionsForm(owner));

            return ret;
        }

        /// <summary>
        /// Throws InvalidCastException if sender is not a RapidMenuItem.
        /// </summary>
        public static object GetMenuOwner(object sender)
        {
            return ((RapidMenuItem)sender).MenuOwner;
        }

        /// <summary>
        /// Checks the sender itself first, so a handler can also be called with the image owner as
        /// sender, and then the item's MenuOwner. An owner that is not an IImageOwner gives
        /// ArgumentException. A sender that is neither an IImageOwner nor a RapidMenuItem gives
        /// InvalidCastException.
        /// </summary>
        public static IImageOwner GetImageOwner(object sender)
        {
            IImageOwner imageOwner = sender as IImageOwner;
            if (imageOwner != null)
                return imageOwner;
            else
            {
                IImageOwner owner = ((RapidMenuItem)sender).MenuOwner as IImageOwner;
                if (owner != null)
                    return owner;
                else
                    throw new ArgumentException("This menu operation can not be completed from the given menu owner.");
            }
        }

        /// <summary>
        /// Same lookup as GetImageOwner, but it returns null instead of throwing when the owner is
        /// not a RapidControlImage, so callers test for null. A sender that is neither still throws
        /// on the cast.
        /// </summary>
        private static RapidControlImage GetRapidControlImage(object sender)
        {
            RapidControlImage ret = sender as RapidControlImage;
            if (ret == null)
                ret = ((RapidMenuItem)sender).MenuOwner as RapidControlImage;

            return ret;
        }

        /// <summary>
        /// Runs on each opening, so the submenu follows the current image: it is enabled only for
        /// 8bpp indexed images, whose palette can be swapped. With no image, the enabled state
        /// stays as it was.
        /// </summary>
        private static void MenuItemColorPalettes_DropDownOpening(object sender, EventArgs e)
        {
            IImageOwner imgsharer = GetImageOwner(sender);
            if (imgsharer?.Image != null)
                ((RapidMenuItem)sender).DropDown.Enabled = imgsharer.Image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
        }

        private static RapidMenuItem MenuItemColorPalettes(object owner)
        {
            // Each menu gets its own submenu; the handlers find it through the item's Owner.
            var menuItemColorPalettes = new RapidMenuItem("Change Color Palettes", null, owner, Keys.None);
            menuItemColorPalettes.DropDownOpening += MenuItemColorPalettes_DropDownOpening;
            // One sub-item per palette, with the palette in Tag for the handlers and the same
            // owner as the parent item. The first entry starts checked even though no palette has
            // been applied yet.
            foreach (ColorPalette cp in RapidColorPaletts.GetColorPalettes())
            {
                RapidMenuItem cpitem = new RapidMenuItem(cp.Name, EventHandlerChangeColorPalette, owner, Keys.None) { Tag = cp };
                // Hovering applies a palette just as clicking does, so moving over the entries
                // previews them on the image.
                cpitem.MouseHover += TempMenuSub_MouseHover;
                menuItemColorPalettes.DropDownItems.Add(cpitem);
            }

            ((ToolStripMenuItem)menuItemColorPalettes.DropDownItems[0]).Checked = true;
            return menuItemColorPalettes;
        }

        private static void TempMenuSub_MouseHover(object sender, EventArgs e)
        {
            IImageOwner imageOwner = GetImageOwner(sender);
            RapidMenuItem menu = sender as RapidMenuItem;
            ColorPalette cp = menu?.Tag as ColorPalette;
            if (cp != null && imageOwner?.Image != null)
            {
                try
                {
                    // Sets the palette on the owner's image by its key, then redraws so the
                    // display shows it.
                    ImageTools.SetPalette(imageOwner.Image, cp.Key);
                    imageOwner.Redraw();

                    // Every sibling was built as a RapidMenuItem, so the cast holds, and clearing
                    // them all before checking this one leaves a single check mark.
                    foreach (RapidMenuItem tempitem in menu.Owner.Items)
                        tempitem.Checked = false;
                    menu.Checked = true;
                }
                catch (Exception exx)
                {
                    // Errors are reported and not rethrown; a failure in SetPalette or Redraw
                    // skips the check-mark update.
                    EvlaLin.RapidMessenger.Exception("ChangeColorPalette: ", exx);
                }
            }
        }

        /// <summary>
        /// Click counterpart of the hover handler, with the same body.
        /// </summary>
        private static void EventHandlerChangeColorPalette(object sender, EventArgs e)
        {
            IImageOwner imageOwner = GetImageOwner(sender);
            RapidMenuItem menu = sender as RapidMenuItem;
            ColorPalette cp = menu?.Tag as ColorPalette;
            if (cp != null && imageOwner?.Image != null)
            {
                try
                {
                    ImageTools.SetPalette(imageOwner.Image, cp.Key);
                    imageOwner.Redraw();

                    foreach (RapidMenuItem tempitem in menu.Owner.Items)
                        tempitem.Checked = false;
                    menu.Checked = true;
                }
                catch (Exception exx)
                {
                    EvlaLin.RapidMessenger.Exception("ChangeColorPalette: ", exx);
                }
            }
        }

        private static RapidMenuItem MenuItemDisplayOptionsForm(object owner)
        {
            return new RapidMenuItem("Show Display Options Form", EventHandlerDisplayOptionsForm, owner, Keys.None);
        }

        private static RapidMenuItem MenuItemLoadImage(object owner)
        {
            return new RapidMenuItem("Load", EventHandlerLoadImage, owner, Keys.None);
        }

        /// <summary>
        /// Public and left out of GetStandartContextMenu, so callers add it to their own menus.
        /// </summary>
        public static RapidMenuItem MenuItemExportImageFData(object owner)
        {
            return new RapidMenuItem("Export data to text file", EventHandlerExportArrayFData, owner, Keys.None);
        }


        private static RapidMenuItem MenuItemSaveImage(object owner)
        {
            return new RapidMenuItem("Save", EventHandlerSaveImage, owner, Keys.None);
        }
        private static RapidMenuItem MenuItemSaveControl(object owner)
        {
            return new RapidMenuItem("Save control to image", EventHandlerSaveControlToImage, owner, Keys.None);
        }
        private static RapidMenuItem MenuItemCopyImage(object owner)
        {
            return new RapidMenuItem("Copy to Clipboard", EventHandlerCopyImage, owner, Keys.None);
        }
        private static RapidMenuItem MenuItemCopyControl(object owner)
        {
            return new RapidMenuItem("Copy Control to Clipboard", EventHandlerCopyControl, owner, Keys.None);
        }
        private static RapidMenuItem MenuItemPasteImage(object owner)
        {
            return new RapidMenuItem("Paste from Clipboard", EventHandlerPasteImage, owner, Keys.None);
        }
        private static RapidMenuItem MenuItemOpenImageFile(object owner)
        {
            return new RapidMenuItem("Open Image", EventHandlerOpenImage, owner, Keys.None);
        }
        private static RapidMenuItem MenuItemOpenImageInNewForm(object owner)
        {
            return new RapidMenuItem("Open in new Form", EventHandlerOpenImageInNewForm, owner, Keys.None);
        }

        /// <summary>
        /// Reads a bmp, jpg or png file into the owner; a cancelled dialog or an empty name changes
        /// nothing.
        /// </summary>
        private static void EventHandlerLoadImage(object sender, EventArgs e)
        {
            IImageOwner imgsharer = GetImageOwner(sender);

            // Unlike the save and export handlers, this handler shows its dialog on the calling
            // thread.
            var ofd = new OpenFileDialog();
            ofd.Filter = "Image Files (*.bmp, *.jpg, *.png)|*.bmp;*.jpg;*.png";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string fileName;
                if ((fileName = ofd.FileName) != "")
                {
                    // The owner keeps a copy, so the bitmap read from the file is disposed and the
                    // file is free again.
                    using (var aBitmap = new Bitmap(fileName))
                        imgsharer.Image = aBitmap;
                    EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Loaded image from: " + fileName);
                }
            }
        }

        /// <summary>
        /// Opens a new 300 by 600 window, not modal, bound to the owner's base image control. Each
        /// click opens another such window, and without such a control nothing happens.
        /// </summary>
        private static void EventHandlerDisplayOptionsForm(object sender, EventArgs e)
        {
            IImageOwner imgsharer = GetImageOwner(sender);
            RapidControlImage imageControl = imgsharer.BaseControlImage;
            if (imageControl != null)
            {
                Form newFormDisplayProperties = new Form();
                newFormDisplayProperties.Size = new Size(300, 600);
                UserControlDisplayProperties uc = new UserControlDisplayProperties();
                uc.Dock = DockStyle.Fill;
                uc.SetImageControl(imageControl);
                newFormDisplayProperties.Controls.Add(uc);
                newFormDisplayProperties.Show();
            }
        }

        private static void EventHandlerExportArrayFData(object sender, EventArgs e)
        {
            // ArrayF.IsNull guards the export, so owners without float data do nothing.
            ArrayF imageF = GetImageOwner(sender).ImageF;
            if (!ArrayF.IsNull(imageF))
            {
                string fileName = string.Empty;
                // The dialog runs on its own STA thread. fileName is written there and read only
                // after Join, which blocks until the dialog closes. Cancelling leaves the name
                // empty, so nothing is written.
                Thread thread = new Thread(() =>
                {
                    var sfd = new SaveFileDialog();
                    sfd.Filter = "Image Data Files (*.txt)|*.txt";
                    sfd.Title = "Export data to text file";
                    if (sfd.ShowDialog() == DialogResult.OK)
                        fileName = sfd.FileName;
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();

                if (!string.IsNullOrEmpty(fileName))
                {
                    imageF.SaveDataToTextFile(fileName);
                    EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Exported data to: " + fileName);
                }
            }
        }

        /// <summary>
        /// The image is read before the dialog; with no image, like the copy handler, nothing is done.
        /// </summary>
        private static void EventHandlerSaveImage(object sender, EventArgs e)
        {
            Bitmap toSaveImage = GetImageOwner(sender).Image;
            if (toSaveImage == null) return;
            string fileName = string.Empty;
            // Same dialog-thread pattern as the export handler.
            Thread thread = new Thread(() =>
            {
                var sfd = new SaveFileDialog();
                sfd.Filter = "Image Files (*.bmp, *.jpg, *.png)|*.bmp;*.jpg;*.png";
                if (sfd.ShowDialog() == DialogResult.OK)
                    fileName = sfd.FileName;
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            if (!string.IsNullOrEmpty(fileName))
            {
                // The format follows the extension in any case: ".png" and ".bmp" (or ".PNG" and
                // ".BMP"), and anything else, such as ".jpg", is written as JPEG.
                string ext = System.IO.Path.GetExtension(fileName).ToLowerInvariant();
                if (ext == ".png")
                    toSaveImage.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                else if (ext == ".bmp")
                    toSaveImage.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
                else
                    toSaveImage.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);

                EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Saved image to: " + fileName);
            }
        }

        private static void EventHandlerSaveControlToImage(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one quietly skips an owner that is not a
            // RapidControlImage instead of throwing.
            RapidControlImage imageCtrl = GetRapidControlImage(sender);
            if (imageCtrl != null)
            {
                string fileName = string.Empty;
                Thread thread = new Thread(() =>
                {
                    var sfd = new SaveFileDialog();
                    sfd.Filter = "Image Files (*.png)|*.png";
                    if (sfd.ShowDialog() == DialogResult.OK)
                        fileName = sfd.FileName;
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();

                if (!string.IsNullOrEmpty(fileName))
                {
                    // The control is rendered only once a file is chosen, and this outcome is
                    // reported at debug level rather than as info.
                    Bitmap controlImage = imageCtrl.ControlToImage();
                    controlImage.Save(fileName);
                    EvlaLin.RapidMessenger.Debug("Saved png to: " + fileName);
                }
            }
        }

        private static void EventHandlerCopyImage(object sender, EventArgs e)
        {
            Bitmap toCopyImage = GetImageOwner(sender).Image;
            if (toCopyImage != null)
            {
                // Clipboard access needs an STA thread, so the image is set from one that the
                // handler joins.
                Thread thread = new Thread(() =>
                {
                    Clipboard.SetImage(toCopyImage);
                });

                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();

                EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Copied image to clipboard.");
            }
        }

        private static void EventHandlerCopyControl(object sender, EventArgs e)
        {
            RapidControlImage imageCtrl = GetRapidControlImage(sender);
            if (imageCtrl != null)
            {
                // A null rendering skips both the copy and the message.
                Bitmap toCopyImage = imageCtrl.ControlToImage();
                if (toCopyImage != null)
                {
                    Thread thread = new Thread(() =>
                    {
                        Clipboard.SetImage(toCopyImage);
                    });

                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();

                    EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Copied control to clipboard.");
                }
            }
        }

        private static void EventHandlerPasteImage(object sender, EventArgs e)
        {
            // This handler reads the clipboard on the calling thread, which therefore has to be
            // STA.
            var iData = Clipboard.GetDataObject();
            string[] xFormats = iData.GetFormats();
            // PNG data is tried first; if it is present but not a MemoryStream, nothing is pasted
            // and the bitmap branch is not tried.
            if (Clipboard.ContainsData("PNG"))
            {
                // Clipboard contains a PNG image, so import it !
                object clipboardData = Clipboard.GetData("PNG");
                if (clipboardData is MemoryStream)
                {
                    MemoryStream data = clipboardData as MemoryStream;
                    GetImageOwner(sender).Image = (Bitmap)Image.FromStream(data);

                    EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Copied PNG image from clipboard.");
                }
            }
            else if (Clipboard.ContainsImage())
            {
                // The clone gives the owner a bitmap separate from the one the clipboard returned.
                GetImageOwner(sender).Image = (Bitmap)Clipboard.GetImage().Clone();

                EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Copied Bitmap image from clipboard.");
            }
        }

        private static void EventHandlerOpenImage(object sender, EventArgs e)
        {
            Bitmap img = GetImageOwner(sender).Image;
            if (img != null)
            {
                // The image is written to a fixed file name beside the executable, overwritten
                // each time, and that path is handed to Process.Start.
                string path = Path.Combine(EvlaLin.RapidMessenger.GetExecutableDirectory(), "TempImageForOpen.png");
                img.Save(path, System.Drawing.Imaging.ImageFormat.Png);

                Process.Start(path);
                EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Opened Image in default viewer.");
            }
        }

        private static void EventHandlerOpenImageInNewForm(object sender, EventArgs e)
        {
            IImageOwner imgsharer = GetImageOwner(sender);
            // Both images are cleared first, then ImageF takes precedence over Image, so float
            // data opens as float data when the owner has it.
            var newForm = new Forms.RapidFormImage(false, false);
            newForm.Image = null;
            newForm.ImageF = null;
            if (!ArrayF.IsNull(imgsharer.ImageF))
                newForm.ImageF = imgsharer.ImageF;
            else if (imgsharer.Image != null)
                newForm.Image = imgsharer.Image;

            // The owner's overlays go along with the image.
            newForm.AddOverlays(imgsharer.Overlays);

            newForm.Show();

            // Zoom fitting and the fixed size apply only when the new form's control is a
            // RapidControlImageZoom, and only after Show.
            var imageCtrl = newForm.TheImageControl as Controls.RapidControlImageZoom;
            if (imageCtrl != null)
            {
                imageCtrl.FitZoom();
                imageCtrl.FixSize = true;
            }

            EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Opened Image in new RapidFormImage.");
        }

        private static RapidMenuItem MenuItemClearOverlays(object owner)
        {
            return new RapidMenuItem("Clear overlays", EventHandlerClearOverlays, owner, Keys.None);
        }
        private static void EventHandlerClearOverlays(object sender, EventArgs e)
        {
            IImageOwner imgsharer = GetImageOwner(sender);
            // Redraw follows so the cleared overlays disappear from the display.
            imgsharer.ClearOverlays();
            imgsharer.Redraw();

            EvlaLin.RapidMessenger.Instance.RaiseMessage(EvlaLin.RapidMessenger.EventTypes.Info, "Cleared overlays");
        }
    }
}
