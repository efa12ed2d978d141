using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RapidGui.Menu
{
    public class RapidMenuContext : RapidMenu
    {
        public Point MousePosition
        {
            get { return _mousePosition; }
        }
        /// <summary>
        /// A new ContextMenuStrip is built on every Show; the same item objects are moved into it.
        /// </summary>
        protected ContextMenuStrip GetContextMenuStrip()
        {
            var ret = new ContextMenuStrip();
            // Under Mono an item keeps drawing into its old strip unless it leaves that strip first.
            foreach (var item in _menuItemList)
                item.Owner?.Items.Remove(item);
            // The strip built last time no longer holds the items, so it is released.
            _contextMenuStrip?.Dispose();
            ret.Items.AddRange(_menuItemList.ToArray());
            return _contextMenuStrip = ret;
        }
        public void Show(System.Windows.Forms.Form parent, Point whereToShow)
        {
            // Remembers where the menu opened so handlers can read it afterwards.
            _mousePosition = whereToShow;
            GetContextMenuStrip().Show(parent, whereToShow);
        }
        public void Show(Point whereToShow)
        {
            _mousePosition = whereToShow;
            GetContextMenuStrip().Show(whereToShow);
        }
        System.Drawing.Point _mousePosition = System.Drawing.Point.Empty;
        ContextMenuStrip _contextMenuStrip;
    }
}
