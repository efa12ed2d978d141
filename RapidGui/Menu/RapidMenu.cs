using System.Collections.Generic;
using System.Windows.Forms;

namespace RapidGui.Menu
{
    public class RapidMenu
    {
        public void Add(ToolStripItem aMenuItem)
        {
            _menuItemList.Add(aMenuItem);
        }

        /// <summary>
        /// Copies the other menu's item references, not the items, so both menus share the same
        /// instances.
        /// </summary>
        public void Add(RapidMenu aMenu)
        {
            _menuItemList.AddRange(aMenu._menuItemList);
        }

        public void Remove(ToolStripItem aMenuItem)
        {
            if (_menuItemList.Contains(aMenuItem))
                _menuItemList.Remove(aMenuItem);
        }

        public MenuStrip GetMenuStrip()
        {
            var ret = new MenuStrip();
            // Adding a ToolStripItem to a strip moves it from any previous owner, so one item can
            // appear in only one strip at a time.
            for (int i = 0; i < _menuItemList.Count; i++)
            {
                ret.Items.Add(_menuItemList[i]);
            }
            return ret;
        }

        public void Show()
        {
            // Items that sit on a form's strip are shown there, as moving them would empty it; else
            // the new strip gets a form of its own, as a strip with no parent shows nothing.
            var men = _menuItemList.Count > 0 && _menuItemList[0].Owner?.FindForm() != null ? _menuItemList[0].Owner : GetMenuStrip();
            (men.FindForm() ?? new Form { Controls = { men } }).Show();
            men.Show();
        }
        protected readonly List<ToolStripItem> _menuItemList = new List<ToolStripItem>();
    }
}
